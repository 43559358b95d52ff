/*
 * Drives an amplifier over Bluetooth (a serial port or RFCOMM) or USB through an
 * ITrackitAmplifierDevice. SetConnection builds the device and wires its callbacks, which fill
 * shared queues and status fields, with status guarded by _trackitStatusLock. The base class's
 * generator hooks drain those queues: _OnGenerateFENVEZAData turns samples into storage packets
 * and _OnGenerateImpedanceData turns results into impedance packets. _ProcessAmplifierSetup writes
 * the EDF channel header to the device, and _SendRecordingCommandToAmplifier switches mode,
 * headbox, calibration and on-card recording. Setup and commands need a connection first, because
 * most steps dereference _trackit; device-reported times are ignored until the clock has been set
 * here (_clockSet).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using log4net;
using Toolbox.Utils;
using TrackIt;
using static ralvaTra.Signum.Data.AmplifierConstants;
namespace ralvaTra.Signum.Amplifier.Trackit
{
    /// <summary>
    /// Relies on base-class members such as _packetQueue, _recordingCommand, _amplifierSetup and
    /// AmplifierStatus, which nearly every method here reads or writes.
    /// </summary>
    public class TrackitAmplifier : AmplifierBase, IAmplifier
    {
        private static ILog _logger = LogManager.GetLogger(typeof(TrackitAmplifier));
        private DeviceMessageHandler<TrackitAmplifier> _message = new DeviceMessageHandler<TrackitAmplifier>();

        /// <summary>
        /// Raw samples from _OnHeadboxData wait here until _OnGenerateFENVEZAData drains them.
        /// Connection-state changes, mode changes and ResetTime empty it, so samples from before a
        /// change are never stored.
        /// </summary>
        protected ConcurrentQueue<HeadboxData> _headboxQueue = new ConcurrentQueue<HeadboxData>();
        /// <summary>
        /// Position returned for "Event" in the on-channel list. It stays at -1 until a setup is
        /// processed or when there is no such channel, and -1 makes _ProcessEventChannelData return
        /// at once.
        /// </summary>
        private int _indexOfEventChannel = -1;
        /// <summary>
        /// Restarted by every headbox or impedance callback and by _StartHeadbox. When the device
        /// has no valid Bluetooth status, data seen within ISSENDINGTOPCMAXSECONDS counts as
        /// sending to the PC.
        /// </summary>
        protected Stopwatch _timeSinceGotData = Stopwatch.StartNew();//Used to check on the heartbeat status
        /// <summary>
        /// Guards _trackitStatus, _lastFPHBAck and restarts of _timeSinceGotData, which device
        /// callbacks write while status queries read them.
        /// </summary>
        protected object _trackitStatusLock = new object();
        protected ITrackitAmplifierDevice _trackit;
        protected TrackitVersion _trackitVersion;
        protected int? _pcuType;
        /// <summary>
        /// Set by _SetDateTime or by power-loss recovery info and never cleared here. Until it is
        /// set, _OnDateTimeExternal drops device times and a recording command tries to set the
        /// clock first.
        /// </summary>
        private volatile bool _clockSet;

        /// <summary>
        /// Read from the WeakBTEnabled setting and true when the setting is missing or unparsable.
        /// False stops _checktoOpenBadSignalEvent from counting drops or opening annotations.
        /// </summary>
        private bool _useWeakBTEvens;
        /// <summary>
        /// Producers clear each of these queues before enqueueing, so each holds at most the newest
        /// result. The "Forwarded" queues keep a copy of what was last turned into a packet.
        /// </summary>
        protected ConcurrentQueue<ImpedanceData> _lastImpedanceData;
        protected ConcurrentQueue<ImpedanceData> _lastForwardedImpedanceData;
        protected ConcurrentQueue<ImpedanceData> _lastRefImpedanceData;
        protected ConcurrentQueue<ImpedanceData> _lastForwardedRefImpedanceData;
        protected ImpedanceCalculator _impedance;
        protected ImpedanceCalculator _refImpedance;

        protected const int ISSENDINGTOPCMAXSECONDS = 2;
        protected TrackitStatus _trackitStatus;
        /// <summary>
        /// Latest front-panel heartbeat. While it is null, status queries use only the base class.
        /// </summary>
        private FrontPanelHeartbeatResponse _lastFPHBAck;


        /// <summary>
        /// Counts device times rejected in a row for running too fast. After three rejections the
        /// fourth is accepted and the count returns to 0.
        /// </summary>
        private int _ignoretime = 0;
        private bool _hasIssuedPCUWarning;
        private bool _hasIssuedAmplifierWarning;
        /// <summary>
        /// Only _checktoOpenBadSignalEvent advances the two drop counters: _droppedSamplesInRow
        /// counts wrong-length samples since the last good one, and _droppedSamplesInInterval
        /// counts them in the current 120-second window. _totalGoodSamplesInRow grows with each
        /// good sample and is reset by any counted drop.
        /// </summary>
        private int _droppedSamplesInRow;
        private int _droppedSamplesInInterval;
        private uint _totalGoodSamplesInRow = 0;
        /// <summary>
        /// Event-channel value of the previous good sample, kept across batches so a transition at
        /// the start of a batch is still detected.
        /// </summary>
        private int _previousEventChannelValue;
        /// <summary>
        /// Becomes true once recording is seen, either in a status query or after SendRecordStart.
        /// It stops a second record start from being sent.
        /// </summary>
        private bool _hasStartedRecordingToAmplifier = false;
        /// <summary>
        /// Open weak-connection annotation. It stays live until a long enough run of good samples
        /// closes it.
        /// </summary>
        private EventMarker _badSignalEvent = null;
        private System.Diagnostics.Stopwatch _intervalTime;
        private System.Diagnostics.Stopwatch _droppedSamplesInterval = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Replaces the device connection. If the id, address and type match the previous
        /// connection, it returns at once but still clears _hasAppliedAmplifierSetup so the setup
        /// is applied again. Otherwise the old device is stopped with card recording left running
        /// (StopAll's default), and its EdfInfo is handed to the new device. A null connection only
        /// tears down.
        /// </summary>
        public void SetConnection(AmplifierConnection connection)
        {
            _hasAppliedAmplifierSetup = false;
            if (_lastConnection != null && connection != null
                && _lastConnection.AmplifierId == connection.AmplifierId
                && _lastConnection.Address == connection.Address
                && _lastConnection.ConnectionType == connection.ConnectionType)

            {
                return;
            }
            EDFInfo edfInfo = null;

            if (_trackit != null)
            {
                edfInfo = _trackit.EdfInfo;

                StopAll();
                _trackit = null;
            }
            if (connection == null)
            {
                return;
            }
            _lastConnection = connection;

            _UpdateAmpConnectionType(_lastConnection.ConnectionType);

            // New queues and calculators are created for every connection, so no impedance result
            // from the previous device survives.
            _lastImpedanceData = new ConcurrentQueue<ImpedanceData>();
            _lastForwardedImpedanceData  =new ConcurrentQueue<ImpedanceData>();
            _lastRefImpedanceData = new ConcurrentQueue<ImpedanceData>();
            _lastForwardedRefImpedanceData = new ConcurrentQueue<ImpedanceData>();
            _impedance = new ImpedanceCalculator(_DefaultImpedanceTestSignalCurrent, _ImpedanceTestOutputResistance, _DefaultImpedanceTestSignalFrequency, false, false);
            _refImpedance = new ImpedanceCalculator(_DefaultImpedanceTestSignalCurrent, _ImpedanceTestOutputResistance, _DefaultImpedanceTestSignalFrequency,false, _OutputResistanceRefImpedanceOnlyOnFirstChannel);
            IDeviceCommunication communication = null;
            // Bluetooth uses a serial port when SerialCOMPort is set and non-empty, otherwise an
            // RFCOMM client on the address. USB uses FTDI. Any other type leaves communication
            // null for the device constructor.
            if (connection.ConnectionType == AmplifierConnectionType.Bluetooth)
            {
                string comPort = ConfigurationManager.AppSettings["SerialCOMPort"];
                if (comPort != null && comPort.Length > 0)
                {
                    _logger.Info("Using SerialConnection for BT communication");
                   communication = new SerialConnection(comPort);
               }
                else
                { 
                    _logger.Info("Using RFCOMM BlueToothClient BT communication");
                    communication = _GetBlueToothConnection(connection.Address);
                }
            }
            else if (connection.ConnectionType == AmplifierConnectionType.USB)
            {
                communication = _GetFTDIConnection();
            }
            // Missing or unparsable settings fall back to defaults: weak-connection events on,
            // heartbeat 5000 ms, no round-trip compensation, data rate measured over 1000 ms, and
            // up to 30000 ms of too-low rate allowed.
            if (!bool.TryParse(ConfigurationManager.AppSettings["WeakBTEnabled"], out _useWeakBTEvens))
            {
                _useWeakBTEvens = true;
            }
            if(!int.TryParse(ConfigurationManager.AppSettings["FrontPanelHeartbeatIntervalMS"], out int heartbeatInterval))
            {
                heartbeatInterval = 5000;
            }
            if (!bool.TryParse(ConfigurationManager.AppSettings["CompensateForTrackitRoundtripTime"], out bool compensate))
            {
                compensate = false;
            }
            if (!int.TryParse(ConfigurationManager.AppSettings["AverageIncomingDataRateMeasurementIntervalMS"], out int averageIncomingDataRateMeasurementIntervalMS))
            {
                averageIncomingDataRateMeasurementIntervalMS = 1000;
            }
            if (!int.TryParse(ConfigurationManager.AppSettings["IncomingDataRateTooLowMaxDurationMS"], out int incomingDataRateTooLowMaxDurationMS))
            {
                incomingDataRateTooLowMaxDurationMS = 30000;
            }
            // The device reports back only through these callbacks. The last one handles time
            // reports from the device and ignores them until the clock has been set.
            _trackit = new TrackitAmplifierDevice(communication, heartbeatInterval, compensate, averageIncomingDataRateMeasurementIntervalMS, incomingDataRateTooLowMaxDurationMS, edfInfo
                    , _OnDeviceMessage
                    , _HeartbeatACK
                    , _FrontPanelHeartbeatACK
                    , _OnHeadboxData
                    , _OnImpedanceData
                    ,_OnVersion
                    ,_OnDateTimeExternal /* handle if we are asked to set time*/);
        }

        /// <summary>
        /// Overridable transport factories, so a subclass can supply its own connection objects.
        /// </summary>
        protected virtual FTDIConnection _GetFTDIConnection()
        {
            return new TrackitFTDIConnection();
        }

        protected virtual TrackIt.BluetoothConnection _GetBlueToothConnection(string address)
        {
           return new TrackIt.BluetoothConnection(address);
        }

        /// <summary>
        /// Impedance test parameters passed to both calculators in SetConnection. They are virtual,
        /// so a subclass may return other values.
        /// </summary>
        protected virtual double _DefaultImpedanceTestSignalFrequency
        {
            get
            {
                return 10;
            }
        }

        protected virtual double _DefaultImpedanceTestSignalCurrent
        {
            get
            {
                return 0.1;
            }
        }
        protected virtual double _ImpedanceTestOutputResistance
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Used as the last constructor argument only for the reference-impedance calculator; the
        /// normal calculator always gets false.
        /// </summary>
        protected virtual bool _OutputResistanceRefImpedanceOnlyOnFirstChannel
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Levels the event channel is compared against, each with a tolerance of 400. A sample
        /// near the on level right after one near the off level marks a patient event.
        /// </summary>
        protected virtual int _eventChannelOnValue { get { return 800; } }
        protected virtual int _eventChannelOffValue { get { return 1700; } }
        /// <summary>
        /// By default the recording on the device card continues. Only an explicit false sends a
        /// record stop.
        /// </summary>
        /// <summary>
        /// Deblocking goes through SetInfo as a DeblockCommand (the R40 clears its highpass filters).
        /// </summary>
        public void Deblock()
        {
            // Goes through the overridden SetInfo, which special-cases only power-loss recovery
            // info before passing on to the base class.
            SetInfo(new DeblockCommand());
        }

        /// <summary>
        /// Tears down the device. Card recording is stopped only when continueAmbulatoryRecording
        /// is false. Errors are logged and rethrown, but the finally block still closes the device
        /// and drops the reference, so afterwards _trackit is null until SetConnection creates a
        /// new one.
        /// </summary>
        public void StopAll(bool continueAmbulatoryRecording = true )
        {
            try
            {
                _logger.Info("StopAll called");
                if (_trackit != null)
                {
                    if(!continueAmbulatoryRecording)
                    {
                        _logger.Info("Stopping recording on amplifier card");
                        _StopRecording();
                    }
                    else
                    {
                        _logger.Info("Warning, not stopping recording on amplifier card");
                    }
                    // Callbacks are unregistered before the headbox stop, so no late sample or
                    // status reaches this object while the link closes.
                    _trackit.UnRegisterAll();
                    _trackit.SendHeadboxStop(); //  Could be resource leak if not..
                }
                _OnStopAll();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
            finally
            {
                if (_trackit != null)
                {
                    _trackit.CloseAll();
                    _trackit = null;
                }
            }
        }
        /// <summary>
        /// Reads _trackit directly, so it needs a live connection.
        /// </summary>
        internal bool IsRunning { get { return _trackit.IsRunning; } }
        protected virtual void _HeartbeatACK(HeartbeatResponse hbACK)
        {
            lock (_trackitStatusLock)
            {
                // Replaces the whole status with one parsed from the plain heartbeat. _StoreFPHB
                // replaces it too, so whichever heartbeat arrives last wins.
                _trackitStatus = new TrackitStatus(hbACK.Data, 0);
            }
        }
        protected virtual void _RequestTrackitVersionInfo() {
            if (_trackit != null)
            {
                _trackit.ReadVersion();
            }
        }


        /// <summary>
        /// Fills the status from the last front-panel heartbeat and the device status under the
        /// lock, then lets the base class finish. With no heartbeat yet, only the base is used.
        /// </summary>
        protected override void _OnGetAmplifierStatus(AmplifierStatus statusToReturn)
        {
            if (_lastFPHBAck == null)
            {
                base._OnGetAmplifierStatus(statusToReturn);
                return;
            }
            lock (_trackitStatusLock)
            {
                statusToReturn.BatteryLevel = _lastFPHBAck.BatteryLevelPercentage;
                statusToReturn.RecordingElapsedTime = _lastFPHBAck.RecordElapsedTime;
                statusToReturn.HasInternalStorage = _trackitStatus.IsCFCardInserted;
                statusToReturn.InternalStorageTotalMB = _lastFPHBAck.DiskSizeMB;
                statusToReturn.InternalStorageRemainingMB = _lastFPHBAck.DiskSizeRemainingMB;
                statusToReturn.IsRecording = _trackitStatus.IsRecording;
                statusToReturn.UsingExternalPower = _trackitStatus.UsingExternalPower;

                if (statusToReturn.IsRecording)  // To see whether thing changed after a power loss recovery command
                {
                    // Seeing recording here, for example after power-loss recovery, stops
                    // _SendRecordingCommandToAmplifier from sending another record start.
                    if (!_hasStartedRecordingToAmplifier) _hasStartedRecordingToAmplifier = true;

                }
                
                //Set to what the amplifer says
                if (_trackitStatus.BlueToothStatus != BlueToothStatuses.INVALID)
                {
                    statusToReturn.IsSendingDataToPC = _GetHeadBoxOn();  
                }
                else
                {
                    //Wild guess. Has not seen packet from headbox
                    statusToReturn.IsSendingDataToPC = _timeSinceGotData.Elapsed < TimeSpan.FromSeconds(ISSENDINGTOPCMAXSECONDS);
                }
                if (_recordingCommand.RecordToAmplifier && AmplifierSetup != null)
                {
                    // Remaining storage divided by the setup's data rate gives seconds. For
                    // example, 1,000,000 remaining at a rate of 2,000 gives 500 seconds.
                    statusToReturn.EstimatedStorageTimeLeft = Tools.FromSeconds(statusToReturn.InternalStorageRemaining / AmplifierSetup.DataRate);
                }
                // The setup name and link type override the device's power report: one name match
                // over USB counts as external power, the other over Bluetooth as battery.
                if(AmplifierSetup?.NameWithAmpName?.Contains("Trackit") == true && _GetConnectionType() ==AmplifierConnectionType.USB)
                {
                    statusToReturn.UsingExternalPower = true;
                }
                if (AmplifierSetup?.NameWithAmpName?.Contains("T4 PCU") == true && _GetConnectionType() == AmplifierConnectionType.Bluetooth)
                {
                    statusToReturn.UsingExternalPower = false;
                }
                if (_trackitStatus.IsRefImpedance)
                {
                    statusToReturn.ImpedanceType = ImpedanceType.RefImpedance;
                }
                else
                {
                    statusToReturn.ImpedanceType = ImpedanceType.Impedance;
                }
            }
            base._OnGetAmplifierStatus(statusToReturn);
        }

        /// <summary>
        /// Called under _trackitStatusLock. It is overridable so a subclass can derive headbox
        /// state another way.
        /// </summary>
        protected virtual bool _GetHeadBoxOn()
        {
           return  _trackitStatus.HeadboxOn;
        }

        /// <summary>
        /// Stores the heartbeat and its status together under the lock, so a status query never
        /// mixes values from two heartbeats.
        /// </summary>
        protected void _StoreFPHB(FrontPanelHeartbeatResponse hbACK)
        {
            _message.DebugMessage(hbACK.ToString());


            
            lock (_trackitStatusLock)
            {
                _lastFPHBAck = hbACK;
                _trackitStatus = _lastFPHBAck.Status;
            }
        }
        protected virtual void _FrontPanelHeartbeatACK(FrontPanelHeartbeatResponse hbACK)
        {
            _StoreFPHB(hbACK);
        }
        /// <summary>
        /// Accepts a device time only after the clock has been set here, only if it parsed, and
        /// only if it is later than the stored one. While recording, a report whose device time
        /// advanced more than twice the PC time is rejected up to three times in a row. For
        /// example, with a stored pair and a new pair 10 s later on the device but 4 s later on the
        /// PC, 10 &gt; 8 rejects it; the fourth such report is accepted. Any accepted time resets
        /// the count.
        /// </summary>
        protected void _OnDateTimeExternal(object sender, DateTimeResponse dateTimeResponse)
        {
            lock (_timeLock)
            {
                if (!_clockSet)
                {
                    _logger.InfoFormat("Got Amplifier time before the clock has been sent to the ampifier this time will be ignored, time: {0}", dateTimeResponse.TrackitTime);
                    return;
                }
                if (AmplifierStatus != null)
                {
                    DateTime timeStamp = dateTimeResponse.TrackitTime;
                    if (timeStamp == DateTime.MinValue)
                    {
                        _logger.InfoFormat("Unable to parse time in FBHB. Skip updating TimingInfo");
                        return;
                    }
                    var prevTimes = AmplifierStatus.GetTimingInfo();

                    DateTime? prevTime = prevTimes?.FENVEZATime;
                    DateTime pcTime = dateTimeResponse.PCTime;
                    // A time equal to or earlier than the stored one is only logged, so the stored
                    // timing never moves backwards.
                    if (prevTime == null || timeStamp > prevTime)
                    {
                        if (prevTimes != null && _recordingCommand.Record)
                        {
                            {
                                double amplifierTime = (timeStamp - prevTimes.FENVEZATime).TotalSeconds;
                                double pcTimeElapsed = (pcTime - prevTimes.PCTime).TotalSeconds;
                                if (amplifierTime > 2 * pcTimeElapsed)
                                {
                                    if (_ignoretime++ < 3)
                                    {
                                        _logger.WarnFormat("IGNORING amplifier Time, time difference to large, current FENVEZA = {0}, new FENVEZA= {1}, current PC = {2}, new PC = {3}", prevTime, timeStamp, prevTimes.PCTime, pcTime);
                                        return;
                                    }
                                }
                            }

                        }
                        _ignoretime = 0;
                        _logger.InfoFormat("Setting the amplifier FENVEZA Time into AmplifierStatus, current = {0}, new = {1}", prevTime, timeStamp);
                        AmplifierStatus.SetTimingInfo( new FENVEZAAndPcTime(timeStamp, pcTime));
                    }
                    else
                    {
                        _logger.WarnFormat("Ignoring amplifier Time, current = {0}, new = {1}", prevTime, timeStamp);

                    }
                }
            }
        }

        private void _OnVersion(object sender, VersionResponse e)
        {
            _HandleVersion(e);
        }

        /// <summary>
        /// Version type 0 carries the firmware version, which is then checked against the current
        /// setup. Type 1 carries the PCU type. Other types are ignored.
        /// </summary>
        private void _HandleVersion(VersionResponse response)
        {
            if(response.VersionType == 0)
            {
                TrackitVersion newVersion =  new TrackitVersion(response.Version);

                _trackitVersion = newVersion;
                _CheckTrackitVersion(_amplifierSetup);
                _UpdateAmpFirmwareVersionInfo(response.Version);
            }
            else if(response.VersionType == 1)
            {
                _CheckPCUType(response.PCUType);
                _UpdateAmpPCUTypeVersionInfo((AmplifierConstants.PCUTypes)response.PCUType);
            }
        }

        /// <summary>
        /// Stores the reported type and compares it with the setup's expected one. A mismatch with
        /// the flag clear sends one warning issue and sets the flag; every other case clears the
        /// flag.
        /// </summary>
        private void _CheckPCUType(int pcutype)
        {
           _pcuType = pcutype;
           if(!_hasIssuedPCUWarning && _amplifierSetup.GetExpectedPCUType() != pcutype)
            {
                _hasIssuedPCUWarning = true;

                AmplifierConstants.PCUTypes currentPCUName = (AmplifierConstants.PCUTypes) pcutype;
                IssuePacket warningPacket = new IssuePacket(new IssuePacketHeader(IssueStatus.Warning, "AmplifierPCUWarning", AmplifierConstants.GetPCUTypeName(currentPCUName)));
                _SendIssuePacket(warningPacket);
            }
            else
            {
                _hasIssuedPCUWarning = false;
            }
        }
       

        /// <summary>
        /// Reads BAUD from settings and returns 230400 when the value is missing or not an unsigned
        /// integer.
        /// </summary>
        private uint _GetBaudRate()
        {
            string baudString = ConfigurationManager.AppSettings["BAUD"];
            uint fastbaud = 230400;
            if (!uint.TryParse(baudString, out fastbaud))
            {
                return 230400;
            }
            return fastbaud;
        }

        /// <summary>
        /// Restarts the data timer first, so the status guess in _OnGetAmplifierStatus does not
        /// report "no data" right after the start. _ConfigureBaudRate also calls ResetTime, which
        /// empties the queues before the headbox start and heartbeat commands go out.
        /// </summary>
        protected virtual void _StartHeadbox()
        {
            _logger.Info("_StartHeadbox()");
            lock (_trackitStatusLock)
            {
                _timeSinceGotData.Restart();
            }
            _ConfigureBaudRate();
            _trackit.SendHeadboxStart(2, 24); // Start headbox
            _trackit.SendFrontPanelHeartbeat(200); // Start hearthbeat
        }

        /// <summary>
        /// Clears timing and queues through ResetTime before switching the link speed, so no sample
        /// from before the switch is kept.
        /// </summary>
        protected virtual void _ConfigureBaudRate()
        {
            

            uint baud = _GetBaudRate();
            ResetTime();
            _trackit.SetFastBaud(baud); // Set fast tracking

        }

        /// <summary>
        /// Clears timing and queues, stops the headbox, and still requests front-panel heartbeats
        /// afterwards.
        /// </summary>
        private void _StopHeadbox()
        {
            _logger.InfoFormat("_StopHeadbox()");
            ResetTime();
            _trackit.SendHeadboxStop();
            _trackit.SendFrontPanelHeartbeat(200);
        }
        /// <summary>
        /// Scales each channel value by the impedance resolution and feeds one sample to the
        /// calculator. When Add reports a complete result, values below 0.01 are raised to 0.01 and
        /// the queue is emptied first, so it holds only the newest result.
        /// </summary>
        protected void _AddDataToImpedanceCalculator(HeadboxData data, ImpedanceCalculator calc, ConcurrentQueue<ImpedanceData> impQueue, ImpedanceType type = ImpedanceType.Impedance)
        {
            if (calc.Add(Enumerable.Range(0, data.ChannelCount()).Select(i => data.GetSerieValue(i) * _GetImpedanceResolution()).ToArray()))
            {
                ImpedanceData calcData = calc.GetResults();
                for (int i = 0; i < calcData.ChannelCount(); i++)
                {
                    //Prevent crashes later on , possible for negative Impedance , because divided by small number
                    calcData.Values[i] = Math.Max(0.01, calcData.Values[i]);
                }

                _ClearImpedanceQueue(impQueue);
                impQueue.Enqueue((calcData));
            }
        }
        protected virtual double _GetImpedanceResolution()
        {
            return TrackitResolution;
        }

        /// <summary>
        /// Only the normal impedance calculator is fed here. The data also counts as a sign of life
        /// for the status guess.
        /// </summary>
        protected virtual void _OnImpedanceData(object sender, HeadboxData data)
        {

            _AddDataToImpedanceCalculator(data, _impedance, _lastImpedanceData);
            lock (_trackitStatusLock)
            {
                _timeSinceGotData.Restart();
            }
        }

        /// <summary>
        /// Empties a queue by dequeuing until it is empty. A null queue is skipped, which matters
        /// before SetConnection has created the queues.
        /// </summary>
        protected void _ClearImpedanceQueue(ConcurrentQueue<ImpedanceData> queue)
        {
            while(queue != null && !queue.IsEmpty)
            {
                ImpedanceData data;
                queue.TryDequeue(out data);
            }
        }

        /// <summary>
        /// Runs from the device callback and only timestamps and queues the sample; validation
        /// happens in _OnGenerateFENVEZAData.
        /// </summary>
        protected virtual void _OnHeadboxData(object sender, HeadboxData data)
        {
            lock (_trackitStatusLock)
            {
                _timeSinceGotData.Restart();
            }
            _headboxQueue.Enqueue(data);
        }

        /// <summary>
        /// Handles every device message. Status changes update the connection and mode. A patient
        /// button press becomes an event only when the setup records patient-performed events.
        /// Errors and exceptions are logged.
        /// </summary>
        protected virtual void _OnDeviceMessage(object sender, DeviceMessage msg)
        {
            Console.WriteLine(msg.Message);
            if (msg.IsStatus())
            {
                _ProcessAndReportStatus(msg);
                // After a reconnect in impedance or localization mode, the headbox is restarted if
                // the command asks for it. While recording, the reconnect is noted as an event.
                if (msg.IsConnected())
                {
                    _logger.Info("Got Connected Message");
                    if (_recordingCommand.AmplifierMode == AmplifierModes.Impedance || _recordingCommand.AmplifierMode == AmplifierModes.Localization)
                    {
                        if (_recordingCommand.ChangeHeadbox && _recordingCommand.HeadboxOn)
                        {
                            _logger.Info("Got Connected Message, _StartHeadbox()");
                            _StartHeadbox();
                        }
                      
                        if(_recordingCommand.Record)
                        {
                            InfoPacket infoPacket = new InfoPacket(new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.AmplifierReconnected));
                            _packetQueue.Enqueue(infoPacket);
                        }
                    }
                }
                else if (msg.IsDisconneced())
                {
                    // A disconnect forgets firmware and PCU type so both are read again. Over USB,
                    // the setup must also be reapplied.
                    _trackitVersion = null;
                    _pcuType = null;
                    if (_lastConnection?.ConnectionType == AmplifierConnectionType.USB)
                    {
                        _hasAppliedAmplifierSetup = false;
                        _logger.Info("Got Disconnected message. Setting _hasAppliedAmplifierSetup = false");
                    }
                }
            }
            if (msg.PatientButtonPressed && AmplifierSetup.RecordingMode.HasFlag(RecordingModes.PatientPerformedEvents))
            {
                InfoPacket infoPacket = new InfoPacket(new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.PatientEvent));
                _packetQueue.Enqueue(infoPacket);
            }

            if (msg.IsConnectedAmpInfo())
            {
                _UpdateAmpVersionInfo(msg.Name, msg.SerialNo, msg.Id, msg.LocId);
            }
            if (msg.Error != null)
            {
                _logger.Warn("Amplifier Error: " + msg.Error);
            }
            if (msg.Exception != null)
            {
                _logger.Error("Amplifier Exception: ", msg.Exception);
            }
        }

        /// <summary>
        /// Maps device connection status and mode onto AmplifierStatus. Disconnected and every
        /// connecting state empty the sample and impedance queues so data from before the link
        /// change is not used; AmplifierConnected leaves them. Calibration shows as Localization
        /// with IsCalibrationMode set. No status packet is sent while the amplifier is being
        /// configured.
        /// </summary>
        private void _ProcessAndReportStatus(DeviceMessage msg)
        {
            switch (msg.Status.Value)
            {
                case DeviceConnectionStatus.Disconnected:
                    AmplifierStatus.ConnectionStatus = AmplifierConnectionStatuses.Disconnected;
                    _ClearHeadBoxQueue();
                    _ClearImpedanceQueue(_lastImpedanceData);
                    _ClearImpedanceQueue(_lastRefImpedanceData);
                    break;
                case DeviceConnectionStatus.Connecting:
                case DeviceConnectionStatus.Connected:
                case DeviceConnectionStatus.AmplifierConnecting :
                    AmplifierStatus.ConnectionStatus = AmplifierConnectionStatuses.Connecting;
                    _ClearHeadBoxQueue();
                    _ClearImpedanceQueue(_lastImpedanceData);
                    _ClearImpedanceQueue(_lastRefImpedanceData);
                    break;
                case DeviceConnectionStatus.AmplifierConnected:
                    AmplifierStatus.ConnectionStatus = AmplifierConnectionStatuses.Connected;
                    break;
                default:
                    _logger.Debug(string.Format("Unrecognized status: {0}", msg.Status));
                    break;
            }
            switch (msg.Mode.Value)
            {
                case DeviceModes.Stop:
                    AmplifierStatus.Mode = AmplifierModes.Stop;
                    break;
                case DeviceModes.FENVEZA:
                    AmplifierStatus.IsCalibrationMode = false;
                    AmplifierStatus.Mode = AmplifierModes.Localization;
                    break;
                
                case DeviceModes.Impedance:
                    AmplifierStatus.Mode = AmplifierModes.Impedance;
                    break;
                case DeviceModes.Calibration:
                    AmplifierStatus.IsCalibrationMode = true;
                    AmplifierStatus.Mode = AmplifierModes.Localization;
                    break;
                default:
                    _logger.Debug(string.Format("Unrecognized mode: {0}", msg.Mode));
                    break;
            }
            if(!_isConfiguringAmplifier)
                _SendStatusPacket();
        }

        /// <summary>
        /// Drains every queued sample. Samples whose channel count differs from the setup's
        /// on-channel count are dropped and feed the weak-connection tracking. Good samples go into
        /// one storage packet stamped from the first sample's PC time. Returns null when no good
        /// sample was found, or an issue packet when wrong-length samples persist.
        /// </summary>
        protected override IPacket _OnGenerateFENVEZAData()
        {
            List<int> eventDataSampleIndex = new List<int>();
            List<int> eventDataValues = new List<int>();
            List<HeadboxData> dataList = new List<HeadboxData>();
            HeadboxData data = null;
            while (_headboxQueue.TryDequeue(out data))
            {
                if (data.ChannelCount() != _amplifierSetup.OnChannels.Count)
                {
                    _logger.Debug("Data not of the correct length and will no be used. Data: " + data.ToString());
                   
                    _checktoOpenBadSignalEvent();
                    
                    // Fires once, when the run of drops reaches exactly twice the common sampling
                    // rate, for example 512 at 256 Hz. The queue and any good samples already
                    // taken in this call are discarded. The run counter only advances on a serial
                    // link with weak-connection events on.
                    if (_droppedSamplesInRow == (_amplifierSetup.CommonSamplingRate * 2))
                    {
                        //Expctedly 2 secpnds. If this happens when not going up and down from impedance it is likely a incorrect setup.
                        string reason = string.Format("Amplifier setup on amplifer is probably nott correct: Data is not off correct size, count from amplifier ({0}) than amplifier setup says ({1})", data.ChannelCount(), _amplifierSetup.OnChannels.Count);
                        _logger.Debug(reason);
                        _ClearHeadBoxQueue();

                        return new IssuePacket(new IssuePacketHeader(IssueStatus.CommunicationError, "ChannelCountMismatch", reason));
                    }
                    else
                    { 
                        // Logs at the 1st, 401st, 801st drop in the interval, and so on. If the
                        // counter is still 0, (0-1) % 400 is -1 in C#, so nothing is logged.
                        if (( _droppedSamplesInInterval-1) % 400 == 0)
                        {
                            string reason = string.Format("Dropping Data: incorrect size, count from amp({0}), setup says ({1}, samples = {2})", data.ChannelCount(), _amplifierSetup.OnChannels.Count, _droppedSamplesInInterval);
                            _logger.Debug(reason);
                        }
                    }
                }
                else
                {
                    _droppedSamplesInRow = 0;
                    _totalGoodSamplesInRow++;
                    dataList.Add(data);
                    _checktoCloseBadSignalEvent();
                    _ProcessEventChannelData(eventDataSampleIndex, eventDataValues, data);
                }
            }

            if (dataList.Count == 0)
            {
                return null;
            }

            HeadboxData firstSample = dataList.First();
            if (firstSample.PCTime == DateTime.MinValue)
            {
                _logger.Debug("FirstSample.PCTime ==  DateTime.MinValue");
            }
            // Patient events are timed from the first good sample. Their indexes line up with
            // dataList because, when values are collected at all, every good sample adds exactly
            // one value.
            _SendPatientEvents(eventDataValues, eventDataSampleIndex, firstSample.PCTime);
            TimeAndDuration timeAndDuration = _CheckTime(firstSample.PCTime, dataList.Count);
            return _CreateStoragePacket(dataList, timeAndDuration);
        }

        /// <summary>
        /// Collects event-channel values only when the setup has an event channel and does not
        /// record patient-performed events. A sample is marked when it is within 400 of the on
        /// level and the previous one was within 400 of the off level. With the default levels,
        /// 1650 followed by 820 marks the 820 sample, but 820 followed by 820 does not.
        /// </summary>
        private void _ProcessEventChannelData(List<int> eventDataSampleIndex, List<int> eventDataValues, HeadboxData data)
        {
            if(_indexOfEventChannel < 0)
            {
                return;
            }
            if(!AmplifierSetup.RecordingMode.HasFlag(RecordingModes.PatientPerformedEvents))
            {
                int value = data.GetSerieValue(_indexOfEventChannel);
                if(Math.Abs(value - _eventChannelOnValue) < 400
                    && Math.Abs(_previousEventChannelValue - _eventChannelOffValue)  < 400)
                {
                    eventDataSampleIndex.Add(eventDataValues.Count);
                }
                eventDataValues.Add(value);
                _previousEventChannelValue = value;
            }
        }

        /// <summary>
        /// Runs on the thread pool so the generator is not held up, and logs exceptions instead of
        /// throwing. A marked sample is reported unless one of the up to 10 values before it in
        /// this batch was within 400 of the on level. A sample at index 0 has nothing before it and
        /// is always reported.
        /// </summary>
        private void _SendPatientEvents(List<int> eventDataValues, List<int> indices, DateTime firstSamplePCtime)
        {
            Task.Run(() => {
                try
                {
                    foreach (int sampleIndex in indices)
                    {
                        bool report = true;
                        for (int i = 0; i < Math.Min(10, sampleIndex); i++)//Dont send PE if there is to event within 10 samples --> filter.
                        {
                            if (Math.Abs(eventDataValues[sampleIndex - i - 1] - _eventChannelOnValue) < 400)
                            {
                                report = false;
                                break;
                            }
                        }
                        if (report)
                        {
                            DateTime eventTime =  _CurrentTimeOfSample(sampleIndex);
                            InfoPacket infoPacket = new InfoPacket(new EventMarker(eventTime, TimeSpan.Zero, EventTypes.PatientEvent, null, "System", false));
                            _packetQueue.Enqueue(infoPacket);
                            _logger.InfoFormat("Send Patient Event, Trackit Amplifier time: {0:o}", eventTime);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Propblem reporting Patient event from event channel.", e);
                }
            });
        }

        /// <summary>
        /// Builds one short series per channel, then stamps the packet with the computed time and
        /// duration and the first sample's PC time.
        /// </summary>
        protected virtual StoragePacket _CreateStoragePacket(List<HeadboxData> dataList, TimeAndDuration timeAndDuration)
        {
            StoragePacket storage = new StoragePacket();
            _AddStorageSerieShort(dataList, storage);

            storage.Timestamp = timeAndDuration.TimeStamp;
            storage.Duration = timeAndDuration.Duration;
            storage.PCTime = dataList[0].PCTime;
            return storage;
        }

        /// <summary>
        /// Besides the base reset, empties the raw sample queue and the live impedance queues; the
        /// forwarded copies are kept.
        /// </summary>
        public override void ResetTime()
        {
            base.ResetTime();
            _ClearHeadBoxQueue();
            _ClearImpedanceQueue(_lastImpedanceData);
            _ClearImpedanceQueue(_lastRefImpedanceData);
        }
        /// <summary>
        /// The first sample's channel count is used for every row. _OnGenerateFENVEZAData passes
        /// only samples whose count equals the on-channel count, so each row has a matching
        /// OnChannels entry. Values are narrowed to short after _ProcessValue, matching the Int16
        /// range in _GetDigitalMinMax.
        /// </summary>
        protected void _AddStorageSerieShort(List<HeadboxData> dataList, StoragePacket storage)
        {
            for (int row = 0; row < dataList[0].ChannelCount(); row++)
            {
                double resolution = _GetResolution(_amplifierSetup.OnChannels[row]);
                StorageSerieShort serie = new StorageSerieShort(_amplifierSetup.OnChannels[row].LabelName, (short)row
                                                               , _amplifierSetup.OnChannels[row].SamplingRate, 0, resolution, _amplifierSetup.OnChannels[row].SeriesDescriptionId);

                serie.Alloc(dataList.Count);
                for (int col = 0; col < dataList.Count; col++)
                {
                    short value = (short)_ProcessValue(dataList[col].GetSerieValue(row), row);
                    serie.SetSample(col, value);
                }

                storage.Add(serie);
            }
        }

        /// <summary>
        /// Closes the open weak-connection annotation once more than 45 seconds' worth of good
        /// samples arrive in a row, for example more than 11,520 at 256 Hz. The annotation gets its
        /// real duration and the drop count. Reaching that run also resets the interval drop count
        /// even when no annotation is open.
        /// </summary>
        private void _checktoCloseBadSignalEvent()
        {
            
            bool okChannelCountInRow = _totalGoodSamplesInRow > _amplifierSetup.CommonSamplingRate*45;
            if (_badSignalEvent != null && okChannelCountInRow )
            {
                _logger.Info("Closing Weak BT connection event");

                _badSignalEvent.Duration = TimeTools.Now - _badSignalEvent.StartTime;
                _badSignalEvent.Annotation = "Weak BT connection samples = " + _droppedSamplesInInterval.ToString();
                _badSignalEvent.IsLive = false;
                InfoPacket infoPacket = new InfoPacket(_badSignalEvent);
                _packetQueue.Enqueue(infoPacket);
                _badSignalEvent = null;
            }
            if(okChannelCountInRow)
            {
                _droppedSamplesInInterval = 0;
            }
           
        }

        /// <summary>
        /// Counts a drop only when a device exists, weak-connection events are on and the link is
        /// serial. The first drop starts a 120-second window, and more than 4 drops inside it open
        /// one live annotation at the current time. After the window has passed, the next drop
        /// resets the count and the window instead. Any counted drop ends the good-sample run.
        /// </summary>
        private void _checktoOpenBadSignalEvent()
        {
           if (_trackit == null || !_useWeakBTEvens)
                return;
            if (!_trackit.DeviceCommunication.IsSerial())
                return;

            _droppedSamplesInRow++;
            _droppedSamplesInInterval++;
            if (_intervalTime == null)
            {
                _intervalTime = Stopwatch.StartNew();
            }

            if ((_badSignalEvent == null && _droppedSamplesInInterval > 4) & _intervalTime.Elapsed <= TimeSpan.FromSeconds(120))
            {
                _logger.Info("Opening Weak BT connection event");
                _badSignalEvent = new EventMarker(_CurrentTime,TimeSpan.FromSeconds(0.0), EventTypes.AnnotationDuration,"Weak BT Connection", "System", false){IsLive = true};
                InfoPacket infoPacket = new InfoPacket(_badSignalEvent);
                _packetQueue.Enqueue(infoPacket);
            }
            else if (_intervalTime.Elapsed > TimeSpan.FromSeconds(120))
            {
                _droppedSamplesInInterval = 0;
                _intervalTime = null;
            }
            _totalGoodSamplesInRow = 0;

        }

        /// <summary>
        /// Takes the pending impedance result, if any, keeps a copy as the last forwarded one, and
        /// turns it into a packet. A built packet is also passed to the LED hook.
        /// </summary>
        protected override IPacket _OnGenerateImpedanceData()
        {
            ImpedanceData data = _NewImpedanceDataExists();
            if(data == null)
            {
                return null;
            }
            _ClearImpedanceQueue(_lastForwardedImpedanceData);
            _lastForwardedImpedanceData.Enqueue(data);

            IPacket pkt = _CreateImpedancePacket(data.Values);
            if(pkt != null)
            {
                _SendImpedanceLEDStatus(pkt as ImpedancePacket);
            }
            return pkt;
        }

        /// <summary>
        /// Dequeues the single pending result, so each result is forwarded only once. Returns null
        /// before SetConnection or when nothing is pending.
        /// </summary>
        protected virtual ImpedanceData _NewImpedanceDataExists()
        {
            if(_lastImpedanceData == null)
            {
                return null;
            }
            ImpedanceData data = null;
            _lastImpedanceData.TryDequeue(out data);
            return data;

         
        }

        protected virtual void _SendImpedanceLEDStatus(ImpedancePacket impedancePacket)
        {
        }
       
        /// <summary>
        /// Applies the current recording command in a fixed order: clock, on-card recording, mode,
        /// calibration, headbox, then a 500 ms pause. Returns false when there is no device or the
        /// clock cannot be set. Otherwise it returns true, even when the device never confirmed
        /// recording.
        /// </summary>
        protected override bool _SendRecordingCommandToAmplifier()
        {
            if(_trackit == null)
            {
                return false;
            }
            bool forceHeadboxStart = false;
            // The clock is set only when recording starts fresh. A device already recording, or a
            // power-loss recovery, keeps its own clock.
            if (_recordingCommand.Record && !_clockSet)
            {
                if (!_trackit.CurrentStatus.IsRecording && !IsPowerLossRecovery)
                {
                    if (!_SetDateTime())
                    {
                        return false;
                    }
                    _SendStatusPacket();
                }
            }
            _logger.InfoFormat("HeadBox is set to {0}", _recordingCommand.HeadboxOn);
            if (_recordingCommand.RecordToAmplifier)
            {
                // Record start is sent only when the device reports it can start, recording has
                // not been seen yet, and this is not a power-loss recovery.
                if(_trackit.CurrentStatus.CanStartRecording && !_hasStartedRecordingToAmplifier && !IsPowerLossRecovery)
                {
                    _logger.Info("Starting record to amplifier");
                    EdfExam exam = new EdfExam()
                    {
                        HospitalAdminCode = _examInfo.ExamId.ToString("d"),
                        StartDate = TimeTools.Now
                    };
                    // Reduces the EDF name to ASCII. ", " becomes "_", characters outside ASCII
                    // become "?" through the ASCII encoder's replacement, and every "?" is then
                    // removed, so "X-é-Y" ends up "X--Y".
                    string patientName = NameBuilder.GetFullNameString(_patientInfo.FirstName, null, _patientInfo.LastName, true);
                    patientName = patientName.Replace(", ", "_");
                    patientName = Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, Encoding.ASCII, Encoding.UTF8.GetBytes(patientName)));
                    patientName = patientName.Replace("?", "");
                    EdfPatient patient = new EdfPatient()
                    {
                        DateofBirth = _patientInfo.DateOfBirth,
                        Id = _patientInfo.Id,
                        Male = _patientInfo.GenderMale,
                        Name = patientName
                    };
                    // The recording id falls back from exam id to patient name to patient id, then
                    // is cut before the first "_". For example, "AB12_3" becomes "AB12", and a
                    // patient-name fallback is cut at the "_" put in for ", ".
                    string recording = _examInfo.Id;
                    if (string.IsNullOrEmpty(recording))
                    {
                        recording = patientName;
                    }
                    if (string.IsNullOrEmpty(recording))
                    {
                        recording = _patientInfo.Id;
                    }
                    if (recording.Contains('_'))
                    {
                        recording = recording.Substring(0, recording.IndexOf('_'));
                    }

                    DateTime dateTime = TimeTools.Now;
                    // A failed time set is only logged, and the recording still starts.
                    if (!_trackit.SetDateTime(dateTime))
                    {
                        _logger.WarnFormat("Failed to set the time on the amplifer to: {0}", dateTime);
                    }
                    _logger.InfoFormat("The time has been set on the on the amplifier to: {0}", dateTime);
                    _trackit.SetRecordingInfo(patient.EdfString, exam.EdfString, recording);
                    
                    _trackit.SendRecordStart();
                    _trackit.SendFrontPanelHeartbeat(200); // Start hearthbeat
                    _logger.Info("Waiting for amplifier to start recording");
                    // Polls up to 500 times at 10 ms, about 5 seconds. The flag then takes
                    // whatever the device reports, and the headbox is forced on either way.
                    int cnt = 0;
                    while (!_trackit.CurrentStatus.IsRecording && cnt++ < 500)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                     _logger.Info("Amplifier has started recording");
                    forceHeadboxStart = true;
                    _hasStartedRecordingToAmplifier = _trackit.CurrentStatus.IsRecording;
                }

            }

      
            // Mode commands run only when the requested mode differs from the reported one. Queues
            // are emptied both before and after, so no sample from the old mode or the switch
            // itself reaches a generator.
            if (_recordingCommand.AmplifierMode != AmplifierStatus.Mode)
            {
                _ClearHeadBoxQueue();
                _ClearImpedanceQueue(_lastImpedanceData);
                _ClearImpedanceQueue(_lastRefImpedanceData);
                if (_recordingCommand.HeadboxOn && !AmplifierStatus.IsSendingDataToPC)
                {
                    _logger.Info("Should be recording to PC but headbox is off. Forcing headbox start.");
                    forceHeadboxStart = true;
                }

                if (AmplifierModes.Localization == _recordingCommand.AmplifierMode)
                {
                    // Leaving impedance mode stops the impedance test before acquisition is turned
                    // on.
                    if (_trackit.CurrentStatus.IsImpedance || AmplifierStatus.Mode == AmplifierModes.Impedance)
                    { 
                        _trackit.SendImpedanceStop(); 
                        _StartContinousImpedance();
                    }
                    if (!_trackit.CurrentStatus.IsAcquiring)
                    {
                        _logger.DebugFormat("Setting Trackit Acquire On");
                        _StartContinousImpedance();
                        _trackit.SendAcquireOn();
                    }
                    
                }
                else if (AmplifierModes.Impedance == _recordingCommand.AmplifierMode)
                {
                    _StartImpedanceTest();
                    _SendCurrentImpedanceThreshold();
              
                }
                else if (AmplifierModes.Stop == _recordingCommand.AmplifierMode)
                {
                    _StopHeadbox();
                }
                // Queues changed inside
                _ClearHeadBoxQueue();
                _ClearImpedanceQueue(_lastImpedanceData);
                _ClearImpedanceQueue(_lastRefImpedanceData);
            }
          
            // Calibration is toggled only when the reported and requested states differ.
            // Continuous impedance is stopped before calibration starts.
            if(!AmplifierStatus.IsCalibrationMode && _recordingCommand.CalibrationMode)
            {
                if(_amplifierSetup.ContinuousImpedanceOn)
                {
                    _trackit.SendImpedanceStop();
                }
                _trackit.SendCalibrationStart();
            }
            if(AmplifierStatus.IsCalibrationMode && !_recordingCommand.CalibrationMode)
            {
                _trackit.SendCalibrationStop();
            }

            // With the headbox requested on, it is started only in impedance or localization mode.
            // With it requested off, it is stopped unless the mode is impedance.
            if (_recordingCommand.ChangeHeadbox || forceHeadboxStart)
            {
                _logger.Debug("Change headbox or force on");
                if (_recordingCommand.HeadboxOn || forceHeadboxStart)
                {
                    _logger.Debug("Headbox on or force on");
                    _logger.DebugFormat("Current HB status = {0}\tCurrent amplifier mode = {1}",
                      _trackit.CurrentStatus.BlueToothStatus,
                      _recordingCommand.AmplifierMode);

                    if (_recordingCommand.AmplifierMode == AmplifierModes.Impedance || _recordingCommand.AmplifierMode == AmplifierModes.Localization)
                    {
                        _logger.InfoFormat("Starting headbox");
                        _StartHeadbox();
                        if (_recordingCommand.AmplifierMode == AmplifierModes.Localization)
                        {
                            _StartContinousImpedance();
                        }
                    }
                    else
                    {
                        _logger.InfoFormat("Not starting headbox");
                    }
                }
                else
                {
                    _logger.InfoFormat("Headbox off");
                    if(_recordingCommand.AmplifierMode != AmplifierModes.Impedance)
                    {
                        _logger.DebugFormat("Stopping headbox");
                        _StopHeadbox();
                    }
                    else
                    {
                        _logger.DebugFormat("Not stopping headbox");
                    }
                }
            }
            System.Threading.Thread.Sleep(500);
            return true;
        }

        protected virtual void _StartContinousImpedance()
        {
        }

       

        /// <summary>
        /// Both calculators are sized to the current channel count and common sampling rate before
        /// the test starts, so the first data fits them.
        /// </summary>
        protected virtual void _StartImpedanceTest()
        {
            _impedance.Configure(_amplifierSetup.OnChannels.Count, (int)_amplifierSetup.CommonSamplingRate);
            _refImpedance.Configure(_amplifierSetup.OnChannels.Count, (int)_amplifierSetup.CommonSamplingRate);
            _trackit.SendImpedanceStart();
        }
        protected virtual void _SendCurrentImpedanceThreshold()
        {
        }
        private void _ClearHeadBoxQueue()
        {
            while (!_headboxQueue.IsEmpty)
            {
                HeadboxData data = null;
                _headboxQueue.TryDequeue(out data);
            }
        }

        /// <summary>
        /// On success, marks the clock as set, which lets _OnDateTimeExternal accept device times,
        /// and requests front-panel heartbeats with 2000.
        /// </summary>
        private bool _SetDateTime()
        {
            if (_trackit == null)
            {
                return false;
            }
            DateTime dateTime = TimeTools.Now;
            _logger.InfoFormat("Setting the dataTime on the amplifier to: {0}", dateTime);
            if (!_trackit.SetDateTime(dateTime))
            {
                _logger.WarnFormat("FAILED to set the dataTime on the amplifier to: {0}", dateTime);
                return false;
            }
            _logger.InfoFormat("Succeeded setting the dataTime on the amplifier to: {0}", dateTime);
            _clockSet = true;
            _trackit.SendFrontPanelHeartbeat(2000); 
            return true;
        }
        private void _StopRecording()
        {
            if (_trackit == null)
            {
                return;
            }
            _trackit.SendRecordStop();
        }

        /// <summary>
        /// The physical range spans Resolution × 65535 (rounded), split evenly around zero, and the
        /// casts truncate toward zero. With Resolution 1 that is 65535, half is 32767.5, min is
        /// (int)(-32768.0) = -32768 and max is 32767.
        /// </summary>
        protected virtual void _GetPhysMinMax(ChannelDescription desc, out int min, out int max)
        {
            double totalnumberofticks = Math.Round(desc.Resolution * 65535);
            double halftotalticks = totalnumberofticks / 2;

           double minvalue = -halftotalticks;
           double maxvalue = halftotalticks;

            min = (int) (minvalue - 0.5);
            max = (int)maxvalue;
 
        }

        /// <summary>
        /// The digital range matches the short samples written by _AddStorageSerieShort.
        /// </summary>
        protected virtual void _GetDigitalMinMax(out int min, out int max)
        {

            min = Int16.MinValue;
            max = Int16.MaxValue;
        }

        /// <summary>
        /// Builds an EDF header from the setup and writes it to the device only when it differs
        /// from what the device holds; a failed read or write returns false. While recording to the
        /// card, a differing header is refused with an error issue and true is returned without
        /// storing the setup. Otherwise the setup is stored, the queues are cleared, the headbox is
        /// restarted if the header was rewritten, and the clock is set if not done yet.
        /// </summary>
        protected override bool _ProcessAmplifierSetup(AmplifierSetup setup)
        {
            // The reply to this request arrives through _OnVersion, which checks the version
            // against the setup as well.
            _RequestTrackitVersionInfo();
            _logger.Info("Processing amplifier setup");
            bool sendEnableDisable = false;
            int numChannels = setup.OnChannels.Count;
            EDFInfo info = new EDFInfo();
            info.Initialize(setup.HasNonin);
            _ConfigureHeader(numChannels, info);
            double constrate = setup.CommonSamplingRate;
            for (int i = 0; i < numChannels; i++)
            {
                ChannelDescription channel = setup.OnChannels[i];
                int minPhysi;
                int maxPhysi;
                _GetPhysMinMax(channel, out minPhysi, out maxPhysi);
                int minDigi;
                int maxDigi;
                _GetDigitalMinMax(out minDigi, out maxDigi);
                int hardwareChannel = _PreProcessHardwareChannel(channel.HardwareChannel);
                // Every channel gets the common sampling rate, a fixed filter text, and "Ref" when
                // no input reference is set.
                info.ConfigureChannel(hardwareChannel, channel.LabelName, channel.InputReference ?? "Ref"
                                    , (int)constrate, channel.Bipolar, channel.TransducerType, channel.PhysicalDimension, minPhysi, maxPhysi, minDigi, maxDigi, "HP:0Hz LP:0Hz N:0Hz");
            }
            EDFInfo current = new EDFInfo();
            if (!_trackit.ReadEDFInfo(current) || current == null || current.Header == null)
            {
                _logger.Info("Failed to read EDF info from Trackit Amplifier");
                return false;
            }
            _logger.Info("Current Start Time: " + current.Header.StartTime + "\t --- start time: " + info.Header.StartTime); //time is not UTC, but local. 
           if (current == null || !EDFInfo.AreEqual(current, info))
            {
                if (AmplifierStatus.IsRecording && _recordingCommand.RecordToAmplifier)
                {
                    _logger.Error("Changing amplifier setup when recording to the amplifier's internal storage is not supported");
                    IssuePacket packet = new IssuePacket(new IssuePacketHeader(IssueStatus.CommunicationError, "ErrorString", "Changing amplifier setup when recording to the amplifier's internal storage is not supported"));
                    _SendIssuePacket(packet);
                    return true;
                }
                // Before writing, the headbox is stopped and both calculators are resized to the
                // new header.
                sendEnableDisable = true;
                _StopHeadbox();
                _ClearHeadBoxQueue();
                _impedance?.Configure(info.ChannelCount, info.MaxSamplingRate);
                _refImpedance?.Configure(info.ChannelCount, info.MaxSamplingRate);
                uint fastres = (uint)info.GetResolution(0);
                _logger.Debug("Writing EDF info");
                if (!_trackit.WriteEDFInfo(info))
                {
                    _logger.Error("Failed writing EdfInfo");
                    return false;
                }
            }
            else
            {
                _logger.Info("EDF Header not written to Trackit");
            }
            string comPort = ConfigurationManager.AppSettings["SerialCOMPort"];
            double mul = 0.2;
            // DataRateMultiplier is parsed with a decimal point in invariant culture and defaults
            // to 0.2. The device's lower rate bound is DataRate × multiplier, for example 2000 ×
            // 0.2 = 400.
            if (!double.TryParse(ConfigurationManager.AppSettings["DataRateMultiplier"], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out mul))
            {
                mul = 0.2;
            }
            _trackit.SetDataRateLowerBounds((uint)(setup.DataRate * mul));
            _amplifierSetup = setup;
            _ClearImpedanceQueue(_lastImpedanceData);
            _ClearImpedanceQueue(_lastRefImpedanceData);
            _ClearImpedanceQueue(_lastForwardedImpedanceData);
            _ClearImpedanceQueue(_lastForwardedRefImpedanceData);
            _CheckTrackitVersion(setup);
            _ResetContinuousImpedance();
            
            // Start Heartbeat
            _logger.Info("Configuring baud rate and starting HeartBeat");
            // Clearing this flag lets _ProcessAndReportStatus send status packets again.
            _isConfiguringAmplifier = false;
            // A rewritten header stopped the headbox, so it is started again; otherwise only the
            // link speed is configured.
            if (sendEnableDisable)
            {
                _StartHeadbox();
            }
            else
            {
                _ConfigureBaudRate();
            }

            // Must run before samples are generated, since _ProcessEventChannelData reads this
            // index for every good sample.
            _indexOfEventChannel = setup.OnChannels.IndexOf("Event");
            if (!_clockSet)
            {
                if (!_SetDateTime()) return false;
            }
            _NotifyAmplifierSetupChanged();
            return true;
        }

        protected virtual void _ConfigureHeader(int channels, EDFInfo info)
        {
            info.ConfigureHeader(channels, "Patient", "ID", "0", "");
        }
        /// <summary>
        /// Compares a name derived from the firmware with the setup's amplifier name. Without a
        /// version or a setup, it requests the version and returns; the reply comes back here
        /// through _HandleVersion. Majors above 6 use _GetAmplifierName, except that this exact
        /// class gets a fixed name. Other majors build the name from a prefix plus a suffix chosen
        /// by Minor, and unknown minors get the same suffix as 15.
        /// </summary>
        protected virtual void _CheckTrackitVersion(AmplifierSetup setup)
        {
            if (_trackitVersion == null || setup == null)
            {
                _logger.Info("Checking Amplifier connected versus Amplifier in Setup but _trackitVersion = null");
                _RequestTrackitVersionInfo();
                return;
            }
            _logger.InfoFormat("The Version of the Amplifer Firmware is, Major = {0}, Mid = {1}, Minor = {2} ",_trackitVersion.Major,_trackitVersion.Mid,_trackitVersion.Minor);
            string amplifierName = _GetAmplifierName();
            

           if(_trackitVersion.Major > 6)
           {
                if (this.GetType() == typeof(TrackitAmplifier)) //HACK for T4
                {
                    amplifierName = "LifeLines R40 / T4";
                }
            }
            else
            {
                amplifierName = "Trackit Mk3 T";
                switch (_trackitVersion.Minor)
                {
                    case 0:
                        {
                            amplifierName += "24/8";
                            break;
                        }
                    case 1:
                        {
                            amplifierName += "24/0";
                            break;
                        }
                    case 2:
                        {
                            amplifierName += "12/0";
                            break;
                        }
                    case 3:
                        {
                            amplifierName += "20/4";
                            break;
                        }
                    case 4:
                        {

                            amplifierName += "32/0";
                            break;

                        }
                    case 5:
                        {
                            amplifierName += "24/4";
                            break;
                        }
                    case 6:
                        {
                            amplifierName += "20/8";
                            break;
                        }
                    case 7:
                        {
                            amplifierName += "20/6";
                            break;
                        }
                    case 8:
                        {
                            amplifierName += "18/8";
                            break;
                        }
                    case 9:
                        {
                            amplifierName += "18/4";
                            break;
                        }
                    case 10:
                        {
                            amplifierName += "16/0";
                            break;
                        }
                    case 11:
                        {
                            amplifierName += "12/8";
                            break;
                        }
                    case 12:
                        {
                            amplifierName += "12/4";
                            break;
                        }
                    case 13:
                        {
                            amplifierName += "8/8";
                            break;
                        }
                    case 14:
                        {
                            amplifierName += "8/4";
                            break;
                        }
                    case 15:
                        {
                            amplifierName += "8/0";
                            break;
                        }
                    default:
                        {
                            amplifierName += "8/0";
                            break;
                        }
                }
            }
            
            // Compares by case-insensitive containment. A mismatch sends one warning and returns
            // with the flag set, unless both the setup id and the detected name fall in the
            // three-entry alias lists. Every path that sends no warning clears the flag.
            if (!setup.Amplifier.Name.ToLower().Contains(amplifierName.ToLower()))
            {
                bool isT4Alias = setup.AmplifierId == AmplifierConstants.T4_32AmplifierId ||
                                 setup.AmplifierId == AmplifierConstants.T4_68AmplifierId ||
                                 setup.AmplifierId == AmplifierConstants.T4_ICUAmplifierId;

                bool isT4AmpDetected = amplifierName.Equals("T4-32") ||
                                 amplifierName.Equals("T4-68")||
                                 amplifierName.Equals("T4-ICU");

                if (!_hasIssuedAmplifierWarning)
                {
                    if (!isT4Alias || !isT4AmpDetected) // It's ok for T4-32 to connect to other setup
                    {
                        _hasIssuedAmplifierWarning = true;
                        IssuePacket warningPacket = new IssuePacket(new IssuePacketHeader(IssueStatus.Warning, "AmplifierWarning", amplifierName + "\nThe selected setup is for the amplifier:\n" + setup.Amplifier.Name));
                        _SendIssuePacket(warningPacket);
                        return;
                    }
                }
            }
            _hasIssuedAmplifierWarning = false;
        }

        /// <summary>
        /// Needs _trackitVersion to be set. Majors 10 to 14 map to fixed names; any other major
        /// maps to the default prefix.
        /// </summary>
        protected virtual string _GetAmplifierName()
        {
            if (_trackitVersion.Major == 10)//R40
            {
                return "R40";
            }
            else if (_trackitVersion.Major == 11)//R72
            {
                return "R72";
            }
            else if (_trackitVersion.Major == 12)//T4-32
            {
                return "T4-32";
            }
            else if (_trackitVersion.Major == 13)//T4-68
            {
                return "T4-68";
            }
            else if (_trackitVersion.Major == 14)//T4A
            {
                return "T4A";
            }
            return "Trackit Mk3 T";
        }

        
        /// <summary>
        /// Power-loss recovery info marks the clock as set, so the device keeps its clock and its
        /// reported times are accepted.
        /// </summary>
        public override void SetInfo(IInfoBase info)
        {
            if (info.InfoType == InfoTypes.PowerLossRecoveryInfo)
            {
                _clockSet = true;
            }
            base.SetInfo(info);
        }

        /// <summary>
        /// Returns Unknown until a connection has been set.
        /// </summary>
        protected AmplifierConnectionType _GetConnectionType()
        {
           if(_lastConnection == null)
            {
                return AmplifierConnectionType.Unknown;
            }
            return _lastConnection.ConnectionType;
        }

        protected virtual void _ResetContinuousImpedance()
        {
        }

        /// <summary>
        /// Same 0.01 floor as _AddDataToImpedanceCalculator, so later steps never see zero or
        /// negative impedance.
        /// </summary>
        protected override void _ChangeNegativeValues(ref double impedance)
        {
            impedance = Math.Max(0.01, impedance);
        }
        /// <summary>
        /// Removes results, by label, for on-channels whose hardware channel lies in 3 to 23 or 60
        /// to 65; all other channels keep theirs.
        /// </summary>
        protected override void _RemovePolyFromResultsIfAppropriate(ImpedanceResults impResults)
        {


            for (int i = 0; i < _GetOnChannelCount(); i++)
            {
                ChannelDescription desc = _amplifierSetup.OnChannels[i];
                int hwch = desc.HardwareChannel;
                if(3 <= hwch && hwch <=23 || 60 <= hwch && hwch <=65)
                { 
                    impResults.Remove(desc.LabelName);
                }
            }
        }
    }
}
