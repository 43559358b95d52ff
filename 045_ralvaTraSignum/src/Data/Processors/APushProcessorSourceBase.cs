/*
 * Produces packets on a timer and pushes them into a list of processors. Each tick, while the
 * source is running, calls the subclass's _GetData and sends every returned packet to every
 * processor in turn; if that fails, the exception is logged and sent on as an IssuePacket instead.
 * Ticks are serialized by locking on the instance, and the processor list is guarded by its own
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using ralvaTra.Signum.Data.Packets;
using log4net;

namespace ralvaTra.Signum.Data.Processors
{
    public abstract class APushProcessorSourceBase : IPushProcessorSource, IDisposable
    {
        private readonly Timer _timer;
        private readonly List<IProcessor> _processors = new List<IProcessor>();
        protected bool _running;
        private readonly int _intervalMilliseconds;

        public int IntervalMilliseconds
        {
            get
            {
                return _intervalMilliseconds;
            }
        }

        protected abstract ILog _GetLogger();

        protected APushProcessorSourceBase(int intervalMilliseconds)
        {
            _intervalMilliseconds = intervalMilliseconds;
            // AutoReset makes the timer fire again every interval. The Elapsed handler runs on a
            // pool thread, so the lock keeps ticks from overlapping and lets Dispose wait for a
            // running tick. The _running check drops a tick that was already under way when Stop
            // was called.
            _timer = new Timer(_intervalMilliseconds) {AutoReset = true};
            _timer.Elapsed += (sender, args) =>
                                  {
                                      lock (this)
                                      {
                                          if (!_running)
                                          {
                                              return;
                                          }
                                          _OnTimerTick();
                                      }
                                  };
        }

        protected abstract IEnumerable<IPacket> _GetData();

        public int ProcessorCount
        {
            get
            {
                return _processors.Count;
            }
        }

        public void Start()
        {
            _running = true;
            _timer.Enabled = true;
        }

        public void Stop()
        {
            _running = false;
            _timer.Enabled = false;
        }

        public void AddPostProcessor(IProcessor processor, bool newThread)
        {
            lock (_processors)
            {
                _OnAddPostProcessor(ref processor, newThread);
                _processors.Add(processor);
            }
        }

        /// <summary>
        /// Rejects a processor that is already in the list, and rejects a ThreadSwitcher combined
        /// with newThread. With newThread, the processor is wrapped in a new ThreadSwitcher, and
        /// that wrapper, passed back through ref, is what gets stored.
        /// </summary>
        protected virtual void _OnAddPostProcessor(ref IProcessor processor, bool newThread)
        {
            if (_processors.Contains(processor))
            {
                throw new ArgumentException(string.Format("The processor {0} has already been added", processor.GetType().Name), "processor");
            }
            if (processor is ThreadSwitcher & newThread)
            {
                throw new NotSupportedException("adding thread switcher as a postprocessor on a new thread is not supported");
            }

            // add thread switcher
            if (newThread)
            {
                var threadSwitcher = new ThreadSwitcher();
                threadSwitcher.AddPostProcessor(processor, false);
                processor = threadSwitcher;
            }
        }

        private void _OnTimerTick()
        {
            try
            {
                // If _GetData returns a lazy sequence, packets produced before a failure have
                // already been pushed when the issue packet follows. An exception thrown by a
                // processor's Push is caught here as well.
                _PushToProcessors(_GetData());
            }
            catch (Exception ex)
            {
                _GetLogger().Error("Error in _WorkThreadFunction", ex);
                _PushToProcessors(new IssuePacket(new IssuePacketHeader(ex)));
            }
        }

        private void _PushToProcessors(IEnumerable<IPacket> packets)
        {
            foreach (IPacket packet in packets)
            {
                _PushToProcessors(packet);
            }
        }

        private void _PushToProcessors(IPacket packet)
        {
            lock (_processors)
            {
                foreach (IProcessor processor in _processors)
                {
                    processor.Push(packet);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Stops the timer, waits under the instance lock for a running tick before disposing
            // the timer, then empties the processor list without disposing the processors.
            if (disposing)
            {
                Stop();
                lock (this)
                {
                    if (_timer != null)
                    {
                        _timer.Dispose();
                    }
                }
                lock (_processors)
                {
                    _processors.Clear();
                }
            }
        }
    }
}
