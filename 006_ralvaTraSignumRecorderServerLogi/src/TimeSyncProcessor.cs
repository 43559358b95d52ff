/*
 * Aligns the FENVEZA clock with the PC clock during a recording. A recorder command decides which
 * of two SyncLogics models exist, one for the PC and one for the amplifier, and app settings
 * decide whether each gets a FENVEZATimeFilter. Storage packets feed the PC model and amplifier
 * status packets feed the amplifier model, and an accepted pair can also be pushed on as a video
 * sync point. Event, montage and video sync times are mapped through the PC model when it exists,
 * else through the amplifier model. An amplifier setup packet sets the delay added to FENVEZA-side
 * times, so it affects only packets handled after it.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Processors;
using log4net;
using System;
using System.Configuration;
using System.Globalization;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// Keeps track of FENVEZA timestamps against PC timestamps, for recordings from the local pc or an
    /// amplifier, and converts PC based timestamps (events, montage changes, video sync points) to
    /// estimated FENVEZA time. Generated sync points are pushed to the postprocessors.
    /// </summary>
    public class TimeSyncProcessor : AInfoPacketProcessor
    {
        private static ILog _logger = LogManager.GetLogger(typeof(TimeSyncProcessor));
        /// <summary>
        /// Null means there is no model for that kind of recording; only _OnNewInfo creates or
        /// drops these, and Dispose clears them.
        /// </summary>
        private SyncLogics _syncPC;
        private SyncLogics _syncAmplifier;
        private RecordingCommand _recordingCommand;

        /// <summary>
        /// Settings are read once in the constructor, so changing them later has no effect on a
        /// running instance.
        /// </summary>
        private bool _filterFENVEZATimeOnAmpRecordings;
        private bool _filterFENVEZATimeOnPCRecordings;
        private double _amplifierAlpha;
        private double _pcAlpha;

        public TimeSyncProcessor() : base(true)
        {
            _ignoreLockRule = true;

            // A missing or unparsable value gives the default: filtering on for amplifier
            // recordings and off for PC recordings.
            if (!bool.TryParse(ConfigurationManager.AppSettings["FilterFENVEZATimeForAmplifierRecordings"], out _filterFENVEZATimeOnAmpRecordings))
            {
                _filterFENVEZATimeOnAmpRecordings = true;
            }
            if (!bool.TryParse(ConfigurationManager.AppSettings["FilterFENVEZATimeForPCRecordings"], out _filterFENVEZATimeOnPCRecordings))
            {
                _filterFENVEZATimeOnPCRecordings = false;
            }

            // With AllowDecimalPoint and the invariant culture, "0.005" parses, but a sign, an
            // exponent or surrounding spaces make parsing fail and the default is used. The alpha
            // goes only to the FENVEZATimeFilter constructor.
            if(!double.TryParse(ConfigurationManager.AppSettings["AmplifierRecordingFENVEZATimeFilterAlpha"], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _amplifierAlpha))
            {
                _amplifierAlpha = .005;
            }

            if (!double.TryParse(ConfigurationManager.AppSettings["PCRecordingFENVEZATimeFilterAlpha"], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _pcAlpha))
            {
                _pcAlpha = .01;
            }

            double statX24ShiftMs;
            // Because no sign is allowed, a negative shift such as "-20" falls back to 0. The
            // shift takes effect only once an amplifier setup reports StatX24.
            if (!double.TryParse(ConfigurationManager.AppSettings["StatX24FENVEZASyncShiftMS"], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out statX24ShiftMs))
            {
                statX24ShiftMs = 0;
            }
            _statX24FENVEZADelay_span = TimeSpan.FromMilliseconds(statX24ShiftMs);
        }

        /// <summary>
        /// Added to FENVEZA-side times of generated sync points and of events already stamped in
        /// FENVEZA time. It stays zero until an amplifier setup packet arrives.
        /// </summary>
        TimeSpan _fenvezaDelay = TimeSpan.FromMilliseconds(0);
        TimeSpan _statX24FENVEZADelay_span = TimeSpan.FromMilliseconds(0);

        /// <summary>
        /// Counters of accepted sync pairs; recorder commands never reset them.
        /// </summary>
        int _ampCount;
        int _pcCount;
        /// <summary>
        /// Only recorder command infos matter here; every other info type is ignored.
        /// </summary>
        protected override void _OnNewInfo(IInfoBase info)
        {
            if (info.InfoType == InfoTypes.RecorderCommandInfo)
            {
                _recordingCommand = (info as RecordingCommandInfo).RecordingCommand;
                var pcRecording = _recordingCommand.RecordingMode.HasFlag(RecordingModes.Basic);
                var ampRecording = _recordingCommand.RecordingMode.HasFlag(RecordingModes.Amplifier);

                // An existing model is kept when the flag is still set, so a repeated command does
                // not rebuild it.
                if (pcRecording)
                {
                    if (_syncPC == null)
                        _syncPC = new SyncLogics();
                }
                else if(!pcRecording)
                {
                    // An Unknown mode leaves existing models untouched; a known mode without the
                    // flag drops the model. For example, a mode of Amplifier alone sets _syncPC to
                    // null and keeps or creates _syncAmplifier.
                    if(_syncPC != null && _recordingCommand.RecordingMode != RecordingModes.Unknown)
                    {
                        _syncPC = null;
                    }
                }

                if (ampRecording)
                {
                    if (_syncAmplifier == null)
                        _syncAmplifier = new SyncLogics();
                }
                else if (!ampRecording)
                {
                    if(_syncAmplifier != null && _recordingCommand.RecordingMode != RecordingModes.Unknown)
                    {
                        _syncAmplifier = null;
                    }
                }

                // A filter is attached at most once per model instance, so a newly created model
                // gets a fresh filter while a kept one keeps its current filter.
                if (_syncAmplifier != null && _filterFENVEZATimeOnAmpRecordings && _syncAmplifier.Filter == null)
                {
                    _syncAmplifier.Filter = new FENVEZATimeFilter(_amplifierAlpha);
                }
                if (_syncPC != null && _filterFENVEZATimeOnPCRecordings && _syncPC.Filter == null)
                {
                    _syncPC.Filter = new FENVEZATimeFilter(_pcAlpha);
                }
            }
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            // The base call fills packetsOut. The handlers then change those packets in place or
            // push extra packets to the postprocessors, and each packet matches at most one
            // branch.
            base._Process(packetIn, out packetsOut);

            foreach (var outPacket in packetsOut)
            {
                if (outPacket.PacketType == PacketTypes.StoragePacket || outPacket.PacketType == PacketTypes.StoragePacketSkipFile)
                {
                    _OnStoragePacket(outPacket as StoragePacket);
                }
                else if (outPacket.PacketType == PacketTypes.AmplifierStatusPacket)
                {
                    _OnAmplifierStatusPacket(outPacket as AmplifierStatusPacket);
                }
                else if (outPacket.PacketType == PacketTypes.VideoSyncPacket)
                {
                    _OnVideoSyncPacket(outPacket as VideoSyncPacket);
                }
                else if (outPacket.PacketType == InfoTypes.EventInfo)
                {
                    _OnEventPacket(outPacket as InfoPacket);
                }
                else if (outPacket.PacketType == InfoTypes.MontageInfo)
                {
                    _OnMontagePacket(outPacket as InfoPacket);
                }
                else if (outPacket.PacketType == InfoTypes.AmplifierSetup)
                {
                    // The delay set here already applies to packets that come later in the same
                    // array.
                    _OnAmplifierSetupPacket(outPacket);
                }
            }

            // The result is true whatever the handlers did.
            return true;
        }

        private void _OnAmplifierSetupPacket(IPacket packet)
        {
            var amplifierSetup = (packet as InfoPacket).Info as AmplifierSetup;
            // Any other amplifier, or info that is not an AmplifierSetup, resets the delay to
            // zero.
            if (amplifierSetup?.AmplifierId == AmplifierConstants.StatX24)
            {
                _fenvezaDelay = _statX24FENVEZADelay_span;
            }
            else
            {
                _fenvezaDelay = TimeSpan.FromMilliseconds(0);
            }
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        /// <summary>
        /// With both models present the PC model wins; with neither, the PC time is returned
        /// unchanged, so 10:00:00 stays 10:00:00.
        /// </summary>
        private DateTime _GetEstimatedFENVEZATime(DateTime time)
        {
            if(_syncPC == null && _syncAmplifier == null)
            {
                return time;
            }
            else if (_syncPC == null)
            {
                return _syncAmplifier.EstimateFENVEZATime(time, false);
            }
            else
            {
                return _syncPC.EstimateFENVEZATime(time, false);
            }
        }

        private void _OnMontagePacket(InfoPacket infoPacket)
        {
            var montage = infoPacket.Info as Montage;

            // The montage change time is overwritten, and the montage is written back to the
            // packet.
            var fenvezaTime = _GetEstimatedFENVEZATime(montage.ChangeTime);
            _logger.InfoFormat("Updating montage change time from PC time ({0:o}) to FENVEZA time ({1:o})", montage.ChangeTime, fenvezaTime);
            montage.ChangeTime = fenvezaTime;
            infoPacket.Info = montage;
        }

        private void _OnEventPacket(InfoPacket eventPacket)
        {
            var eventMarker = (EventMarker)eventPacket.Info;

            // Events already stamped in FENVEZA time only get the model-specific delay. Estimated
            // times below get no delay, unlike the video and storage sync points.
            if (!eventMarker.TimestampIsPcTime)
            {
                eventMarker.StartTime = eventMarker.StartTime + _fenvezaDelay;
                eventPacket.Info = eventMarker;
                _logger.InfoFormat("Event already in FENVEZA time = {0:o}", eventMarker.StartTime);
            }
            else
            {
                var fenvezaTime = _GetEstimatedFENVEZATime(eventMarker.StartTime);

                _logger.InfoFormat("Interpolated FENVEZA time for new event. PC time = {0:o}\tFENVEZA time = {1:o}", eventMarker.StartTime, fenvezaTime);

                // Estimates 15 minutes or more away from the PC time are discarded. For example, a
                // PC time of 10:00:00 with an estimate of 10:00:02 is accepted, while an estimate
                // of 10:20:00 or of 09:40:00 keeps 10:00:00, because Duration makes the check work
                // in both directions.
                if ((fenvezaTime - eventMarker.StartTime).Duration() < TimeSpan.FromMinutes(15))
                {
                    eventMarker.StartTime = fenvezaTime;
                    eventPacket.Info = eventMarker;
                }
            }
        }

        /// <summary>
        /// The incoming packet remains in packetsOut unchanged; each generated point goes out as a
        /// new packet. With no model, nothing is pushed.
        /// </summary>
        private void _OnVideoSyncPacket(VideoSyncPacket videoSyncPacket)
        {
            // Assume this is PC
            if (_syncPC != null)
            {
                var syncPoints = _syncPC.GenerateVideoSyncPoints(videoSyncPacket.PCSyncPoint);
                foreach (var syncPoint in syncPoints)
                {
                    // The delay is applied to each point after generation, so the model itself
                    // works without the delay.
                    syncPoint.FENVEZAPosition = syncPoint.FENVEZAPosition + _fenvezaDelay;
                    _logger.InfoFormat("PC Video\tPC time = {0:o}\tFENVEZA time = {1:o}", syncPoint.PcPosition, syncPoint.FENVEZAPosition);
                    var fenvezaSyncPacket = new VideoSyncPacket { FENVEZASyncPoint = syncPoint };
                    _PushToPostProcessors(fenvezaSyncPacket);
                }
            }
            else if(_syncAmplifier != null)
            {
                var syncPoints = _syncAmplifier.GenerateVideoSyncPoints(videoSyncPacket.PCSyncPoint);
                foreach (var syncPoint in syncPoints)
                {
                    syncPoint.FENVEZAPosition = syncPoint.FENVEZAPosition + _fenvezaDelay;
                    _logger.InfoFormat("AMP Video\tPC time = {0:o}\tFENVEZA time = {1:o}", syncPoint.PcPosition, syncPoint.FENVEZAPosition);
                    var fenvezaSyncPacket = new VideoSyncPacket { FENVEZASyncPoint = syncPoint };
                    _PushToPostProcessors(fenvezaSyncPacket);
                }
            }
        }

        private void _OnStoragePacket(StoragePacket storagePacket)
        {
            if (_syncPC != null)
            {
                // The pair is stored unshifted; the delay is added only to the pushed sync point.
                var fenvezaTimestamp = _syncPC.StoreFENVEZASyncpoint(storagePacket.Timestamp, storagePacket.PCTime, true);
                if (fenvezaTimestamp)
                {
                    // The counter is checked before it is incremented, so the 1st, 6th and 11th
                    // accepted pairs are published, which gives counts 0, 5 and 10.
                    if (_pcCount++ % 5 == 0)
                    {
                        VideoSyncPointFactory factory = new VideoSyncPointFactory("FENVEZA_PC", null);
                        // The third argument uses the count after the increment, in seconds: 1 for
                        // the first published point, then 6, then 11.
                        var syncPoint = factory.Create(storagePacket.Timestamp + _fenvezaDelay, storagePacket.PCTime, TimeSpan.FromSeconds(_pcCount));
                        // Stream type 1 marks points from the PC model; amplifier points use 2.
                        syncPoint.StreamType = 1;
                        _PushToPostProcessors(new VideoSyncPacket { FENVEZASyncPoint = syncPoint });
                    }
                }
            }
            else if(_syncAmplifier != null)
            {
                // With no PC sync, the packet's FENVEZA timestamp is replaced with an estimate made
                // from its PC time, so storage follows the amplifier model. With PC sync, the
                // stored timestamp is left unchanged.
                storagePacket.Timestamp = _syncAmplifier.EstimateFENVEZATime(storagePacket.PCTime, false);
            }
        }

        private void _OnAmplifierStatusPacket(AmplifierStatusPacket statusPacket)
        {
            if (_syncAmplifier != null)
            {
                // A status without timing info adds nothing.
                var timings = statusPacket.AmplifierStatus.GetTimingInfo();
                if (timings != null)
                {
                    var fenvezaTime = timings.FENVEZATime;
                    var pcTime = timings.PCTime;

                    var fenvezaTimestamp = _syncAmplifier.StoreFENVEZASyncpoint(fenvezaTime, pcTime, true);
                    if (fenvezaTimestamp)
                    {
                        // Any int modulo 1 is 0, so every accepted amplifier pair is published and
                        // the third argument counts up 1, 2, 3 seconds.
                        if (_ampCount++ % 1 == 0)
                        {
                            VideoSyncPointFactory factory = new VideoSyncPointFactory("FENVEZA_AMP", null);
                            var syncPoint = factory.Create(fenvezaTime + _fenvezaDelay, pcTime, TimeSpan.FromSeconds(_ampCount));
                            syncPoint.StreamType = 2;
                            _PushToPostProcessors(new VideoSyncPacket { FENVEZASyncPoint = syncPoint });
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Dropping the references makes later packet handling behave as if there were no
            // model, until a new recorder command arrives.
            if (_syncPC != null)
            {
                _syncPC = null;
            }
            if (_syncAmplifier != null)
            {
                _syncAmplifier = null;
            }

            base.Dispose(disposing);
        }
    }
}
