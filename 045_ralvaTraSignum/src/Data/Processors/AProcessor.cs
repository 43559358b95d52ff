/*
 * Forms one link of a processing chain. A pushed packet is reworked by the subclass's _Process,
 * and each resulting packet is pushed on to every post processor, which may sit behind a
 * ThreadSwitcher on its own thread. A separate pre processor can feed Process, which runs the
 * subclass step on each of its outputs. An info manager is handed down the chain; its change
 * events keep a clone of the latest segments, which the margin helpers use to widen time windows.
 * Dispose tears down everything below this processor.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data.Exceptions;
using ralvaTra.Signum.Data.Packets;
using log4net;

namespace ralvaTra.Signum.Data.Processors
{
    public abstract class AProcessor : IProcessor, IPushProcessorSource
    {
        #region fields
        private IProcessor _preProcessor;
        private List<IProcessor> _listPostProcessors;
        /// <summary>
        /// Push and _PushToPostProcessors take this lock for reading; adding, removing, setting the
        /// info manager and disposing take it for writing. Recursion is allowed, so a thread that
        /// already holds it can enter again without an exception.
        /// </summary>
        private readonly ReaderWriterLockSlim _postProcessorsLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Held for writing around _Process in Push, so only one ordinary packet is processed at a
        /// time; issue packets bypass it.
        /// </summary>
        private ReaderWriterLockSlim _processLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        protected string _preProcessDefault;
        protected IInfoManager _infoManager;
        private bool _updatePacketSize = true;
        protected bool _ignoreLockRule;

        #endregion

        #region properties

        public TimeSpan LeftMargin { get; set; }
        
        public TimeSpan Delay { get; set; }

        protected Segments _Segments
        {
            get;
            private set;
        }

        public bool Disposed
        {
            get;
            private set;
        }
        
        #endregion

        #region AProcessor implementation

        public AProcessor()
        {
            _listPostProcessors = new List<IProcessor>();
        }

        /// <summary>
        /// Gets the tail of a AProcessor chain.
        /// This is used to add processors to already created chains
        /// </summary>
        public AProcessor Tail
        {
            get
            {
                // Follows the first AProcessor among the post processors, ignoring any others,
                // until it reaches a processor with none. For A whose only post processor is a
                // ThreadSwitcher wrapping an AProcessor B that has no post processors, the tail is
                // B.
                if (_listPostProcessors.Count(p => p is AProcessor) == 0)
                {
                    return this;
                }
                return (_listPostProcessors.First(p => p is AProcessor) as AProcessor).Tail;
            }
        }

        public IProcessor PreProcessor
        {
            get
            {
                return _preProcessor;
            }
            set
            {
                _preProcessor = value;
            }
        }

        protected abstract bool _Process(IPacket packetIn, out IPacket[] packetsOut);

        public void AddPostProcessor(IProcessor processor, bool newThread)
        {
            // A ThreadSwitcher already runs its own thread, so asking for another one is refused
            // before the lock is taken.
            if (processor is ThreadSwitcher & newThread)
            {
                throw new NotSupportedException("adding thread switcher as a postprocessor on a new thread is not supported");
            }

            _postProcessorsLock.EnterWriteLock();
            try
            {
                // The info manager is handed over before any wrapping, so the inner processor gets
                // it; a new ThreadSwitcher wrapper receives one only when InfoManager is next
                // assigned on this processor.
                if (_infoManager != null)
                {
                    processor.InfoManager = _infoManager;
                }

                // if newThread is true, then wrap item in thread switcher
                if (newThread & !(processor is ThreadSwitcher))
                {
                    var threadSwitcher = new ThreadSwitcher();
                    threadSwitcher.AddPostProcessor(processor, false);
                    processor = threadSwitcher;
                }
                _OnAddPostProcessor(processor);
            }
            finally {
                _postProcessorsLock.ExitWriteLock();
            }
        }

        protected virtual void _OnAddPostProcessor(IProcessor processor)
        {
            // After Dispose the list is null, so adding or removing becomes a silent no-op.
            if (_listPostProcessors == null)
            {
                return;
            }
            _listPostProcessors.Add(processor);
        }

        public void RemovePostProcessor(IProcessor processor)
        {
            _postProcessorsLock.EnterWriteLock();
            try
            {
                _OnRemovePostProcessor(processor);
            }
            finally
            {
                _postProcessorsLock.ExitWriteLock();
            }
        }

        protected virtual void _OnRemovePostProcessor(IProcessor processor)
        {
            if (_listPostProcessors == null)
            {
                return;
            }
            _listPostProcessors.Remove(processor);
        }

        public List<IProcessor> PostProcessors
        {
            get
            {
                return _listPostProcessors;
            }
        }

        public virtual IInfoManager InfoManager
        {
            private get
            {
                return _infoManager;
            }
            set
            {
                // Moves the InfoChanged subscription from the old manager to the new one, so this
                // processor listens to one manager at a time. The same manager then goes to the
                // pre processor and, under the write lock, to each post processor, and each of
                // them passes it further down.
                if (_infoManager != null)
                {
                    _infoManager.InfoChanged -= _OnInfoChanged;
                }
                _infoManager = value;

                _infoManager.InfoChanged += _OnInfoChanged;
                if (_preProcessor != null)
                {
                    _preProcessor.InfoManager = value;
                }
                _postProcessorsLock.EnterWriteLock();
                try
                {
                    if (_listPostProcessors.Count > 0)
                    {
                        foreach (IProcessor item in _listPostProcessors)
                        {
                            item.InfoManager = value;
                        }
                    }
                }
                finally
                {
                    _postProcessorsLock.ExitWriteLock();
                    
                }
                
            }
        }

        /// <summary>
        /// Every packet the preprocessor returns is processed in order and the outputs are joined.
        /// </summary>
        public bool Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            // The result is true only if every _Process call returns true. For example, the pre
            // processor gives [a, b], a yields [x] and b yields [y, z], so packetsOut is [x, y,
            // z]. The pre processor's own return value is ignored, and nothing here takes the
            // process lock or forwards to post processors.
            IPacket p = packetIn;
            if (_preProcessor != null)
            {
                IPacket[] prePackets;
                _preProcessor.Process(p, out prePackets);
                var results = new List<IPacket>();
                bool processed = true;
                foreach (IPacket pre in prePackets)
                {
                    IPacket[] outs;
                    processed &= _Process(pre, out outs);
                    results.AddRange(outs);
                }
                packetsOut = results.ToArray();
                return processed;
            }
            return _Process(p, out packetsOut);
        }

        public virtual IPacket[] Pull(DateTime start, TimeSpan duration, TimeSpan leftmargin, TimeSpan delay)
        {
            throw new NotImplementedException();
        }

        public virtual void Push(IPacket packet)
        {
            // A null packet is dropped. Push calls _Process directly, so the pre processor is not
            // used on this path.
            if (packet == null)
            {
                return;
            }
            IPacket[] packetsOut;
            // Issue packets go through _TryProcess without the process lock, so a failure is
            // logged and the issue packet itself travels on. Any other packet is processed under
            // the write lock, and an exception from _Process leaves Push after the lock is
            // released.
            if (packet.PacketType == PacketTypes.IssuePacket)
            {
                _TryProcess(packet, out packetsOut);
            }
            else
            {
                try
                {
                    _processLock.EnterWriteLock();
                    _Process(packet, out packetsOut);
                }
                finally
                {
                    _processLock.ExitWriteLock();
                }
            }
            
            // Outputs are sent packet by packet: the first output reaches every post processor
            // before the second is sent. Nothing is sent when there are no outputs, no post
            // processors, or a null list after Dispose.
            _postProcessorsLock.EnterReadLock();
            try
            {
                if (_listPostProcessors == null)
                {
                    return;
                }
                if (_listPostProcessors.Count > 0)
                {
                    if (packetsOut.Length == 0)
                    {
                        return;
                    }
                    foreach (IPacket p in packetsOut)
                    {
                        foreach (IProcessor postprocessor in _listPostProcessors)
                        {
                            postprocessor.Push(p);
                        }
                    }
                }
            }
            finally
            {
                _postProcessorsLock.ExitReadLock();
            }
        }

        /// <summary>
        /// On any exception the error is logged with the packet's type name and the input packet
        /// becomes the only output, so downstream still receives it; the false result marks the
        /// failure.
        /// </summary>
        protected bool _TryProcess(IPacket packet, out IPacket[] packetsOut)
        {
            try
            {
                _Process(packet, out packetsOut);
                return true;
            }
            catch(Exception e)
            {
                _GetLogger().Error(string.Format("Error processing packet of type {0}", packet.GetType().Name), e);
                packetsOut = new[] { packet };
                return false;
            }
        }

        protected abstract ILog _GetLogger();

        public abstract void Reset();

        /// <summary>
        /// A post processor that throws stops delivery to the ones after it, and the exception goes
        /// back to the caller once the read lock is released.
        /// </summary>
        protected void _PushToPostProcessors(IPacket packetoPush)
        {
            _postProcessorsLock.EnterReadLock();
            try
            {
                if (_listPostProcessors == null)
                {
                    return;
                }
                foreach (IProcessor postprocessor in _listPostProcessors)
                {
                    postprocessor.Push(packetoPush);
                }
            }
            finally
            {
                _postProcessorsLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reports the exception downstream as an IssuePacket; a failure to push it is only logged.
        /// </summary>
        protected void _TryPushIssue(Exception ex)
        {
            try
            {
                // ThreadSwitcher uses this to report failures of its worker thread downstream.
                _PushToPostProcessors(new IssuePacket(new IssuePacketHeader(ex)));
            }
            catch (Exception issueException)
            {
                _GetLogger().Error(issueException);
            }
        }

        // for testing purposes
        private bool _ObjectWasLocked(object x)
        {
           
            // Returns true only when another thread holds the monitor. Monitor is reentrant, so if
            // the calling thread already owns it, TryEnter succeeds and the result is false.
            if (Monitor.TryEnter(x)) {
                Monitor.Exit(x);
                return false;
            }
            return true;
        }

        protected abstract void _InfoChanged(object sender, InfoChangedEventArgs e);

        public string PreProcessDefault
        {
            get
            {
                return _preProcessDefault;
            }
        }

        private void _OnInfoChanged(object sender, InfoChangedEventArgs e)
        {
            // A Segments change keeps a clone rather than the event's instance. It is stored
            // before the subclass's _InfoChanged runs, so that handler already sees the new
            // segments; every info change of any type reaches _InfoChanged.
            if (e.InfoType == InfoTypes.Segments)
            {

                var s = e.Info as Segments;
                _Segments = s.Clone();
                
            }
            _InfoChanged(sender, e);
        }


        /********* LEFT MARGIN HACK ***************/

        /// <summary>
        /// This function makes a margin on the left side of a segment so that the new segment is longer.
        /// Forinstance for a spikedetection process, there might be a need to calculate a little backwards
        /// because an item was actually found in the last window.
        /// </summary>
        /// <param name="timeIn">Left boundary of window</param>
        /// <param name="durationIn">Length of window</param>
        /// <param name="timeOut"></param>
        /// <param name="durationOut"></param>
        public void AddMargin(DateTime timeIn, TimeSpan durationIn, out DateTime timeOut, out TimeSpan durationOut)
        {
            _AddMargin(timeIn, durationIn, LeftMargin, Delay, out timeOut, out durationOut);
        }

        protected void _AddMargin(DateTime timeIn, TimeSpan durationIn, TimeSpan margin, TimeSpan delay, out DateTime timeOut, out TimeSpan durationOut)
        {
            // With no margin and no Delay the window is returned unchanged and _Segments is not
            // touched; otherwise _Segments must already have been set by a Segments info change.
            // This check reads the Delay property, while the later steps use the delay argument;
            // AddMargin passes Delay, so the two agree on that path.
            if (margin == TimeSpan.Zero && Delay == TimeSpan.Zero)
            {
                durationOut = durationIn;
                timeOut = timeIn;
                return;
            }

            DateTime newStart;
            TimeSpan newLength;
            _Segments.AddMargin(timeIn, durationIn, margin, out newStart, out newLength);

            timeOut = newStart;
            durationOut = newLength;

            int leftindex, rightindex;
            bool leftexact, rightexact;
            // The delay is added only when both lookups report exact and the window end and end
            // plus delay fall in the same segment. For example, a 3 s window with a 500 ms delay
            // becomes 3.5 s in that case and stays 3 s otherwise.
            _Segments.GetLastSegment(timeOut + durationOut, out leftindex, out leftexact);
            _Segments.GetLastSegment(timeOut + durationOut + delay, out rightindex, out rightexact);
            
            if (leftindex == rightindex & leftexact & rightexact)
            {
                 durationOut = durationOut + delay;
            }
        }
       
        #endregion

        public virtual bool UpdatePacketSize
        {
            get
            {
                return _updatePacketSize;
            }
            set
            {
                _updatePacketSize = value;
            }
        }

        public virtual byte[] GetData(int dataType, out int originalsize)
        {
            throw new NotImplementedException();
        }


        public void Dispose()
        {
            // Repeated calls return at once. The InfoChanged handler is detached before the chain
            // is torn down, and Disposed is set only after Dispose(bool) returns.
            if (Disposed)
            {
                return;
            }
            if (_infoManager != null) {
                _infoManager.InfoChanged -= _OnInfoChanged;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            Disposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposes the pre processor and every post processor, each of which disposes its own
            // chain, then clears the references in finally so later pushes and additions do
            // nothing. If one disposal throws, the rest are skipped but the references are still
            // cleared.
            _postProcessorsLock.EnterWriteLock();
            try
            {
                if (_preProcessor != null)
                {
                    _preProcessor.Dispose();
                }
                if (_listPostProcessors != null)
                {
                    foreach (IProcessor processor in _listPostProcessors)
                    {
                        processor.Dispose();
                    }
                }
            }
            catch
            {
                return;
            }
            finally
            {
                _listPostProcessors = null;
                _preProcessor = null;
                _preProcessDefault = null;
                _infoManager = null;
                _postProcessorsLock.ExitWriteLock();
            }
        }
    }
}
