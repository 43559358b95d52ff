/*
 * Watches free disk space under the current exam's recording directory and, once a minute, the
 * patient video coverage of that exam, passing both downstream as packets. Disk status packets
 * from the source pass through _Process, which flags them as warning or critical against the two
 * thresholds and, when critical, posts a stop recording command. _OnNewInfo keeps the latest
 * recording command and exam, points the source at the exam's directory and restarts the source if
 * it is stopped. The coverage timer runs on a thread-pool thread and reads _currentExamInfo, which
 * info callbacks replace.
 */
using System;
using System.IO;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.Server.Processors;
using log4net;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;
using System.Threading;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    public class DiskStatusProcessor : AInfoPacketProcessor
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DiskStatusProcessor));
        private DiskStatusSource _source;
        private readonly ulong _warningThreshold;
        private readonly ulong _criticalThreshold;
        private RecordingCommand _currentRecordingCommand;
        /// <summary>
        /// The timer used to periodically request Patient video coverage percentage
        /// </summary>
        private readonly Timer _PVCCalculationTimer;
        /// <summary>
        /// The monitored exam
        /// </summary>
        private ExamInfo _currentExamInfo;

        /// <summary>
        /// The constructor.
        /// </summary>
        public DiskStatusProcessor(ulong warningThreshold, ulong criticalThreshold, int checkStatusInterval = -1) : this(warningThreshold, criticalThreshold, new DiskStatusSource(checkDiskStatusIntervalMS: checkStatusInterval)) { }

        /// <summary>
        /// The constructor.
        /// </summary>
        public DiskStatusProcessor(ulong warningThreshold, ulong criticalThreshold, DiskStatusSource source) : base(true)
        {
            _warningThreshold = warningThreshold;
            _criticalThreshold = criticalThreshold;
            _source = source;
            // Registers this processor to receive the packets the source produces; until an exam
            // sets PathToMonitor, the source produces no packets.
            _source.AddPostProcessor(this, false);
            _source.Start();
            // The first coverage check fires after 60 seconds, then every 60 seconds, whether or
            // not an exam has arrived.
            _PVCCalculationTimer = new Timer(_OnPVCCalculationTime, null, 60000, 60000);
        }

        private void _OnPVCCalculationTime(object state)
        {
            //  sanity check
            if (_currentExamInfo == null)
                return;
            try
            {
                double? patientVideoCoverage;
                //  open the file read only
                using (var dataAccess = new SignumDataAccess())
                {
                    // Opens the exam's recorded file read-only, so the coverage calculation reads
                    // the data while it is being written.
                    dataAccess.Open(Guid.Empty, _currentExamInfo.RecordedPath, true);
                    
                    if (dataAccess.Segments == null)
                    {
                        //  avoid cases of exams where it is not currently possible to recalculate PVC
                        return;
                    }

                    var videoSyncInfo = dataAccess.ReadInfo(InfoTypes.VideoSyncInfo, Guid.Empty) as VideoSyncInfo;
                    var events = dataAccess.ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty) as EventCollection;
                    var patientVideoCoverageCalculator = new PatientVideoCoverageCalculator();
                    var pvcRanges =
                        patientVideoCoverageCalculator.GetPVCRangesInExam(events, dataAccess.Segments);

                    // An exam with no coverage ranges yields a null coverage instead of a
                    // percentage, and that null is still pushed.
                    patientVideoCoverage = (pvcRanges.Count() == 0)
                        ? (double?)null
                        : patientVideoCoverageCalculator.CalculatePVCPercentage(pvcRanges, videoSyncInfo,
                            dataAccess.Segments);
                }

                var resultPacket = new InfoPacket(new PatientVideoCoverageInfo(patientVideoCoverage));
                // Runs on the timer thread, not on the thread that calls _Process.
                base._PushToPostProcessors(resultPacket);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            //  always proceed with inner dispose
            if (disposing)
            {
                _source.Dispose();
                _source = null;
                _PVCCalculationTimer?.Dispose();
                _currentExamInfo = null;
            }
            base.Dispose(disposing);
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            // The base produces the outgoing packets; the loop below only sets flags on them in
            // place.
            base._Process(packetIn, out packetsOut);
            foreach (var packetOut in packetsOut)
            {
                if (packetOut.PacketType == PacketTypes.DiskStatusPacket)
                {
                    var diskStatusPacket = packetOut as DiskStatusPacket;
                    // The critical check comes first, so a value below both thresholds is flagged
                    // only as critical. For example, with a warning threshold of 10 GB, a critical
                    // threshold of 1 GB and 500 MB free, Critical is set and Warning stays false.
                    if (diskStatusPacket.FreeDiskSpace < _criticalThreshold)
                    {
                        _logger.Info("Critically low disk space. Stopping recording.");
                        diskStatusPacket.Critical = true;
                        // This needs an earlier recording command to supply the amplifier mode. If
                        // no RecorderCommandInfo has arrived, _currentRecordingCommand is still
                        // null here and no stop command can be built.
                        if (_currentRecordingCommand != null)
                            _infoManager.SetInfo(new RecordingCommandInfo(RecordingModes.Stop, _currentRecordingCommand.AmplifierMode));
                    }
                    else if (diskStatusPacket.FreeDiskSpace < _warningThreshold)
                    {
                        _logger.Info("Warning, low disk space.");
                        diskStatusPacket.Warning = true;
                    }
                }
            }
            // Always reports success, so every packet from the base is passed on.
            return true;
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        /// <summary>
        /// Stops the source and drops its disk space provider, so a later exam can set a different
        /// PathToMonitor.
        /// </summary>
        public override void Reset()
        {
            _source.Reset();
        }

        protected override void _OnNewInfo(Patient.Extensions.IInfoBase info)
        {
            if (info.InfoType == InfoTypes.RecorderCommandInfo)
                _currentRecordingCommand = (info as RecordingCommandInfo).RecordingCommand;
            else if (info.InfoType == ExtensionInfoTypes.ExamInfo)
            {
                // The source throws InvalidOperationException if a provider already exists for
                // another directory, so an exam in a new directory needs Reset first.
                _source.PathToMonitor = Path.GetDirectoryName((info as ExamInfo).RecordedPath);
                _currentExamInfo = info as ExamInfo;
                //Ensure that the source for Disk Status packets is running
                if (_source != null && !_source.IsRunning())
                {
                    // Restarts the source after Reset has stopped it.
                    _source.Start();
                }
            }
        }
    }
}
