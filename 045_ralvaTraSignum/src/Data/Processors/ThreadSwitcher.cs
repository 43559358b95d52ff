/*
 * Moves packets onto a dedicated worker thread. _Process clones each incoming packet into a queue
 * and returns no output, so the base Push forwards nothing; the worker drains the queue and pushes
 * each packet to the post processors. An auto-reset event wakes the worker, and a manual-reset
 * event records whether the queue has been drained, so that certain info changes wait until queued
 * packets are delivered. The thread starts in the constructor and is stopped by StopThread or
 * Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using ralvaTra.Signum.Data.Exceptions;
using ralvaTra.Signum.Data.Packets;
using log4net;
using System.Linq;

namespace ralvaTra.Signum.Data.Processors
{
    public class ThreadSwitcher : AProcessor
    {
        private static ILog _logger = LogManager.GetLogger(typeof(ThreadSwitcher));

        private ConcurrentQueue<IPacket> _packetQueue;
        private Thread _switcherThread;
        private bool _runThread;
        private AutoResetEvent _wait = new AutoResetEvent(false);
        private ManualResetEvent _isEmpty = new ManualResetEvent(true);

        public bool HasPackets
        {
            get { return !_packetQueue.IsEmpty; }
        }


        public ThreadSwitcher()
        {
            _packetQueue = new ConcurrentQueue<IPacket>();
            _runThread = true;
            _switcherThread = new Thread(_PushData);
            _switcherThread.Start();
        }

        public void StopThread()
        {
            _runThread = false;
            _wait.Set();
            if (_switcherThread.IsAlive)
            {
                // Waits up to one second for the woken worker to leave its loop, then aborts it.
                var finished = _switcherThread.Join(1000);
                if (!finished)
                {
                    // last resort
                    _switcherThread.Abort();
                }
            }
        }



        private void _PushData()
        {
            while (_runThread)
            {
                try
                {
                    _wait.WaitOne();
                    IPacket packet;
                    
                    // Drains everything queued, so several Set calls that merged into one wake-up
                    // lose no packets. On error the worker logs, pauses 100 ms, sends an
                    // IssuePacket downstream and keeps looping.
                    while (_packetQueue.TryDequeue(out packet))
                    {
                        _PushToPostProcessors(packet);
                    }
                    _isEmpty.Set();
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    Thread.Sleep(100);
                    _TryPushIssue(e);
                }
            }
        }

        protected override bool _Process(ralvaTra.Signum.Data.Packets.IPacket packetIn, out ralvaTra.Signum.Data.Packets.IPacket[] packetsOut)
        {
            // Marks the queue non-empty before enqueueing, so a waiting _InfoChanged blocks until
            // this packet has been pushed on.
            _isEmpty.Reset();

            //we want to clone the packet because otherwise might disposing of data before it is really handled
            IPacket packetClone = packetIn.Clone() as IPacket;

            _packetQueue.Enqueue(packetClone);
            _wait.Set();
            packetsOut = new IPacket[] { };
            return true;
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        public override void Reset()
        {
            throw new NotImplementedException();
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            if (e.InfoType == InfoTypes.AllChannelInfo ||
                e.InfoType == InfoTypes.AmplifierSetup ||
                e.InfoType == InfoTypes.DisplayInfo ||
                e.InfoType == InfoTypes.MontageInfo)
            {
                // Blocks the thread raising a channel, amplifier, display or montage info change
                // until the worker has drained the queue.
                _isEmpty.WaitOne();
            }
        }

        public bool ShouldBeRunning
        {
            get
            {
                return _runThread;
            }
        }

        public bool IsRunning
        {
            get
            {
                return _switcherThread.IsAlive;
            }
        }

        protected override void Dispose(bool disposing)
        {
            StopThread();
            base.Dispose(disposing);
        }
    }
}
