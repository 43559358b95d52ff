using System;
using System.Diagnostics;
using System.Threading;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using Toolbox.Utils;

namespace TrackIt
{
    /// <summary>
    /// The Trackit connection: a thread connects (retrying), writes the queued packets, reads and dispatches the
    /// incoming ones to the registered handlers, and reconnects after WAIT_UNTIL_RECONNECT_TIME seconds when
    /// nothing arrived for CONNECTION_LOST_MS or the data rate stayed too low. Status bytes from heartbeats update
    /// CurrentStatus and raise status and button messages. Commands are queued packets; SetDateTime and the EDF
    /// reads and writes wait for the device's reply.
    /// </summary>
    public class DeviceLogic : ConnectionLogic
    {
        private const int CONNECTION_LOST_MS = 5000;
        private const int REPLY_TIMEOUT_MS = 2000;

        /// <summary>
        /// Packet type, write size and EDFInfo member of each EDF signal attribute, in the order they are read and
        /// written. The per-signal reserved field (EDF_RES2) carries the channel configuration.
        /// </summary>
        private static readonly (byte Type, int Size, Func<EDFInfo, EDFAttribute> Get)[] _edfAttributes =
        {
            (Constants.EDF_LABEL, EDFAttributeSend.EDF_LABEL_SEND_SIZE, i => i.Label),
            (Constants.EDF_TRANS, EDFAttributeSend.EDF_TRANSDUCER_SEND_SIZE, i => i.Transducer),
            (Constants.EDF_DIM, EDFAttributeSend.EDF_DIMENSION_SEND_SIZE, i => i.Dimension),
            (Constants.EDF_PHYMIN, EDFAttributeSend.EDF_PHYMIN_SEND_SIZE, i => i.Phymin),
            (Constants.EDF_PHYMAX, EDFAttributeSend.EDF_PHYMAX_SEND_SIZE, i => i.Phymax),
            (Constants.EDF_DIGMIN, EDFAttributeSend.EDF_DIGMIN_SEND_SIZE, i => i.Digmin),
            (Constants.EDF_DIGMAX, EDFAttributeSend.EDF_DIGMAX_SEND_SIZE, i => i.Digmax),
            (Constants.EDF_PREFILTER, EDFAttributeSend.EDF_PREFILTER_SEND_SIZE, i => i.Prefilter),
            (Constants.EDF_SR, EDFAttributeSend.EDF_SAMPLINGRATE_SEND_SIZE, i => i.SamplingRate),
            (Constants.EDF_RES2, EDFAttributeSend.EDF_CHANNELCONFIG_SEND_SIZE, i => i.ChannelConfig)
        };

        private readonly IncomingData _incoming;
        private readonly int _frontPanelHeartbeatIntervalMs;
        private readonly int _incomingDataRateTooLowMaxDurationMs;
        private readonly bool _compensateForRoundtripTime;
        private readonly Stopwatch _sinceFrontPanelHeartbeat = new Stopwatch();
        private readonly Stopwatch _sinceReceived = new Stopwatch();
        private readonly Stopwatch _rateTooLow = new Stopwatch();
        private readonly AutoResetEvent _frontPanelHeartbeatReceived = new AutoResetEvent(false);
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private DateTime _frontPanelHeartbeatSent;
        private uint _dataRateLowerBounds;
        private volatile bool _reconnect;

        private readonly object _requestLock = new object();
        private readonly ManualResetEvent _replied = new ManualResetEvent(false);
        private volatile Func<object, bool> _awaitedReply;
        private object _reply;

        private IncomingData.HeartbeatCallback _heartbeat;
        private IncomingData.FrontPanelHeartbeatCallback _frontPanelHeartbeat;
        private EventHandler<HeadboxData> _headbox;
        private EventHandler<HeadboxData> _impedance;
        private EventHandler<VersionResponse> _version;
        private EventHandler<DateTimeResponse> _dateTime;

        public DeviceLogic(IDeviceCommunication device, int frontPanelHeartbeatIntervalMs, int averageIncomingDataRateMeasurementIntervalMs,
            int incomingDataRateTooLowMaxDurationMs, bool compensateForRoundtripTime, EDFInfo edfInfo)
        {
            _deviceCommunication = device;
            _frontPanelHeartbeatIntervalMs = frontPanelHeartbeatIntervalMs;
            _incomingDataRateTooLowMaxDurationMs = incomingDataRateTooLowMaxDurationMs;
            _compensateForRoundtripTime = compensateForRoundtripTime;
            EdfInfo = edfInfo;
            Outgoing = new OutgoingData(device);
            _incoming = _CreateIncoming(device, averageIncomingDataRateMeasurementIntervalMs);
            _incoming.Received += _OnReceived;
        }

        /// <summary>
        /// Seconds to wait after a lost connection before connecting again.
        /// </summary>
        protected virtual int WAIT_UNTIL_RECONNECT_TIME => 5;

        protected OutgoingData Outgoing { get; private set; }

        public EDFInfo EdfInfo { get; private set; }

        public IDeviceCommunication DeviceCommunication
        {
            get { return _deviceCommunication; }
        }

        public TrackitStatus CurrentStatus
        {
            get
            {
                lock (_trackitStatusLock)
                {
                    return _currentTrackitStatus;
                }
            }
        }

        protected virtual IncomingData _CreateIncoming(IDeviceCommunication deviceCommunication, int averageIncomingDataRateMeasurementIntervalMs)
        {
            return new IncomingData(deviceCommunication, averageIncomingDataRateMeasurementIntervalMs);
        }

        #region Connection thread

        protected override void _ConnectionMechanism()
        {
            if (_deviceCommunication == null)
            {
                _InfoMessage("No device communication, not connecting");
                return;
            }
            while (_runConnectionThread)
            {
                // Exceptions, also from the handlers called on this thread, are reported and end in a reconnect.
                try
                {
                    if (!_connected)
                    {
                        if (!_PersistentConnect())
                            break;
                        Outgoing.Clear();
                        _incoming.Reset();
                        _sinceReceived.Restart();
                        _rateTooLow.Reset();
                        _reconnect = false;
                        _StatusMessage(DeviceConnectionStatus.Connected, CurrentStatus.Mode, CurrentStatus.IsRecording, CurrentStatus.HeadboxOn);
                        var info = (_deviceCommunication as BluetoothConnection)?.ConnectedAmpInfo ?? (_deviceCommunication as FTDIConnection)?.ConnectedAmpInfo;
                        if (info != null)
                            _Send(new DeviceMessage(info));
                    }
                    Outgoing.SendPending();
                    if (_incoming.ReadAvailable() > 0)
                        _sinceReceived.Restart();
                    else if (_sinceReceived.ElapsedMilliseconds > CONNECTION_LOST_MS)
                        _reconnect = true;
                    else
                        Thread.Sleep(1);
                    if (_reconnect && _runConnectionThread)
                    {
                        _InfoMessage("Connection to amplifier lost, reconnecting");
                        _Disconnect();
                        _stop.WaitOne(WAIT_UNTIL_RECONNECT_TIME * 1000);
                    }
                }
                catch (Exception e)
                {
                    _PropagateError(e);
                    _reconnect = true;
                }
            }
            try
            {
                if (_connected)
                    _Disconnect();
            }
            catch (Exception e)
            {
                slogger.Error(e);
            }
        }

        public void CloseAll()
        {
            _runConnectionThread = false;
            _disconnect = true;
            _stop.Set();
            CancelAllOperations();
            Thread thread = _ConnectThread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(5000);
            if (_connected)
                _Disconnect();
        }

        #endregion

        #region Incoming

        private void _OnReceived(object response)
        {
            var awaited = _awaitedReply;
            if (awaited != null && awaited(response))
            {
                _awaitedReply = null;
                _reply = response;
                _replied.Set();
            }

            if (response is FrontPanelHeartbeatResponse frontPanel)
            {
                if (_compensateForRoundtripTime && _frontPanelHeartbeatSent != default(DateTime))
                    frontPanel.PCTime -= TimeSpan.FromTicks((frontPanel.PCTime - _frontPanelHeartbeatSent).Ticks / 2);
                _UpdateStatus(frontPanel.Status);
                _frontPanelHeartbeat?.Invoke(frontPanel);
                _frontPanelHeartbeatReceived.Set();
            }
            else if (response is HeartbeatResponse heartbeat)
            {
                if (heartbeat is AmplifierHeartbeatResponse amplifierHeartbeat)
                    _UpdateStatus(amplifierHeartbeat.TrackitStatus);
                _heartbeat?.Invoke(heartbeat);
            }
            else if (response is HeadboxData data)
            {
                // Samples that come while the device is in impedance mode are impedance data.
                (CurrentStatus.IsImpedance ? _impedance : _headbox)?.Invoke(this, data);
            }
            else if (response is VersionResponse version)
            {
                _version?.Invoke(this, version);
            }
            else if (response is DateTimeResponse dateTime)
            {
                _dateTime?.Invoke(this, dateTime);
            }
        }

        /// <summary>
        /// Stores the status (without the impedance bit when impedance mode is ignored), raises a status message
        /// when it changed or a reconnect forces one, and a button message when the pressed buttons change to
        /// some pressed.
        /// </summary>
        private void _UpdateStatus(TrackitStatus status)
        {
            if (_ignoreImpedanceMode)
                status.OverrideImpedanceStatus();
            TrackitStatus previous;
            bool changed;
            lock (_trackitStatusLock)
            {
                previous = _currentTrackitStatus;
                changed = _forceUpdateCurrentTrackitStatus || !previous.Equals(status);
                _currentTrackitStatus = status;
                _forceUpdateCurrentTrackitStatus = false;
            }
            if (!changed)
                return;
            _StatusMessage(DeviceConnectionStatus.AmplifierConnected, status.Mode, status.IsRecording, status.HeadboxOn);
            bool buttonsChanged = status.IsPatientEvent != previous.IsPatientEvent || status.ImpFwdPush != previous.ImpFwdPush || status.ImpBackPush != previous.ImpBackPush;
            if (buttonsChanged && (status.IsPatientEvent || status.ImpFwdPush || status.ImpBackPush))
                _Send(new DeviceMessage(status.IsPatientEvent, status.ImpFwdPush, status.ImpBackPush));
        }

        /// <summary>
        /// Replies are read by the connection thread, so a handler running on it cannot wait for one.
        /// </summary>
        private bool _OnConnectionThread
        {
            get { return Thread.CurrentThread == _ConnectThread; }
        }

        /// <summary>
        /// Queues the packet and waits for the first incoming response that matches; null when not connected, when
        /// called on the connection thread, or when no reply came within REPLY_TIMEOUT_MS.
        /// </summary>
        private object _Request(byte[] packet, Func<object, bool> match)
        {
            if (!_connected || _OnConnectionThread)
                return null;
            lock (_requestLock)
            {
                _reply = null;
                _replied.Reset();
                _awaitedReply = match;
                Outgoing.AddPendingPacket(packet);
                _replied.WaitOne(REPLY_TIMEOUT_MS);
                _awaitedReply = null;
                return _reply;
            }
        }

        private bool _Acknowledged(byte[] packet)
        {
            var ack = _Request(packet, r => r is ACKResponse) as ACKResponse;
            return ack != null && !ack.NACK;
        }

        private byte[] _ReadEDF(byte type)
        {
            return _Request(new EDFSend(type).Packet, r => r is byte[] b && b[1] == 0x20 + type) as byte[];
        }

        #endregion

        #region Registration

        public void RegisterHeartbeat(IncomingData.HeartbeatCallback callback) { _heartbeat += callback; }
        public void RegisterFronPanelHeartbeat(IncomingData.FrontPanelHeartbeatCallback callback) { _frontPanelHeartbeat += callback; }
        public void RegisterHeadbox(EventHandler<HeadboxData> handler) { _headbox += handler; }
        public void RegisterImpedancedata(EventHandler<HeadboxData> handler) { _impedance += handler; }
        public void RegisterVersionHander(EventHandler<VersionResponse> handler) { _version += handler; }
        public void RegisterDateTimeHandler(EventHandler<DateTimeResponse> handler) { _dateTime += handler; }

        public override void UnRegisterAll()
        {
            base.UnRegisterAll();
            _heartbeat = null;
            _frontPanelHeartbeat = null;
            _headbox = null;
            _impedance = null;
            _version = null;
            _dateTime = null;
        }

        #endregion

        #region Heartbeat and data rate

        public void SendHeartbeat()
        {
            _SendHeartbeat();
        }

        /// <summary>
        /// Queues a heartbeat, and a front panel heartbeat when forced or frontPanelHeartbeatIntervalMs has passed
        /// since the last one (the first heartbeat always brings one).
        /// </summary>
        protected virtual void _SendHeartbeat(bool forceFrontPanel = false)
        {
            Outgoing.AddPendingPacket(HeartbeatSend.Packet);
            if (forceFrontPanel || !_sinceFrontPanelHeartbeat.IsRunning || _sinceFrontPanelHeartbeat.ElapsedMilliseconds >= _frontPanelHeartbeatIntervalMs)
            {
                _sinceFrontPanelHeartbeat.Restart();
                _frontPanelHeartbeatSent = TimeTools.Now;
                Outgoing.AddPendingPacket(FrontPanelHeartbeatSend.GetPacket());
            }
        }

        /// <summary>
        /// Sends a front panel heartbeat now and waits up to wait ms for its reply (not on the connection thread).
        /// </summary>
        public void SendFrontPanelHeartbeat(int wait = 200)
        {
            _frontPanelHeartbeatReceived.Reset();
            _SendHeartbeat(true);
            if (!_OnConnectionThread)
                _frontPanelHeartbeatReceived.WaitOne(wait);
        }

        public void SetDataRateLowerBounds(uint dataRate)
        {
            _dataRateLowerBounds = dataRate;
            _rateTooLow.Reset();
        }

        /// <summary>
        /// A measured incoming rate below the lower bound (bytes per second) for longer than
        /// incomingDataRateTooLowMaxDurationMs makes the connection thread reconnect. A bound of 0 turns the check off.
        /// </summary>
        public void CheckAverageDataRate()
        {
            double rate = _incoming.AverageDataRate;
            if (_dataRateLowerBounds == 0 || rate < 0 || rate >= _dataRateLowerBounds)
            {
                _rateTooLow.Reset();
                return;
            }
            if (!_rateTooLow.IsRunning)
            {
                _rateTooLow.Start();
                _DebugMessage(string.Format("Incoming data rate {0:F0} B/s is below {1} B/s", rate, _dataRateLowerBounds));
            }
            else if (_rateTooLow.ElapsedMilliseconds > _incomingDataRateTooLowMaxDurationMs)
            {
                _InfoMessage(string.Format("Incoming data rate {0:F0} B/s below {1} B/s for over {2} ms, reconnecting", rate, _dataRateLowerBounds, _incomingDataRateTooLowMaxDurationMs));
                _rateTooLow.Reset();
                _reconnect = true;
            }
        }

        public void SetIgnoreImpedanceMode(bool ignore)
        {
            _ignoreImpedanceMode = ignore;
        }

        #endregion

        #region Commands

        public void ReadVersion() { Outgoing.AddPendingPacket(VersionSend.Packet); }
        public void RequestDiagnosticsInfo() { Outgoing.AddPendingPacket(RequestDiagnostics.Packet); }
        public void SendAcquireOn() { Outgoing.AddPendingPacket(new AcquireSend(1).Packet); }

        /// <summary>
        /// The headbox byte carries the sample type in its low three bits and the resolution bits (HeadboxData's
        /// RESOLUTION values) above them: type 2, resolution 24 gives 0x1A.
        /// </summary>
        public void SendHeadboxStart(byte type = 2, byte res = 24) { Outgoing.AddPendingPacket(new HeadboxSend((byte)(type | res)).Packet); }
        public void SendHeadboxStop() { Outgoing.AddPendingPacket(new HeadboxSend(0).Packet); }
        public void SendRecordStart() { Outgoing.AddPendingPacket(new RecordOnOffSend(1).Packet); }
        public void SendRecordStop() { Outgoing.AddPendingPacket(new RecordOnOffSend(0).Packet); }
        public void SendCalibrationStart() { Outgoing.AddPendingPacket(new CalibrationSend(1).Packet); }
        public void SendCalibrationStop() { Outgoing.AddPendingPacket(new CalibrationSend(0).Packet); }

        // Impedance command values: 0 off, 1 regular, 2 continuous, 3 reference (ImpedanceType.Ref).
        public void SendImpedanceStop() { Outgoing.AddPendingPacket(new ImpedanceSend(0).Packet); }
        public void SendImpedanceStart() { Outgoing.AddPendingPacket(new ImpedanceSend(1).Packet); }
        public void SendSwitchToRegularImp() { Outgoing.AddPendingPacket(new ImpedanceSend(1).Packet); }
        public void SendContinuousImpedanceStart() { Outgoing.AddPendingPacket(new ImpedanceSend(2).Packet); }
        public void SendSwitchToRefImp() { Outgoing.AddPendingPacket(new ImpedanceSend(3).Packet); }
        public void SendImpedanceThreshold(int threshold) { Outgoing.AddPendingPacket(ImpThresholdSend.GetPacket((short)threshold)); }
        public void SendImpedanceLEDStatus(byte[] bytes) { Outgoing.AddPendingPacket(ImpedanceLEDStatusSend.GetPacket(bytes)); }

        /// <summary>
        /// Tells the device the new rate, then switches the link once the packet is written.
        /// </summary>
        public void SetFastBaud(uint baud)
        {
            Outgoing.AddPendingPacket(FastBaudSend.GetPacket(!_deviceCommunication.IsSerial(), baud));
            if (_connected && Outgoing.SendPending())
                _deviceCommunication.SetBaud(baud);
        }

        public bool SetDateTime(DateTime dateTime)
        {
            return _Acknowledged(DateTimeSend.GetPacket(dateTime));
        }

        public void SetRecordingInfo(string patient, string exam, string filename = null)
        {
            var header = new EDFHeaderSend { Patient = patient, Id = exam };
            Outgoing.AddPendingPacket(header.GetEDFPartHeader(filename ?? string.Empty));
        }

        /// <summary>
        /// Reads the EDF header and then each signal attribute into edfInfo; false when any reply is missing.
        /// </summary>
        public bool ReadEDFInfo(EDFInfo edfInfo)
        {
            byte[] header = _ReadEDF(Constants.EDF_HEADER);
            if (header == null)
                return false;
            edfInfo.Initialize();
            new EDFHeader(header).Copy(edfInfo.Header);
            foreach (var attribute in _edfAttributes)
            {
                byte[] data = _ReadEDF(attribute.Type);
                if (data == null)
                    return false;
                new EDFAttribute(data, edfInfo.ChannelCount, attribute.Type).Copy(attribute.Get(edfInfo));
            }
            EdfInfo = edfInfo;
            return true;
        }

        /// <summary>
        /// Writes the header and each signal attribute, each acknowledged by the device; false on a NACK or no reply.
        /// </summary>
        public bool WriteEDFInfo(EDFInfo info)
        {
            var header = new EDFHeaderSend();
            info.Header.Copy(header);
            if (!_Acknowledged(header.GetEDFHeader((byte)info.ChannelCount)))
                return false;
            foreach (var attribute in _edfAttributes)
            {
                var send = new EDFAttributeSend(attribute.Type, attribute.Size);
                attribute.Get(info).Copy(send);
                if (!_Acknowledged(send.GetEDFAttribute()))
                    return false;
            }
            EdfInfo = info;
            return true;
        }

        #endregion
    }
}
