/*
 * Runs a recording server's packet pipeline as a process-wide singleton. A chain of processors
 * shares one ExtendedInfoManager: packets enter at the info processor, and the end of the chain
 * fans out to each connected receiver through its own ThreadSwitcher. GetInstance creates the
 * instance; it runs _Initialize at once during power-loss recovery, otherwise the first
 * AddReceiver does. Each new receiver first gets a snapshot of the current state as queued
 * packets. Timers watch for clock drift and, for exam types set up to split, close the current
 * file, create a new exam row and register it with the remote server. StopAll and Dispose tear
 * everything down under the same static lock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Timers;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using Exam = ralvaTra.Patient.Data.Exam;
using Parameters = ralvaTra.Patient.Data.Parameters;
using Montage = ralvaTra.Signum.Data.Montage;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Server.Data;
using ralvaTra.Signum.Config.Data;
using ralvaTra.Signum.Data;
using static ralvaTra.Signum.Data.ContextTypes;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Parameters;
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.Data.VitalSignsHelpers;
using ralvaTra.Signum.Server;
using ralvaTra.Signum.Server.Data;
using ralvaTra.Signum.Server.Processors;
using log4net;
using Toolbox.Utils;
using VitalSignsCommon;

namespace ralvaTra.Signum.RecorderServer.Logics
{

    /// <summary>
    /// Owns every processor in the pipeline and the receiver fan-out. Callers must hold or take the
    /// static _lock before touching the chain, because packet pushes, receiver changes and teardown
    /// all rely on it.
    /// </summary>
    public class RecorderBuilder : IDisposable
    {
        #region Private Fields

        private static ILog _logger = LogManager.GetLogger(typeof(RecorderBuilder));
        /// <summary>
        /// IV for the TripleDES encryption of the license file. SetInfo writes that file and
        /// _AddStateToReceiverQueue reads it, so both sides must use this same pair with _key or
        /// the stored file cannot be read back.
        /// </summary>
        private static byte[] _iv = Encoding.UTF8.GetBytes("IV_PLHLD");
        private static byte[] _key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_24_BYTES");
        /// <summary>
        /// File name under CommonPaths.CommonAppDataClient that keeps the last license info. It
        /// lets a receiver still get a license after the info manager has lost it.
        /// </summary>
        private readonly string _licenseInfoFileName = "AnInitial.StartupInfo";
        /// <summary>
        /// Static, so GetInstance, SingletonInitialized and instance methods on whichever instance
        /// is current all share one lock. The singleton reference, the receiver dictionary and
        /// pushes into the chain are guarded by it.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Starts signalled, so the first _StartRemoteControlService call does not block. StopAll
        /// resets it and then queues _StopRemoteControlService to set it again, and a later restart
        /// waits on it for up to 60 s.
        /// </summary>
        private static AutoResetEvent waitHandleRemoteService = new AutoResetEvent(true);
        private static bool _wasTimeServiceRunning = true;
        private AmplifierProcessor _amplifierProcessor;
        private InfoProcessor _infoProcessor;
        private DiskStatusProcessor _diskStatusProcessor;
        private CommonProcessingProcessor _commonProcessingProcessor;
        private FileWriteProcessor _fileWriteProcessor;
        private VideoProcessor _videoProcessor;
        private TimeSyncProcessor _timeSyncProcessor;
        private ExtendedInfoManager _infoManager;
        private PhoticProcessor _photicProcessor;
        private VitalSignsProcessor _vitalSignsProcessor;
        private SpikeAndSeizureProcessor _spikeAndSeizureProcessor;
        private ContinuousImpedanceProcessor _continuousImpedanceProcessor;
        private ReactionTimeProcessor _reactionTimeProcessor;
        private PowerLossRecovery _powerLoss;
        /// <summary>
        /// The singleton. StopAll clears it in its finally block, so the next GetInstance builds a
        /// fresh, uninitialized instance.
        /// </summary>
        private static RecorderBuilder _self;
        /// <summary>
        /// Maps each receiver to the ThreadSwitcher placed between _commonProcessingProcessor and
        /// that receiver. CleanupReceiver needs this map to unhook both, and the notify methods use
        /// it to reach each running switcher directly.
        /// </summary>
        private Dictionary<ServerDataReceiver, ThreadSwitcher> _switcherReceiverDictionary;
        /// <summary>
        /// One-shot split timer. It is null whenever no split is scheduled, and
        /// _CheckRecordingSplitTimer relies on that to avoid scheduling twice.
        /// </summary>
        private System.Timers.Timer _timer_splitExam;
        /// <summary>
        /// One-shot drift-check timer. _StopResetPCTimeTimer disposes it and sets it to null, and
        /// the elapsed handler checks for null before each use.
        /// </summary>
        private System.Timers.Timer _timer_resetPCTime;
        /// <summary>
        /// Running suffix for split exam ids. It is kept on the instance, so repeated splits keep
        /// counting up, and it is overwritten whenever the current id already ends in a "(n)"
        /// number.
        /// </summary>
        private int _recordNr;

        #region Events

        #endregion Events

        #endregion Private Fields
        /// <summary>
        /// Does no setup. Processors are built later by _Initialize, which GetInstance calls during
        /// power-loss recovery and AddReceiver calls on first connect.
        /// </summary>
        public RecorderBuilder()
        {
            

        }
        /// <summary>
        /// Compares the wall clock with TimeTools.Now once per second and only logs a warning when
        /// they drift apart; it never corrects the time. The timer is one-shot, and this handler
        /// re-arms it only when the check ran to the end.
        /// </summary>
        private void _timer_resetPCTime_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The field is set to null by _StopResetPCTimeTimer, so a tick that was already
                // queued when the timer was stopped returns here.
                if (_timer_resetPCTime == null) return;
                _timer_resetPCTime.Stop();
                lock (_lock)
                {
                    var rci = _infoManager.GetInfo(InfoTypes.RecorderCommandInfo, TimeTools.Now) as RecordingCommandInfo;
                    // While recording, or in either form of power-loss recovery, the handler
                    // returns without calling Start. The drift check then stops for the rest of
                    // this instance's life.
                    if (rci != null && rci.RecordingCommand.Record) return;
                    if (PowerLossRecovery.IsPowerLoss) return;
                    if (_infoManager.GetInfo(InfoTypes.PowerLossRecoveryInfo, TimeTools.Now) is PowerLossRecoveryInfo) return;

                    var n = DateTime.Now;
                    var dts = new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second, n.Millisecond,DateTimeKind.Unspecified);
                    // Duration() makes the check work both ways: a wall clock 12 s ahead of
                    // TimeTools or 12 s behind it both warn, while a gap of 9 s does not.
                    var diff = (dts - TimeTools.Now).Duration() > TimeSpan.FromSeconds(10);
                    if(diff)
                        _logger.WarnFormat("Detected a significant time difference between TimeTools.Now: {0} and DateTime: {1}",TimeTools.Now,DateTime.Now);
                    // Checked again because _StopResetPCTimeTimer does not take _lock and may have
                    // cleared the field while this handler was running.
                    if (_timer_resetPCTime != null)
                        _timer_resetPCTime.Start();
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        #region Methods


        /// <summary>
        /// Builds the processors, gives them the shared info manager and links them into one chain.
        /// _powerLoss is assigned near the end and is what IsInitialized tests, so a second
        /// AddReceiver does not rebuild the chain.
        /// </summary>
        private void _Initialize()
        {
            lock (_lock)
            {
                _switcherReceiverDictionary = new Dictionary<ServerDataReceiver, ThreadSwitcher>();

                ulong warningThreshold;
                // A missing or unparsable setting falls back to the default. For example, the
                // value "abc" gives a warning threshold of 1074000000 bytes and a critical
                // threshold of 524300000 bytes.
                if(!ulong.TryParse(ConfigurationManager.AppSettings["FreeDiskSpaceWarningThreshold"], out warningThreshold))
                    warningThreshold = 1074000000UL; // 1 Gigabyte
                ulong criticalThreshold;
                if (!ulong.TryParse(ConfigurationManager.AppSettings["FreeDiskSpaceCriticalThreshold"], out criticalThreshold))
                    criticalThreshold = 524300000UL; // 500 Megabyte

                // Returns null if the config database read fails, and AmplifierProcessor is then
                // built with null special settings.
                string additionalSettings = _GetAmplifierSpecialSettingsFromCfgDB();

                _amplifierProcessor = new AmplifierProcessor(additionalSettings);
                _videoProcessor = new VideoProcessor();
                _infoProcessor = new InfoProcessor();
                _diskStatusProcessor = new DiskStatusProcessor(warningThreshold, criticalThreshold, -1);
                _fileWriteProcessor = new FileWriteProcessor();
                _commonProcessingProcessor = new CommonProcessingProcessor();
                _timeSyncProcessor = new TimeSyncProcessor();
                _photicProcessor = new PhoticProcessor();
                _vitalSignsProcessor = new VitalSignsProcessor();
                _spikeAndSeizureProcessor = new SpikeAndSeizureProcessor(false);
                _continuousImpedanceProcessor = new ContinuousImpedanceProcessor();
                _reactionTimeProcessor = new ReactionTimeProcessor();
                _infoManager = new ExtendedInfoManager(MontageTypeId.ReviewMontage);

                // The file write and common processing processors are the only ones not given the
                // info manager here.
                _amplifierProcessor.InfoManager = _infoManager;
                _videoProcessor.InfoManager = _infoManager;
                _infoProcessor.InfoManager = _infoManager;
                _diskStatusProcessor.InfoManager = _infoManager;
                _timeSyncProcessor.InfoManager = _infoManager;
                _photicProcessor.InfoManager = _infoManager;
                _vitalSignsProcessor.InfoManager = _infoManager;
                _spikeAndSeizureProcessor.InfoManager = _infoManager;
                _continuousImpedanceProcessor.InfoManager = _infoManager;
                _reactionTimeProcessor.InfoManager = _infoManager;

                // Chain order: info, photic, disk status, video, amplifier, reaction time,
                // continuous impedance, spike and seizure, vital signs, time sync, file write,
                // common processing. SetPacket pushes into the head and AddReceiver hangs
                // receivers off the tail, so reordering changes which processors act before file
                // writing and delivery.
                _infoProcessor.AddPostProcessor(_photicProcessor, false);
                _photicProcessor.AddPostProcessor(_diskStatusProcessor, false);
                _diskStatusProcessor.AddPostProcessor(_videoProcessor, false);
                _videoProcessor.AddPostProcessor(_amplifierProcessor, false);
                _amplifierProcessor.AddPostProcessor(_reactionTimeProcessor, false);
                _reactionTimeProcessor.AddPostProcessor(_continuousImpedanceProcessor, false);
                _continuousImpedanceProcessor.AddPostProcessor(_spikeAndSeizureProcessor, false);
                _spikeAndSeizureProcessor.AddPostProcessor(_vitalSignsProcessor, false);
                _vitalSignsProcessor.AddPostProcessor(_timeSyncProcessor, false);
                _timeSyncProcessor.AddPostProcessor(_fileWriteProcessor, false);
                _fileWriteProcessor.AddPostProcessor(_commonProcessingProcessor, false);

                // From this point IsInitialized is true. PowerLossRecovery receives the info
                // manager and the file writer it works with.
                _powerLoss = new PowerLossRecovery(_infoManager, _fileWriteProcessor);

                // The drift check runs only outside power-loss recovery. It is a 1000 ms one-shot
                // timer that the handler re-arms after each check.
                if (!PowerLossRecovery.IsPowerLoss)
                {
                    _timer_resetPCTime = new System.Timers.Timer(1000);
                    _timer_resetPCTime.Elapsed += _timer_resetPCTime_Elapsed;
                    _timer_resetPCTime.AutoReset = false;
                    _timer_resetPCTime.Enabled = true;
                    _timer_resetPCTime.Start();
                }
                _logger.Info("Start PowerModeChanged monitoring");
                // Dispose removes this handler again. Without that, the event would keep this
                // instance alive and keep calling into it.
                CustomEvents.PowerModeChanged += _OnPowerModeChanged;
            }
        }

        /// <summary>
        /// Blocks until the file writer has caught up. The queue is checked again after the
        /// transform tasks finish, so packets queued while they ran are also written before StopAll
        /// or a split goes on.
        /// </summary>
        internal void WaitForFileWriteToBeReady()
        {
            _fileWriteProcessor.WaitWhilePacketQueueNotEmpty();
            _fileWriteProcessor.WaitTransformTasks();
            _fileWriteProcessor.WaitWhilePacketQueueNotEmpty();
        }

        #endregion Methods

        #region Public Properties

        /// <summary>
        /// True once an instance exists. This does not mean _Initialize has run; IsInitialized
        /// reports that.
        /// </summary>
        public static bool SingletonInitialized
        {
            get
            {
                lock (_lock)
                    return _self != null;
            }
        }
        #endregion Public Properties
        /// <summary>
        /// Creates the singleton on first use. During power-loss recovery the pipeline is built at
        /// once so recovery can continue. Otherwise the time zone cache is cleared and TimeTools is
        /// reseeded, and the pipeline waits for the first receiver. Every new instance also starts
        /// the remote control service restart on a background task that is not awaited.
        /// </summary>
        public static RecorderBuilder GetInstance()
        {
            lock (_lock)
            {
                if (_self == null)
                {
                    _self = new RecorderBuilder();
                    if (PowerLossRecovery.IsPowerLoss)
                        _self._Initialize();
                    else 
                    {
                        TimeZoneInfo.ClearCachedData();
                        _ResetTime();
                    }
                    Task.Factory.StartNew(_StartRemoteControlService);
                }
                return _self;
            }
        }
        /// <summary>
        /// Seeds TimeTools from the local clock. It then passes the same time and counter pair to
        /// VideoProcessor, so video timestamps use the base the rest of the pipeline uses.
        /// </summary>
        private static void _ResetTime()
        {
            var dateTime = DateTime.Now;
            TimeTools.Initialize(dateTime);
            long counter = 0;
            VideoProcessor.ResetTime(TimeTools.GetTimeAndCounter(out counter), counter);
            _logger.Info("PC Time (TimeTools) has been reset to: " + dateTime.ToString());
        }

        /// <summary>
        /// Stores the info under the lock first, and runs the side effects after the lock is
        /// released. GlobalParameters are also saved to the config database. LicenseInfo is
        /// serialized, encrypted and written to disk so a later snapshot can restore it. Failures
        /// are logged and swallowed, and the info stays stored in the manager.
        /// </summary>
        internal void SetInfo(IInfoBase info)
        {
            lock (_lock)
            {
                _infoManager.SetInfo(info);
            }
            try
            {
                if (info.InfoType == InfoTypes.GlobalParameters)
                {
                    var gp = info as GlobalParameters;
                    using (ConfigDomain config = new ConfigDomain(ralvaTra.Signum.Server.Data.ConnectionStringHelper.ConfigConnectionString))
                    {
                        config.SetOnlineImportBehaviour(gp.OnlineImportBehaviour);
                        config.SetSpikeAndSeizureDetectionEnabled(gp.SpikeAndSeizureDetectionEnabled);
                    }                   
                }
                if (info.InfoType == InfoTypes.LicenseInfo)
                {
                    try
                    {
                        string licenseInfoFile = Path.Combine(CommonPaths.CommonAppDataClient, _licenseInfoFileName);
                        // Serializes the info as its runtime type before encrypting it with the
                        // static key and IV. The read side in _AddStateToReceiverQueue
                        // deserializes the bytes as LicenseInfo.
                        byte[] bytes = Encryption.TripleDESEncrypt(Tools.DataContractSerialize(info, info.GetType(), false), _key, _iv);
                        File.WriteAllBytes(licenseInfoFile, bytes);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error writing " + _licenseInfoFileName, e);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        /// <summary>
        /// Enters a packet at the head of the chain under the lock, so pushes from several callers
        /// reach _infoProcessor one at a time. The builder must be initialized first.
        /// </summary>
        internal void SetPacket(IPacket packet)
        {
            lock (_lock)
            {
                _infoProcessor.Push(packet);
                }
        }

        /// <summary>
        /// Initializes on the first connection. The state snapshot is queued to the receiver before
        /// it is linked behind the chain, so it sees the current state before any live packet.
        /// </summary>
        internal void AddReceiver(ServerDataReceiver receiver)
        {
            lock (_lock)
            {
                if (!IsInitialized) _Initialize();
                // Removing first keeps Add from throwing when the same receiver object is added
                // again.
                _switcherReceiverDictionary.Remove(receiver);
                var threadSwitcher = new ThreadSwitcher();
                _switcherReceiverDictionary.Add(receiver, threadSwitcher);
                _AddStateToReceiverQueue(receiver);
                _commonProcessingProcessor.AddPostProcessor(threadSwitcher, false);
                threadSwitcher.AddPostProcessor(receiver, false);
            }
        }

        /// <summary>
        /// Re-queues the full state snapshot to every connected receiver under the lock.
        /// </summary>
        public void SendCurrentState()
        {
            lock (_lock)
            {
                foreach (var keyValue in _switcherReceiverDictionary)
                {
                    _AddStateToReceiverQueue(keyValue.Key);
                }
            }
        }
        /// <summary>
        /// Queues a snapshot of the current state to one receiver in a fixed order: timing,
        /// connection, license, labels, event types, notch, amplifier setup, montage, video,
        /// recording command, amplifier status, exam details, global parameters and power state. It
        /// also changes state: it sets the license flags on the vital signs processor, resets the
        /// video when there is no description, and writes global parameters and vital signs connect
        /// commands into the info manager. Callers hold _lock.
        /// </summary>
        private void _AddStateToReceiverQueue(ServerDataReceiver receiver)
        {

            receiver.AddToQueue(new TimingInfoPacket(DateTime.MinValue,TimeTools.Now));

            var connection = _infoManager.GetInfo(InfoTypes.ConnectionInfo, TimeTools.Now) as ConnectionV1;
            if (connection != null)
            {
                receiver.AddToQueue(new InfoPacket(connection));
            }
            var license = _infoManager.GetInfo(InfoTypes.LicenseInfo, TimeTools.Now) as LicenseInfo;
            // When the info manager has no license, the license is read back from the encrypted
            // file that SetInfo wrote. Any read or parse error is logged and the snapshot carries
            // on without a license.
            if (license == null)
            {
                try
                {                    
                    string licenseInfoFile = Path.Combine(CommonPaths.CommonAppDataClient, _licenseInfoFileName);
                    if (File.Exists(licenseInfoFile))
                    {
                        byte[] decr = Encryption.TripleDESDecrypt(File.ReadAllBytes(licenseInfoFile), _key, _iv);
                        // Keeps the bytes up to the last nonzero one, which drops trailing zero
                        // bytes before deserializing. For example, a 40-byte buffer whose last
                        // nonzero byte is at index 36 gives 37 bytes; an all-zero buffer gives an
                        // empty array.
                        int pos = Array.FindLastIndex(decr, e => e > 0) + 1;
                        byte[] portion = new byte[pos];
                        Array.Copy(decr, 0, portion, 0, pos);
                        license = Tools.DataContractDeserialize(portion, typeof(LicenseInfo), false) as LicenseInfo;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Error reading or processing " + _licenseInfoFileName, e);
                }
            }

            if (license != null)
            {
                // The null check covers a snapshot taken after StopAll has cleared the processor.
                if (_vitalSignsProcessor != null)
                {
                    _vitalSignsProcessor.HasVitalSignsLicense = license.HasExtVitalSignsLicense;
                    _vitalSignsProcessor.HasNIRSLicense = license.HasNirsLicense;
                }
                receiver.AddToQueue(new InfoPacket(license));                
            }

            var labelInfo = _infoManager.GetInfo(InfoTypes.LabelInfo, TimeTools.Now) as LabelCollection;
            if (labelInfo != null)
            {
                receiver.AddToQueue(new InfoPacket(labelInfo));
            }
            var eventTypeCollectionInfo = _infoManager.GetInfo(InfoTypes.EventTypeCollectionInfo, TimeTools.Now) as EventTypes;
            if (eventTypeCollectionInfo != null)
            {
                receiver.AddToQueue(new InfoPacket(eventTypeCollectionInfo));
            }
            var notchFrequencyInfo = _infoManager.GetInfo(ExtensionInfoTypes.NotchFrequencyInfo,TimeTools.Now) as NotchFrequencyInfo;
            if (notchFrequencyInfo != null)
            {
                receiver.AddToQueue(new InfoPacket(notchFrequencyInfo));

            }
            var amplifierSetupInfo = _infoManager.GetInfo(InfoTypes.AmplifierSetup, TimeTools.Now) as AmplifierSetup;
            if (amplifierSetupInfo != null)
            {
                receiver.AddToQueue(new InfoPacket(amplifierSetupInfo));
            }
            var montageInfo = _infoManager.GetInfo(InfoTypes.MontageInfo, TimeTools.Now) as Montage;
            if (montageInfo != null)
            {
                // Changes the stored montage: the all-channel control is attached to it, and the
                // current notch frequency is copied in when both exist.
                var acInfo = _infoManager.GetInfo(InfoTypes.AllChannelInfo, TimeTools.Now) as AllChannelControl;
                if (acInfo != null && notchFrequencyInfo != null)
                    acInfo.NotchFrequencyEnum = notchFrequencyInfo.NotchFrequency;
                montageInfo.AllChannelControl = acInfo;
                receiver.AddToQueue(new InfoPacket(montageInfo));
            }
            var videoDescriptionInfo = _infoManager.GetInfo(InfoTypes.VideoDescription, TimeTools.Now) as VideoDescription;
            // No video description means the server is running but not recording. The video is
            // reset according to the video license, or with video on when there is no license. The
            // description that the reset produced is then read back.
            if (videoDescriptionInfo == null) // Is running but not recording
            {
                if(license !=null)
                    _videoProcessor.ResetVideo(license.HasVideoLicense); // reset accourding to license
                else _videoProcessor.ResetVideo(true); // reset with video on 
                CameraCommandInfo cameraCommandInfo = _infoManager.GetInfo(InfoTypes.CameraCommandInfo,DateTime.Now) as CameraCommandInfo;
                receiver.AddToQueue(new InfoPacket(cameraCommandInfo));
                videoDescriptionInfo = _infoManager.GetInfo(InfoTypes.VideoDescription, TimeTools.Now) as VideoDescription; // get reset description

            }
            if (videoDescriptionInfo != null)
            {
                receiver.AddToQueue(new InfoPacket(videoDescriptionInfo));

                // Each camera's PTZ status is sent as its own packet after the description.
                foreach (var item in videoDescriptionInfo.CameraDescriptions)
                {
                    if (item.PTZStatus != null)
                    {
                        receiver.AddToQueue(new InfoPacket(item.PTZStatus));
                    }
                }

            }
            var recordingCommandInfo = _infoManager.GetInfo(InfoTypes.RecorderCommandInfo, TimeTools.Now) as RecordingCommandInfo;
            if (recordingCommandInfo != null)
            {
                InfoPacket packet = new InfoPacket(recordingCommandInfo);
                receiver.AddToQueue(packet);
            }

            AmplifierStatusPacket amplifierStatusPacket = new AmplifierStatusPacket(_amplifierProcessor.CurrentAmplifierStatus);
            receiver.AddToQueue(amplifierStatusPacket);

            // Exam details go out only while the file writer has a file open. Sending them also
            // schedules the split timer if none is pending, and a failure there, such as a missing
            // ExamInfo, is only logged.
            if (IsExam)
            {
                RecordingStatusPacket recordingStatusPacket = new RecordingStatusPacket(IsRecordingToFile, _fileWriteProcessor.Elapsed);
                receiver.AddToQueue(recordingStatusPacket);
                var examInfo = _infoManager.GetInfo(ExtensionInfoTypes.ExamInfo, TimeTools.Now) as ExamInfo;
                receiver.AddToQueue(new InfoPacket(examInfo));
                receiver.AddToQueue(new InfoPacket(_infoManager.GetInfo(ExtensionInfoTypes.VisitInfo, TimeTools.Now)));
                receiver.AddToQueue(new InfoPacket(_infoManager.GetInfo(ExtensionInfoTypes.PatientInfo, TimeTools.Now)));
                receiver.AddToQueue(new InfoPacket(_fileWriteProcessor.ReadInfo(InfoTypes.EventCollectionInfo)));

                try
                {
                    _CheckRecordingSplitTimer(examInfo.ExamTypeId, _fileWriteProcessor.Elapsed);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }

            // Global parameters are re-read from the config database on every snapshot and stored.
            // If the read fails, the defaults of a new GlobalParameters are stored and sent
            // instead.
            GlobalParameters gp = new GlobalParameters();
            try
            {
                using (ConfigDomain config = new ConfigDomain(ralvaTra.Signum.Server.Data.ConnectionStringHelper.ConfigConnectionString))
                {
                    gp.OnlineImportBehaviour = config.GetOnlineImportBehavior();
                    gp.NotchFrequency = config.GetNotchFrequency();
                    gp.LockedModeVisibility = config.GetLockedModeVisibility();
                    gp.SpikeAndSeizureDetectionEnabled = config.GetSpikeAndSeizureEnabled();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            _infoManager.SetInfo(gp);
            receiver.AddToQueue(new InfoPacket(_infoManager.GetInfo(InfoTypes.GlobalParameters,TimeTools.Now)));

            try
            {
                using (ConfigDomain config = new ConfigDomain(ralvaTra.Signum.Server.Data.ConnectionStringHelper.ConfigConnectionString))
                {
                    // Three serial port parameters go to slots 1, 2 and 3, with the third being
                    // the NIRS port. A device type of unknown means the slot is not configured.
                    // Otherwise a ConnectCOM command for that port is set into the info manager.
                    VitalSignsDeviceType devicetype;
                    string comPort;

                    // Get VitalSigns_1 serial port settings:
                    VShelper.ParseSerialPortParameter(config.GetParameter(ParameterIds.VitalSignsSerialPort), out comPort, VitalSignsDeviceType.unknown, out devicetype);
                    if (devicetype != VitalSignsDeviceType.unknown)
                    {
                        var vitalSignsCommand = new VitalSignsCommand(VitalSignsDeviceSlot.Slot1, devicetype, VitalSignsCmd.ConnectCOM, comPort);
                        _infoManager.SetInfo(vitalSignsCommand);
                    }

                    // Get VitalSigns-2 serial port settings:
                    VShelper.ParseSerialPortParameter(config.GetParameter(ParameterIds.VitalSigns_2_SerialPort), out comPort, VitalSignsDeviceType.unknown, out devicetype);
                    if (devicetype != VitalSignsDeviceType.unknown)
                    {
                        var vitalSignsCommand = new VitalSignsCommand(VitalSignsDeviceSlot.Slot2, devicetype, VitalSignsCmd.ConnectCOM, comPort);
                        _infoManager.SetInfo(vitalSignsCommand);
                    }

                    // Get NIRS port (RS232) settings:
                    VShelper.ParseSerialPortParameter(config.GetParameter(ParameterIds.NIRSSerialPort), out comPort, VitalSignsDeviceType.unknown, out devicetype);
                    if (devicetype != VitalSignsDeviceType.unknown)
                    {
                        var vitalSignsCommand = new VitalSignsCommand(VitalSignsDeviceSlot.Slot3, devicetype, VitalSignsCmd.ConnectCOM, comPort);
                        _infoManager.SetInfo(vitalSignsCommand);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error getting VitalSigns parameters from cfg DB.", e);
            }
            // The laptop power state is sent last. _OnPowerModeChanged keeps it current in the
            // info manager afterwards.
            receiver.AddToQueue(new InfoPacket(new LaptopPluggedInInfo(Tools.IsLaptopPluggedIn())));
        }
        /// <summary>
        /// Stops the photic processor on any receiver removal, so one client leaving ends photic
        /// stimulation for all, and then unhooks the receiver.
        /// </summary>
        internal void RemoveReceiver(ServerDataReceiver receiver)
        {
            lock (_lock)
            {
                if (_photicProcessor != null)
                {
                    _photicProcessor?.Stop();
                }
                CleanupReceiver(receiver);
            }
        }



        /// <summary>
        /// Unhooks in an order that stops delivery first: the switcher is detached from the chain,
        /// then the receiver from the switcher, then the switcher is disposed and the entry
        /// removed. Before initialization the dictionary is null and nothing happens; an unknown
        /// receiver is ignored.
        /// </summary>
        public void CleanupReceiver(ServerDataReceiver receiver)
        {
            lock (_lock)
            {
                if (_switcherReceiverDictionary == null) return;
                if (_switcherReceiverDictionary.ContainsKey(receiver))
                {
                    ThreadSwitcher threadSwitcher = _switcherReceiverDictionary[receiver];
                    _commonProcessingProcessor.RemovePostProcessor(threadSwitcher);
                    threadSwitcher.RemovePostProcessor(receiver);
                    threadSwitcher.Dispose();
                    _switcherReceiverDictionary.Remove(receiver);
                }
            }
        }

        /// <summary>
        /// Full shutdown, in this order: tell receivers recording finished while the chain still
        /// runs, stop both timers, queue the remote service release, stop power-loss recovery,
        /// drain the file writer and dispose the processors. The finally block clears the listed
        /// fields and _self even on failure, so IsInitialized turns false and GetInstance starts
        /// fresh.
        /// </summary>
        internal void StopAll(bool continueAmbulatoryRecording=false)
        {
            lock (_lock)
            {
                try
                {
                    _logger.Info("StopAll Called");
                    _NotifyReceiversAboutEndRecording();

                    _StopResetPCTimeTimer();
                    _StopSplitTimer();
                  
                    // Reset before the release task is queued, so a pending or later
                    // _StartRemoteControlService blocks until that task sets the handle again.
                    waitHandleRemoteService.Reset();
                    Task.Factory.StartNew(_StopRemoteControlService);
                    if (_powerLoss != null)
                    {
                        _powerLoss.Stop();
                        _powerLoss = null;
                    }
                    WaitForFileWriteToBeReady();

                    _DisposeProcessors(continueAmbulatoryRecording);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
                finally
                {
                    _amplifierProcessor = null;
                    _continuousImpedanceProcessor = null;
                    _spikeAndSeizureProcessor = null;
                    _reactionTimeProcessor = null;
                    _vitalSignsProcessor = null;
                    _fileWriteProcessor = null;
                    _diskStatusProcessor = null;
                    _powerLoss = null;
                    _self = null;
                }
            }
        }

        /// <summary>
        /// Each processor is disposed inside its own try block, so one failing Dispose is logged
        /// and does not stop the rest. The amplifier is stopped first with the flag that says
        /// whether ambulatory recording should go on.
        /// </summary>
        private void _DisposeProcessors(bool continueAmbulatoryRecording)
        {
            if (_amplifierProcessor != null)
            {
                try
                {
                    if (continueAmbulatoryRecording)
                    {
                        _logger.Info("ContinueAmbulatoryRecording set to true");
                        _amplifierProcessor.Stop(true);
                    }
                    else
                    {
                        _logger.Info("ContinueAmbulatoryRecording set to false");
                        _amplifierProcessor.Stop(false);
                    }
                    _amplifierProcessor.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing amplifier processor", e);
                }
            }

            if (_continuousImpedanceProcessor != null)
            {
                try
                {
                    _continuousImpedanceProcessor.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing continuos impedance processor", e);
                }
            }

            if (_spikeAndSeizureProcessor != null)
            {
                try
                {
                    _spikeAndSeizureProcessor.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing Encevis spike and seizure processor", e);
                }
            }

            if (_reactionTimeProcessor != null)
            {
                try
                {
                    _reactionTimeProcessor.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing reaction time processor", e);
                }
            }

            if (_vitalSignsProcessor != null)
            {
                try
                {
                    _vitalSignsProcessor.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing vital signs processor", e);
                }
            }

            if (_fileWriteProcessor != null)
            {
                try
                {
                    _fileWriteProcessor.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing file write processor", e);
                }
            }

            if (_infoProcessor != null)
            {
                try
                {
                    _infoProcessor.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing info processor", e);
                }
            }

            if (_videoProcessor != null)
            {
                try
                {
                    _videoProcessor.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing video processor", e);
                }
            }

            if (_diskStatusProcessor != null)
            {
                try
                {
                    _diskStatusProcessor.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing disk status processor", e);
                }
            }
            if (_photicProcessor != null)
            {
                try
                {
                    _photicProcessor.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Error disposing photic processor", e);
                }
            }
        }

        /// <summary>
        /// Pushes the finished notice through the chain, and also hands it directly to each running
        /// switcher. It then waits for each switcher's queue to drain, at most 20 polls of 200 ms,
        /// about 4 s each. Three running switchers can therefore delay StopAll by up to 12 s.
        /// </summary>
        private void _NotifyReceiversAboutEndRecording()
        {
            try
            {
                _infoProcessor.Push(new NotifyInfoPacket(InfoTypes.NotifyRecordingFinished));

                if (_switcherReceiverDictionary != null)
                {
                    foreach (var keyValue in _switcherReceiverDictionary)
                    {
                        IPacket[] packets;
                        NotifyInfoPacket notifyInfo = new NotifyInfoPacket(InfoTypes.NotifyRecordingFinished);
                        if (keyValue.Value.ShouldBeRunning)
                        {
                            keyValue.Value.Process(notifyInfo, out packets);
                        }
                    }
                    foreach (var keyValue in _switcherReceiverDictionary)
                    {
                        if (keyValue.Value.ShouldBeRunning)
                        {
                            int count = 0;
                            while (keyValue.Value.HasPackets && count++ < 20)
                            {
                                Thread.Sleep(200);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Releases one waiter in _StartRemoteControlService, or leaves the handle signalled for
        /// the next one.
        /// </summary>
        private static void _StopRemoteControlService()
        {
            waitHandleRemoteService.Set();
        }
        /// <summary>
        /// Restarts the remote control Windows service with the service name given here. It first
        /// waits up to 60 s for the handle. Because WaitOne on an AutoResetEvent consumes the
        /// signal, Set puts it back for the next caller. A running service is stopped with up to
        /// 120 s to reach Stopped, then started with up to 120 s to reach Running. If the service
        /// is not installed, the null-conditional calls do nothing.
        /// </summary>
        private static void _StartRemoteControlService()
        {
            try
            {
                _logger.Info("Restarting Remote Control Service");
                waitHandleRemoteService.WaitOne(TimeSpan.FromSeconds(60));
                waitHandleRemoteService.Set();
                var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "Fenmerio.RemoteControl.Server");
                if(service != null && service.Status == ServiceControllerStatus.Running)
                {
                    try
                    {
                        _logger.Info("Stopping Remote Control Service");
                        service?.Stop();
                        service?.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(120));
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }
                _logger.Info("Starting Remote Control Service");
                service?.Start();
                service?.WaitForStatus(ServiceControllerStatus.Running,TimeSpan.FromSeconds(120));
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        #region Public Properties

        /// <summary>
        /// _powerLoss is set at the end of _Initialize and cleared by StopAll, so it serves as the
        /// initialization marker.
        /// </summary>
        public bool IsInitialized { get { return _powerLoss != null; } }
        /// <summary>
        /// Guarded by IsInitialized because _fileWriteProcessor does not exist before _Initialize.
        /// </summary>
        public bool IsExam
        {
            get
            {
                if (!IsInitialized) return false;
                return _fileWriteProcessor.IsFile;
            }
        }
        public bool IsRecordingToFile
        {
            get
            {
                return (_fileWriteProcessor != null) ? _fileWriteProcessor.IsRecording : false;
            }

        }

        public bool IsRecordingToAmplifier
        {
            get
            {
                if (_amplifierProcessor == null) return false;
                return _amplifierProcessor.CurrentAmplifierStatus.IsRecording;
            }
        }
        public bool IsAmplifier
        {
            get
            {
                return (_amplifierProcessor == null) ? false : _amplifierProcessor.IsAmplifier;
            }
        }

        public Guid CurrentAmplifierId
        {
            get
            {
                if (_amplifierProcessor == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return _amplifierProcessor.CurrentAmplifierId;
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours it has no null guard, so it must only be read while the builder is
        /// initialized.
        /// </summary>
        public AmplifierConnection CurrentAmplifierConnection
        {
            get
            {
                return _amplifierProcessor.CurrentAmplifierConnection;
            }
        }

        public ExtendedInfoManager InfoManager
        {
            get { return _infoManager; }
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// The listed live types come from the info manager at the current TimeTools time. Every
        /// other type is read from what the file writer holds for the open recording.
        /// </summary>
        internal IInfoBase GetInfo(Guid infoType)
        {
            if (infoType == InfoTypes.MontageInfo || infoType == InfoTypes.AllChannelInfo || infoType == InfoTypes.AmplifierSetup || infoType == InfoTypes.DisplayInfo || infoType == ExtensionInfoTypes.HelpPageInfo || infoType == InfoTypes.ConnectionInfo)
            {
                return _infoManager.GetInfo(infoType,TimeTools.Now);
            }
            return _fileWriteProcessor.ReadInfo(infoType);
        }
        /// <summary>
        /// Stops the drift timer first. If the current recording command says Record, only a
        /// minimal cleanup runs, so the amplifier keeps recording; otherwise the full StopAll
        /// teardown runs. The power event handler is removed in both cases.
        /// </summary>
        public void Dispose()
        {
            _StopResetPCTimeTimer();
            var rci = _infoManager?.GetInfo(InfoTypes.RecorderCommandInfo, TimeTools.Now) as RecordingCommandInfo;
            if (rci == null || !rci.RecordingCommand.Record)
                StopAll();
            else
                _MinimalProcessorCleanup();
            _logger.Info("Stop PowerModeChanged monitoring");
            CustomEvents.PowerModeChanged -= _OnPowerModeChanged;
        }
        public void StopVideoRecording()
        {
            try
            {
                if (_videoProcessor != null)
                {
                    _videoProcessor.StopRecording();
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error stopping video recording: ", e);
            }
        }
        /// <summary>
        /// Stops the amplifier with true and halts the file writer thread, leaving the other
        /// processors and the singleton in place.
        /// </summary>
        private void _MinimalProcessorCleanup()
        {
            if (_amplifierProcessor != null)
                _amplifierProcessor.Stop(true);
            if (_fileWriteProcessor != null)
                _fileWriteProcessor.StopThread();
            
        }
        /// <summary>
        /// Stops, disposes and clears the drift timer. The elapsed handler sees the null field and
        /// does not re-arm.
        /// </summary>
        private void _StopResetPCTimeTimer()
        {
            try
            {
                if (_timer_resetPCTime != null)
                {
                    _timer_resetPCTime.Stop();
                    _timer_resetPCTime.Dispose();
                    _timer_resetPCTime = null;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Returns null when there is no info manager or no ExamInfo.
        /// </summary>
        internal string GetPath()
        {
            var examInfo = _infoManager?.GetInfo(ExtensionInfoTypes.ExamInfo, DateTime.Now) as ExamInfo;
            return examInfo?.RecordedPath;
        }
        public Guid? GetExamId()
        {
            var examInfo = _infoManager?.GetInfo(ExtensionInfoTypes.ExamInfo, DateTime.Now) as ExamInfo;
            return examInfo?.ExamId;
        }

        /// <summary>
        /// Lists the files in the folder above the exam's recorded path, with size and last write
        /// time for each. The times are marked Unspecified in kind. An exam with a recorded path
        /// must exist, or DirectoryInfo receives null and throws.
        /// </summary>
        internal ExamFolderProperties GetExamFolderInfo()
        {
            ExamFolderProperties properties = new ExamFolderProperties();
            properties.ExamFullPath = new DirectoryInfo(GetPath()).Parent.FullName;

            foreach (string file in Directory.GetFiles(properties.ExamFullPath))
            {
                properties.FileNames.Add(Path.GetFileName(file));
                FileInfo info = new FileInfo(file);
                properties.FileSize.Add(info.Length);
                DateTime dateTime = DateTime.SpecifyKind(info.LastWriteTime, DateTimeKind.Unspecified);
                properties.LastModified.Add(dateTime);
            }
            return properties;
        }
        #endregion
        private void _OnPowerModeChanged(object sender, EventArgs e)
        {
            _logger.Info("_OnPowerModeChanged");
            _infoManager.SetInfo(new LaptopPluggedInInfo(Tools.IsLaptopPluggedIn()));
        }
        #region Private Methods
        /// <summary>
        /// Returns null when the config database cannot be read; the error is logged.
        /// </summary>
        private string _GetAmplifierSpecialSettingsFromCfgDB()
        {
            string additional = null;
            try
            {
                using (ConfigDomain config = new ConfigDomain(ralvaTra.Signum.Server.Data.ConnectionStringHelper.ConfigConnectionString))
                {
                    additional = config.GetParameter(ParameterIds.AmplifierSpecialSettings);
                }
            }
            catch (Exception e)
            {
                _logger.Error("_GetAmplifierSpecialSettingsFromCfgDB failed. Error: ", e);
            }
            return additional;
        }
        #endregion
        #region Split Logic

        /// <summary>
        /// Arms exam splitting for the running recording. It refuses when the amplifier itself is
        /// recording or when no password is given. The password is protected with DPAPI, using the
        /// exam id as entropy, and kept in _powerLoss.Access so a later split can log in again.
        /// </summary>
        public void StartSplitExamTimer(ExamInfo exam, TimeSpan currentDuration, string password)
        {
            try
            {
                if (exam == null || exam.ExamTypeId == null)
                    _logger.Error("no ExamType");
                var recordingMode = ((AmplifierSetup)_infoManager.GetInfo(InfoTypes.AmplifierSetup, TimeTools.Now)).RecordingMode;
                if (recordingMode == RecordingModes.None)
                    _logger.Error("Cannot Split recording when recording mode is not known");
                if (recordingMode.HasFlag(RecordingModes.RecordingToAmplifier))
                {
                    _logger.Error("Cannot Split recording when recording to amplifier");
                    return;
                }
                if(password == null)
                {
                    _logger.Error("Cannot split without user information");
                    return;
                }

                _powerLoss.Access = _EncriptPassword(exam.ExamId, password);
                _StartSplitExamTimer(exam.ExamTypeId, currentDuration);
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
        }
        /// <summary>
        /// Loads the exam type and works out the delay until the next split. For SplitOnDuration
        /// with 240 minutes and 3 h 10 min already recorded, the delay is 50 min; if the recording
        /// is already past 240 minutes, it is 5 min. For SplitOnWallClockTime, the minutes are a
        /// time of day. Other types, or an unknown exam type, schedule nothing.
        /// </summary>
        private void _StartSplitExamTimer(Guid examType, TimeSpan currentDuration)
        {
            ExamType examTypeObject = null;
            using (PatientEntities dom = new PatientEntities(ralvaTra.Patient.Server.Data.ConnectionStringHelper.ConnectionString, 60))
            {
                examTypeObject = dom.ExamTypes.FirstOrDefault(t => t.ExamTypeId == examType);
            }
            if (examTypeObject != null)
            {
                var now = TimeTools.Now.TimeOfDay;
                TimeSpan nextSplit;

                if (examTypeObject.RecordingSplitTypeEnum == RecordingSplitTypeEnum.SplitOnDuration && examTypeObject.RecordingSplitDurationMinutes != 0)
                {
                    var total = TimeSpan.FromMinutes(examTypeObject.RecordingSplitDurationMinutes);
                    if (currentDuration >= total)
                        nextSplit = TimeSpan.FromMinutes(5);
                    else
                        nextSplit = total - currentDuration;
                    var time = TimeTools.Now.Add(nextSplit);
                    _logger.Info($"Next split at: {time}");
                }
                else if (examTypeObject.RecordingSplitTypeEnum == RecordingSplitTypeEnum.SplitOnWallClockTime)
                {
                    var splitTime = TimeSpan.FromMinutes(examTypeObject.RecordingSplitDurationMinutes);
                    // Example with 120 minutes, meaning 02:00. At 01:00 the delay is 1 h. At 23:30
                    // it is 1 day minus 23:30 plus 2:00, which is 2 h 30 min. At exactly 02:00 it
                    // is a full day.
                    nextSplit = (splitTime > now) ? splitTime - now : TimeSpan.FromDays(1) - now + splitTime;
                    var time = TimeTools.Now.Add(nextSplit);
                    _logger.Info($"Next split at: {time}");
                }
                else
                {
                    return;
                }
                _StartSplitTimer(nextSplit);
            }
        }
        /// <summary>
        /// Reverses _EncriptPassword. The same exam id and the same Windows user account are
        /// needed, because DPAPI CurrentUser scope and the exam-id entropy must both match.
        /// </summary>
        private string _DecryptPassword(Guid examId,string encripted)
        {
            return Encoding.Unicode.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encripted), Encoding.Unicode.GetBytes(examId.ToString()), DataProtectionScope.CurrentUser));
        }
        /// <summary>
        /// Returns Base64 text of the DPAPI-protected UTF-16 password, using the exam id string as
        /// entropy.
        /// </summary>
        private string _EncriptPassword(Guid examId, string pw)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(pw), Encoding.Unicode.GetBytes(examId.ToString()), DataProtectionScope.CurrentUser));
        }
        /// <summary>
        /// Schedules a split only when no timer is pending. Repeated state snapshots therefore do
        /// not restart the countdown.
        /// </summary>
        private void _CheckRecordingSplitTimer(Guid examType,TimeSpan examDuration)
        {
            if (_timer_splitExam != null) return;
            _StartSplitExamTimer(examType, examDuration);
        }
        private void _StopSplitTimer()
        {
            if (_timer_splitExam != null)
            {
                _timer_splitExam.Stop();
                _timer_splitExam.Elapsed -= _timer_splitExam_Elapsed;
                _timer_splitExam.Dispose();
                _timer_splitExam = null;

            }
        }
        /// <summary>
        /// Replaces any pending split timer with a one-shot timer of the given delay. The elapsed
        /// handler runs on a thread pool thread.
        /// </summary>
        private void _StartSplitTimer(TimeSpan nextSplit)
        {
            _StopSplitTimer();
            _timer_splitExam = new System.Timers.Timer(nextSplit.TotalMilliseconds);
            _timer_splitExam.Elapsed += _timer_splitExam_Elapsed;
            _timer_splitExam.AutoReset = false;
            _timer_splitExam.Start();
        }
        /// <summary>
        /// Sends the Start notice, performs the split, then sends Finished. On failure it sends
        /// Release and Finished and re-sends the current recording command with the amplifier
        /// setup's recording mode so recording resumes. The split timer is re-armed only by a
        /// successful _SplitCurrentExam.
        /// </summary>
        private void _timer_splitExam_Elapsed(object sender, ElapsedEventArgs e)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                _logger.Info("Split exam timer elapsed - Starting Split");
                _NotifyReceiversAboutSplit(RecordingFileSplitNotificationEnum.Start);
                _SplitCurrentExam();
                _NotifyReceiversAboutSplit(RecordingFileSplitNotificationEnum.Finished);
            }
            catch(Exception error)
            {
                _logger.Error("Failed to split exam",error);
                try
                {
                    _NotifyReceiversAboutSplit(RecordingFileSplitNotificationEnum.Release);
                    _NotifyReceiversAboutSplit(RecordingFileSplitNotificationEnum.Finished);
                    var recordingCommand = (_infoManager.GetInfo(InfoTypes.RecorderCommandInfo, TimeTools.Now) as RecordingCommandInfo);
                    var amplifierSetup = (_infoManager.GetInfo(InfoTypes.AmplifierSetup, TimeTools.Now) as AmplifierSetup);
                    recordingCommand.RecordingCommand.RecordingMode = amplifierSetup.RecordingMode;
                    _logger.Info("Split Exam, Sending Recording Command");
                    _infoManager.SetInfo(recordingCommand);
                }
                catch (Exception)
                {
                    _logger.Error(error);
                }
                _logger.Info(string.Format("Splitting exam took {0}", sw.ElapsedMilliseconds));
            }
        }
        /// <summary>
        /// Captures the current state, stops recording, closes the file, inserts a new exam row and
        /// replays the captured infos, then resumes recording. After that it moves the protected
        /// password to the new exam id, hands registration to a background task and schedules the
        /// next split from zero.
        /// </summary>
        private void _SplitCurrentExam()
        {
            _logger.Info("_InfoManagerValue is null :" + (_infoManager?.ToString() == null));

            var currentPatient = _infoManager.GetInfo(ExtensionInfoTypes.PatientInfo, TimeTools.Now) as PatientInfo;
            var currentVisit = _infoManager.GetInfo(ExtensionInfoTypes.VisitInfo, TimeTools.Now) as VisitInfo;
            var currentExam = _infoManager.GetInfo(ExtensionInfoTypes.ExamInfo, TimeTools.Now) as ExamInfo;

            var currentMontage = _infoManager.GetInfo(InfoTypes.MontageInfo, DateTime.Now) as Montage;
            if (currentMontage != null)
            {
                currentMontage.AllChannelControl = _infoManager.GetInfo(InfoTypes.AllChannelInfo, DateTime.Now) as AllChannelControl;
            }
            else
            {
                _logger.Info("Split Exam, Montage value is null");
            }

            var currentNotchFrequency = _infoManager.GetInfo(ExtensionInfoTypes.NotchFrequencyInfo, DateTime.Now) as NotchFrequencyInfo;

            var currentRecordingCommand = _infoManager.GetInfo(InfoTypes.RecorderCommandInfo, TimeTools.Now) as RecordingCommandInfo;

            var currentVideo = _infoManager.GetInfo(InfoTypes.VideoDescription, TimeTools.Now) as VideoDescription;

            _logger.Info("Split Exam, Notify Stop Recording");
            // Sending RecordingModes.None while keeping the amplifier mode stops file recording
            // but not acquisition.
            _infoManager.SetInfo(new RecordingCommandInfo(new RecordingCommand(RecordingModes.None, currentRecordingCommand.RecordingCommand.AmplifierMode)));
            var encriptPw = _powerLoss != null ? _powerLoss.Access : null;
            _logger.Info("Split Exam, Set Connection Info");
            var connection = GetInfo(InfoTypes.ConnectionInfo) as ConnectionV1;

            if (connection != null)
            {
                // The access code belonged to the old exam, so it is cleared before the connection
                // info is stored again.
                connection.AccessCode = Guid.Empty;
                SetInfo(connection);
            }
                        
            // A short pause, then a full drain. Packets still in flight reach the old file before
            // CloseFile.
            Thread.Sleep(500);
            WaitForFileWriteToBeReady();
            
            // Disk status is reset and video is reset with video on before the new exam starts.
            _diskStatusProcessor.Reset();
            _fileWriteProcessor.CloseFile();

            _videoProcessor.ResetVideo(true);

            var newExam = _InsertNewExam(currentExam, currentVisit);
            newExam.OnlineTransfer = currentExam.OnlineTransfer;
            _logger.Info("Splitting to a new exam: " + newExam.Id + ", from: " + currentExam.Id);

            // Exam, visit and patient are set before the recording command that resumes recording.
            // Going through SetInfo also saves the license file again.
            SetInfo(new ExamInfo(newExam));
            SetInfo(currentVisit);
            SetInfo(currentPatient);

            var licenseInfo = _infoManager.GetInfo(InfoTypes.LicenseInfo, DateTime.Now);
            if (licenseInfo != null)
            {
                SetInfo(licenseInfo);
            }

            SetInfo(_infoManager.GetInfo(InfoTypes.LabelInfo, DateTime.Now));
            SetInfo(_infoManager.GetInfo(InfoTypes.EventTypeCollectionInfo, DateTime.Now));
            SetInfo(currentMontage);
            if (currentMontage != null)
            {
                SetInfo(currentMontage.AllChannelControl);
            }
            SetInfo(currentNotchFrequency);
            SetInfo(currentVideo);
            var currentAmplifierSetup = _infoManager.GetInfo(InfoTypes.AmplifierSetup, TimeTools.Now) as AmplifierSetup;

            _logger.Info("Split Exam, Sending Amplifier Setup");
            SetInfo(currentAmplifierSetup);
            // Recording resumes with the amplifier setup's mode, replacing the None that was sent
            // above.
            currentRecordingCommand.RecordingCommand.RecordingMode = currentAmplifierSetup.RecordingMode;
            _logger.Info("Split Exam, Sending Recording Command");
            _infoManager.SetInfo(currentRecordingCommand);

            string oldAccess = null;
            if (_powerLoss != null)
            {
                oldAccess = _powerLoss.Access;
                // The entropy is the exam id, so the password is decrypted with the old id and
                // protected again with the new one.
                _powerLoss.Access = _EncriptPassword(newExam.ExamId, _DecryptPassword(currentExam.ExamId, encriptPw));
                _powerLoss.SetNewExam();
            }

            _logger.Info("Split Exam, Finishded configuring powerloss recovery");

            // Not awaited. The task sends the Release notice from its finally block, so receivers
            // see Start and Finished first and Release later.
            _SyncExamToRemoteServer(newExam, currentExam, oldAccess);
            _logger.Info("Split Exam, _SyncExamToRemoteServer finished");

            _StartSplitExamTimer(newExam.ExamTypeId, TimeSpan.Zero);
            _logger.Info("Split Exam, _StartSplitExamTimer finished");
        }
        /// <summary>
        /// Copies the current exam row under a new GUID and a new display id, with dates set to now
        /// and the workflow state set to Scheduled. The recorded path is built under the active
        /// workarea for the visit's site and saved. The source exam must exist exactly once
        /// (Single), and a missing workarea leaves the path null so Path.Combine throws.
        /// </summary>
        private Exam _InsertNewExam(ExamInfo exam, VisitInfo visit)
        {
            Guid.TryParse(exam.AssignedTo, out Guid userId);
            Exam e;
            using (PatientEntities dom = new PatientEntities(ralvaTra.Patient.Server.Data.ConnectionStringHelper.ConnectionString, 60))
            {
                Workarea workarea = dom.GetCurrentActiveWorkarea(visit.SiteId);
                e = new Exam(dom.Exams.Single(x => x.ExamId == exam.ExamId));
                e.ExamId = Guid.NewGuid();
                e.Id = _GetUniqueExamId(exam.Id);
                e.CreatedDate = TimeTools.Now;
                e.ScheduledDate = TimeTools.Now;
                e.RecordedDate = TimeTools.Now;
                e.RecordedDateUTC = DateTime.UtcNow;
                e.Path = null;
                e.WorkflowStateId = FixedWorkflowStates.Scheduled;
                string path = workarea?.GetExamPath(e.ExamId, visit.VisitId);
                e.RecordedPath = Path.ChangeExtension(Path.Combine(path, e.ExamId.ToString()), e.GuessExamExtension());
                e.CurrentUserAccessLevel = AccessLevel.AllOwnerRights;
                dom.Exams.AddObject(e);
                dom.SaveChanges();
            }
            _logger.Info($"Created Exam: {e.ExamId}");
            return e;
        }
        /// <summary>
        /// Runs on a background task after a 5 s delay. It connects to the local patient service
        /// over a named pipe and logs in with the old exam's user and password if needed. Then it
        /// registers the new exam, copies the acquire flags, obtains or requests an access code and
        /// starts online transfer when the exam asks for it. Errors are logged. The finally block
        /// logs out only if this task logged in, and always sends Release.
        /// </summary>
        private Task _SyncExamToRemoteServer(Exam newExam, ExamInfo oldExam,string login)
        {
            return Task.Run(() =>
            {
                Thread.Sleep(5000);
                _logger.Info("_SyncExamToRemoteServer, Connecting to Patient service");
                bool logout = true;
                IPatientClient handle = null;
                CallbackClient callbackClient = new CallbackClient();
                try
                {
                    if(newExam==null)
                        return;  
                    ConnectionV1 connection = _GetServerConnection();                    

                    handle = _CreateNamedPipeConnection(callbackClient);
                    if(handle.IsLoggedIn())
                    {
                        _logger.Info("Already logged in");
                        logout = false;
                    }
                    else
                    {
                        _logger.Info("File Split. We are Locked out and need logging in to Service");
                        // The login argument is the Access value stored under the old exam, so the
                        // old exam id is the entropy here.
                        string unprotectedLogin = Encoding.Unicode.GetString(ProtectedData.Unprotect(Convert.FromBase64String(login), Encoding.Unicode.GetBytes(oldExam.ExamId.ToString()), DataProtectionScope.CurrentUser));
                        Guid.TryParse(oldExam.AssignedTo, out Guid userId);
                        User user;
                        ExamType examType;
                        using (PatientEntities dom = new PatientEntities(ralvaTra.Patient.Server.Data.ConnectionStringHelper.ConnectionString, 60))
                        {
                            user = dom.Users.SingleOrDefault(u => u.UserId == userId);
                            examType = dom.ExamTypes.FirstOrDefault(x => x.ExamTypeId == oldExam.ExamTypeId);
                        }

                        handle.Login(connection.ConnectionId, user.Login, unprotectedLogin, false);

                        // By default the wait for the dual connection polls up to 10 times, 6 s
                        // apart. With an expected duration of 3630 s it polls (3630 - 30) / 6 =
                        // 600 times, about 60 min. A duration under 30 s gives a negative count,
                        // and the loop does not run.
                        long timeout = 10;
                        int tryFrequency = 6;

                        if (examType.ExpectedDurationInSeconds.GetValueOrDefault() > 0)
                        {
                            examType.ExpectedDurationInSeconds.GetValueOrDefault();
                            timeout = (examType.ExpectedDurationInSeconds.GetValueOrDefault() - 30) / tryFrequency;
                        }
                        int cnt = 0;

                        while (!handle.IsDualDonnection() && cnt++ < timeout)
                        {
                            _logger.Info("Split not yet connected to Remote Server");
                            Thread.Sleep(6000);
                        }
                        // Set to true so the finally block logs out the session this task opened.
                        logout = true;
                    }

                    handle.RegisterExam2(newExam);
                    handle.CheckUpdateRecordingExams();
                    ExamAcquireFlags examAcquireFlags = handle.GetExamAcquireFlags(oldExam.ExamId);
                    handle.SetExamAcquireFlags(newExam.ExamId, examAcquireFlags);

                    ExamAccess examAccess = null;
                    int cntConnection = 0;
                    // Up to five attempts, 5 s apart. Each copies the logged-in connection into
                    // the local one and looks for an access entry matching its access code.
                    while (cntConnection++ < 5)
                    {
                        try
                        {
                            handle.GetLoggedInConnection().CopyTo(connection);
                           examAccess = handle.GetExamAccessInfo2(newExam.ExamId).FirstOrDefault(x => x.ExamAccessId == connection.AccessCode);
                            break;
                        }
                        catch (Exception e)
                        {
                            _logger.Info("Split. Failed to get access info, probably offine?", e);
                        }
                        Thread.Sleep(5000);
                    }
                    if (examAccess == null)
                    {
                        // With only a localhost connection there is no remote server to request
                        // access from, so the task stops here.
                        if (connection.Host.ToLower().Contains("localhost"))
                        {
                            _logger.Info("File Split.Not logged in to Remote only to localhost");
                            return;
                        }
                        _logger.Info("File Split.Requesting access to the exam with examID = " + newExam.ExamId.ToString());
                        handle.SendTriggerSync();
                        var accessCode = handle.RequestRemoteControlAccessInfo(newExam.ExamId,(int)AccessLevel.AllOwnerRights, AccessApplicationTypes.RecorderApplication);
                        connection.AccessCode = accessCode;
                        _logger.Info("File Split. Have connection with Access Code = " + accessCode.ToString());
                        SetInfo(connection);
                    }

                    if (connection.AccessCode == Guid.Empty)
                    {
                        _logger.Warn($"Could not get access to exam {newExam.ExamId}");
                    }
                    else if(newExam.OnlineTransfer != null)
                    {
                        if (newExam.OnlineTransfer.Value)
                        {
                            ExamDataImportInfo import = new ExamDataImportInfo(connection.ServerCertificateThumbprint, newExam.ExamId, newExam.RecordedPath,true);
                            import.AccessCode = connection.AccessCode;
                            _logger.InfoFormat("Split - Initiate online transfer, examId = {0}, Access Code = {1} ",newExam.ExamId,connection.AccessCode);
                            handle.TransferRecordingToServer(import);
                        }
                    }                            
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to sync exams after split!", e);
                }
                finally
                {
                    try
                    {
                        if (handle != null)
                        {
                            if (logout)
                            {
                                Thread.Sleep(2000);
                                handle.Logout();
                            }
                            _ClosePatientClientConnection(handle);
                            handle = null;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                    _NotifyReceiversAboutSplit(RecordingFileSplitNotificationEnum.Release);
                }
            });
        }

        
        /// <summary>
        /// Opens a duplex channel to the patient client endpoint on the local machine. The callback
        /// object receives calls from the service.
        /// </summary>
        private IPatientClient _CreateNamedPipeConnection(CallbackClient callback)
        {
            var factory = new DuplexChannelFactory<IPatientClient>(callback, new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/ieeg/patientClient"));
            return factory.CreateChannel();
        }

        /// <summary>
        /// Closes gracefully. A CommunicationException falls back to Abort, and other exceptions
        /// reach the caller's catch.
        /// </summary>
        protected void _ClosePatientClientConnection(IPatientClient client)
        {
            try
            {
                if (client != null && client is ICommunicationObject)
                {
                    (client as ICommunicationObject).Close();
                }
            }
            catch (CommunicationException)
            {
                if (client != null)
                {
                    (client as ICommunicationObject).Abort();
                }
            }
            finally
            {
                client = null;
            }
        }

        /// <summary>
        /// Returns null unless the sync server host, port and main server id are all set. An
        /// unparsable scheme becomes Tcp, and a missing certificate thumbprint becomes an empty
        /// string.
        /// </summary>
        private ConnectionV1 _GetServerConnection()
        {
            string host, port, scheme,cert;
            Guid mainServerId;
            ConnectionV1 result = null;
            using (PatientEntities dom = new PatientEntities(ralvaTra.Patient.Server.Data.ConnectionStringHelper.ConnectionString))
            {
                host = dom.GetParameter(Parameters.SyncServerAddress);
                port = dom.GetParameter(Parameters.SyncServerPort);
                mainServerId = dom.GetMainServerId();
                scheme = dom.GetParameter(Parameters.SyncServerScheme);
                cert = dom.GetParameter(Parameters.SyncServerCertificateThumbprint);
            }
            if (!string.IsNullOrWhiteSpace(host) && !string.IsNullOrWhiteSpace(port) && mainServerId != Guid.Empty)
            {
                if (!Enum.TryParse(scheme, out Scheme connectionScheme))
                {
                    connectionScheme = Scheme.Tcp;
                }
                result = new ConnectionV1()
                {
                    ConnectionId = mainServerId,
                    Host = host,
                    PortString = port,
                    Identity = string.Empty,
                    ServerCertificateThumbprint = cert ?? string.Empty,
                    ConnectionScheme = connectionScheme
                };
            }
            return result;
        }
        /// <summary>
        /// Splits the id into a base and an optional "(n)" suffix and returns the base with the
        /// next number. "EEG 12 (3)" sets _recordNr to 3 and gives "EEG 12 (4)". "ABC" with
        /// _recordNr at 0 gives "ABC (1)". If regex handling throws, the fallback appends the
        /// number without parentheses.
        /// </summary>
        private string _GetUniqueExamId(string currentId)
        {
            try
            {
                Regex regex = new Regex(@"(?<id>(\w+\-*\s*)+)(\((?<no>[0-9]+)\))*");
                var match = regex.Match(currentId);
                var id = match.Groups["id"].Value;
                var no = match.Groups["no"].Value;
                if (string.IsNullOrEmpty(id))
                {
                    id = currentId;
                }
                if(int.TryParse(no, out int n))
                {
                    _recordNr = n;
                }
                return string.Format("{0} ({1})", id.TrimEnd(' '), ++_recordNr);
            }
            catch (Exception ex)
            {
                _logger.Error("Error creating new Id", ex);
            }

            return currentId + _recordNr.ToString();
        }
        /// <summary>
        /// Maps to the three split notification info types sent to receivers: started, finished and
        /// release.
        /// </summary>
        public enum RecordingFileSplitNotificationEnum
        {
            Start,
            Finished,
            Release
        }
        /// <summary>
        /// Hands the split notice directly to each running switcher, bypassing the processor chain.
        /// A value outside the three cases sends Guid.Empty. Errors are logged and not rethrown.
        /// </summary>
        private void _NotifyReceiversAboutSplit(RecordingFileSplitNotificationEnum type)
        {
            try
            {
                Guid notification=Guid.Empty;
                switch (type)
                {
                    case RecordingFileSplitNotificationEnum.Start:
                        notification = InfoTypes.NotifyRecordingSplitStarted;
                        break;
                    case RecordingFileSplitNotificationEnum.Finished:
                        notification = InfoTypes.NotifyRecordingSplitFinished;
                        break;
                    case RecordingFileSplitNotificationEnum.Release:
                        notification = InfoTypes.NotifyRecordingSplitRelease;
                        break;
                    default:
                        break;
                }

                // The null check before the lock skips the notice when no receiver has ever been
                // added to this instance.
                if (_switcherReceiverDictionary != null)
                {
                    lock (_lock)
                    {
                        foreach(var keyValue in _switcherReceiverDictionary)
                        {
                            IPacket[] packets;
                            NotifyInfoPacket notifyInfo = new NotifyInfoPacket(notification);
                            if (keyValue.Value.ShouldBeRunning)
                            {
                                keyValue.Value.Process(notifyInfo,out packets);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        #endregion
    }
}
