/*
 * Builds and runs a chain of processing stages that pulls data for a time range from the innermost
 * source. Each PullProcessor wraps one IProcessor created by reflection from a type name, plus an
 * optional predecessor PullProcessor that feeds it. Pull walks down the chain to the stage without
 * a predecessor, which pulls from its source. Each outer stage then runs every returned packet
 * through Process and may realign and pad the result. InfoManager and DataAccess are set on the
 * outermost puller and passed down the whole chain, and Dispose releases every stage recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// One link of the chain, owning its processor and its predecessor link.
    /// </summary>
    public class PullProcessor : IDisposable
    {
        protected IProcessor _processor;
        protected string _name;
        protected PullProcessor _prePuller;
        private IDataAccess _dataAccess;
        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(PullProcessor));
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="processor">Verarbeitungsprozess</param>
        public PullProcessor(string processor)
        {
            // The name must be resolvable by Type.GetType; the created object must implement
            // IProcessor or NotSupportedException is thrown.
            Type type = Type.GetType(processor);
            var appDomain = AppDomain.CurrentDomain;
            Assembly[] assemblies = appDomain.GetAssemblies();
            object o = Activator.CreateInstance(type);

            _processor = o as IProcessor;
            if (_processor == null)
            { throw new NotSupportedException(); }
            // The predecessor comes from the processor's own default, so a chain grows one stage
            // at a time until a processor names no default.
            if (_processor.PreProcessDefault != null && _processor.PreProcessDefault.Length > 0)
                _prePuller = _CreatePrePuller(_processor.PreProcessDefault);
            else _prePuller = null;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="processors">Verarbeitungsprozesse</param>
        public PullProcessor(string[] processors)
        {
            // The first name is this stage and the remaining names become predecessors: for {A, B,
            // C}, A processes what B produces from what C pulls.
            Queue<string> procsQ = new Queue<string>(processors);
            var appDomain = AppDomain.CurrentDomain;
            Assembly[] assemblies = appDomain.GetAssemblies();
            Type type = Type.GetType(procsQ.Dequeue());
            if(type == null)
            {
                throw new NullReferenceException("Processor type not found!");
            }
            object o = Activator.CreateInstance(type);
            _processor = o as IProcessor;
            if (_processor == null)
            { throw new NotSupportedException(); }
            // Once the queue is empty, this stage becomes the source stage and pulls data itself.
            if (procsQ.Count > 0)
                _prePuller = _CreatePrePuller(procsQ.ToArray());
            else _prePuller = null;
        }

        /// <summary>
        /// Erstellt ein Gateway für den Vorgänger Processor
        /// </summary>
        protected virtual PullProcessor _CreatePrePuller(string[] processorTypes)
        {
            return new PullProcessor(processorTypes);
        }

        /// <summary>
        /// Erstellt ein Gateway für den Vorgänger Processor
        /// </summary>
        protected virtual PullProcessor _CreatePrePuller(string processorType)
        {
            return new PullProcessor(processorType);
        }

        /// <summary>
        /// Der enthaltene Processor
        /// </summary>
        public IProcessor Processor
        {
            get
            {
                return _processor;
            }
        }

        /// <summary>
        /// The left margin and delay gathered on the way down are handed to the predecessor or, at
        /// the innermost stage, to the processor's own Pull.
        /// </summary>
        public virtual IPacket[] Pull(DateTime start, TimeSpan duration, TimeSpan leftMargin, TimeSpan delay)
        {
            try
            {
                // Only one stage in a chain may ask for a left margin; a second one, with a margin
                // already passed in from an outer stage, throws.
                if (_processor.LeftMargin > TimeSpan.Zero)
                {
                    if (leftMargin > TimeSpan.Zero && _processor.LeftMargin > TimeSpan.Zero)
                    { 
                        throw new NotSupportedException("two or more processors with leftmargin not supported"); 
                    }

                    leftMargin = _processor.LeftMargin;
                }
                // Delay is limited the same way to one stage per chain.
                if (_processor.Delay > TimeSpan.Zero)
                {
                    if (delay > TimeSpan.Zero)
                    {
                        throw new NotSupportedException("two or more processors with delay not supported");
                    }

                    delay = _processor.Delay;
                }

                if (_prePuller == null)
                {
                    var res = _processor.Pull(start, duration, leftMargin, delay);
                    if (_processor.UpdatePacketSize)
                        _UpdatePacketSize(res,start,duration);

                    return res;
                }
                else
                {
                    List<IPacket> res = new List<IPacket>();
                    // Input for this stage comes from the whole predecessor chain, pulled with the
                    // same range.
                    IPacket[] processorIn = _prePuller.Pull(start, duration, leftMargin, delay);

                    // Reset before every pull so state from an earlier range does not affect this
                    // one.
                    _processor.Reset();
                    foreach (IPacket p in processorIn)
                    {
                        IPacket[] processorOut;
                        bool result = _processor.Process(p, out processorOut);

                        // Each input packet is disposed once processed, so packets returned by the
                        // predecessor must not be used after this loop.
                        p.Dispose();

                        if (result)
                        {
                            res.AddRange(processorOut);
                        }
                    }
                    // Realignment uses this stage's margin and delay and the range asked for by
                    // the caller.
                    if (_processor.UpdatePacketSize)
                        _UpdatePacketSize(res.ToArray(), start, duration);

                    return res.ToArray();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Gateway für den Vorgänger Processor
        /// </summary>
        public PullProcessor PrePuller
        {
            get
            {
                return _prePuller;
            }
            set
            {
                _prePuller = value;
            }
        }

        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Write-only; setting it reaches every processor down the chain.
        /// </summary>
        public IInfoManager Infomanager
        {
            set
            {
                _processor.InfoManager = value;
                if (_prePuller != null)
                    _prePuller.Infomanager = value;
            }
        }

        /// <summary>
        /// Reaches every stage, but only processors implementing IDataAccessProcessor receive it.
        /// </summary>
        public IDataAccess DataAccess
        {
            set
            {
                _dataAccess = value;
                if (_processor is IDataAccessProcessor)
                {
                    (_processor as IDataAccessProcessor).DataAccess = value;
                }
                if (_prePuller != null)
                    _prePuller.DataAccess = value;
            }
        }

        /// <summary>
        /// Shifts packets back by the delay, trims or pads them so the whole set spans
        /// desiredDuration, and clears their left margins.
        /// </summary>
        protected void _UpdatePacketSize(IPacket[] packets, DateTime desiredStart, TimeSpan desiredDuration)
        {
            try
            {
                // Stages with no left margin and no delay leave packets as they are.
                if (_processor.LeftMargin == TimeSpan.Zero && _processor.Delay == TimeSpan.Zero)
                {
                    return;
                }
                TimeSpan current = new TimeSpan();
                DataPacket[] dataPackets = packets.Where((IPacket p) => { return (p.PacketType == PacketTypes.DataPacket); }).Cast<DataPacket>().ToArray();

                var segments = _dataAccess.Segments;

                for (int i = 0; i < dataPackets.Length; i++)
                {
                    // Undoes the delay by moving each packet's timestamp back by the same amount.
                    dataPackets[i].Timestamp = dataPackets[i].Timestamp - _processor.Delay;
                    TimeSpan leftPad = new TimeSpan();
                    TimeSpan rightPad = new TimeSpan();
                    leftPad = -dataPackets[i].LeftMargin;
                    if (_processor.Delay > TimeSpan.Zero)
                    {
                        // A packet whose duration has no millisecond part, such as 10 s rather
                        // than 10.25 s, gets a right pad equal to the delay.
                        if (dataPackets[i].Duration.Milliseconds == 0) // we delayed the packaging. last package must be padded to keep original duration
                        {
                            rightPad = _processor.Delay;
                        }
                    }
                    // The left pad is the negative of margin plus delay: a 2 s margin and 1 s
                    // delay give a left pad of -3 s.
                    leftPad = leftPad - _processor.Delay;
                    // For the last packet the right pad is recomputed so totals meet
                    // desiredDuration: desired 10 s, one 12 s packet, left pad -2 s gives 10 - (12
                    // + 0 - 2) = 0.
                    if (i == dataPackets.Length - 1)
                    {
                        rightPad = desiredDuration - (dataPackets[i].Duration + current + leftPad);
                    }
                    if (leftPad.Duration().Ticks > 0 || rightPad.Duration().Ticks > 0)
                    {
                        dataPackets[i].Pad(leftPad, rightPad);
                    }
                    // folgende Zeile ist für die NxP24_3 wichtig, da dort das Packet beim Beginn
                    // des Workdocs beginnen muss, die Datei möglicherweise aber kürzer als das Dokument ist
                    // wir dürfen dann nur die Daten nehmen die etweder im Dokument ANGEZEIGT werden oder davor liegen!
                    dataPackets[i].LeftMargin = TimeSpan.Zero;
                    // Summed after padding, so the last packet's right pad accounts for earlier
                    // packets' final lengths.
                    current += dataPackets[i].Duration;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this processor and then the predecessor chain; errors are swallowed, and
        /// _processor is cleared even when disposal throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (_processor != null)
                        _processor.Dispose();
                    if (_prePuller != null)
                        _prePuller.Dispose();
                }
            }
            catch
            {
            }
            finally
            {
                _processor = null;
            }

        }
        #endregion
    }
}
