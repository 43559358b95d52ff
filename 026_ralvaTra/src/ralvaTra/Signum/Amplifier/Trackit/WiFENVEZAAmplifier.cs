/*
 * Receives sample values from a WiBNReader on a COM port, groups them into frames across eight
 * channels, and serves them as time-series or impedance packets through the AmplifierBase hooks.
 * Device callbacks and the base class's packet generators share _buffer, _samplesInBuffer and
 * _sampleReady under _lockBuffer. SetConnection starts the reader thread. A disconnect event tears
 * the reader down through StopAll, builds a new one and reconnects to the last connection. Mode
 * changes reported by the reader become recording commands and status packets, and status queries
 * add a battery level derived from transmitter voltage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Amplifiers.WiFENVEZA;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using Toolbox.Utils;
using WiBNAccess;

namespace ralvaTra.Signum.Amplifier.Trackit
{
    /// <summary>
    /// WiFENVEZA headset driver. It collects samples from all 8 channels into per-channel buffers and
    /// turns them into FENVEZA or impedance packets when the base class asks for them.
    /// </summary>
    public class WiFENVEZAAmplifier : AmplifierBase, IAmplifier
    {
        private readonly object _lockBuffer = new object();
        /// <summary>
        /// Keyed by the reader's hardware channel id, not by channel index. Each array starts at
        /// 2500 samples (10 s at 250 Hz), and all arrays are doubled together when they fill.
        /// </summary>
        private readonly Dictionary<int, short[]> _buffer;
        /// <summary>
        /// Count of complete frames, meaning positions where every channel has a value. It is reset
        /// to 0 after each packet is built and on every recording reset.
        /// </summary>
        private ulong _samplesInBuffer;
        /// <summary>
        /// Indexed by channel index; a frame counts as complete only once all eight flags are set.
        /// </summary>
        private readonly bool[] _sampleReady;
        private WiBNReader _device;
        /// <summary>
        /// Lets only the first recording command with a mode other than NONE after a new reader
        /// enqueue the extra info packet; _PrepareDevice clears it.
        /// </summary>
        private bool _deviceModeHasBeenSent;
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WiFENVEZAAmplifier));

        private const int SamplingRate     = 250;
        private const int NumberOfChannels = 8;
        private const double Resolution    = 0.915527343750d;

        /// <summary>
        /// Constructor
        /// </summary>
        public WiFENVEZAAmplifier()
        {
            _sampleReady = new bool[NumberOfChannels];
            _logger.Info("Constructing ...");

            // The reader must exist before the loop below, because the channel ids used as buffer
            // keys come from it.
            _PrepareDevice();

            _buffer = new Dictionary<int, short[]>();
            for (var channelIndex = 0; channelIndex < NumberOfChannels; ++channelIndex)
            {
                var channel = _device.ChannelIxToChannelId(channelIndex);
                _buffer[channel] = new short[2500];
                _sampleReady[channelIndex] = false;
            }
        }

        private void _PrepareDevice()
        {
            // Handlers are detached from the old reader before it is dropped, so its events no
            // longer reach this instance.
            if (_device != null)
            {
                _device.OnEvent -= _DeviceOnEvent;
                _device.OnSetDataPoint -= _DeviceOnSetDataPoint;
                _device.OnSetImpedance -= _DeviceOnSetImpedance;
                _device.ChangeMode -= _DeviceChangeMode;
                _device = null;
            }

            _device = new WiBNReader();
            _device.OnEvent += _DeviceOnEvent;
            _device.OnSetDataPoint += _DeviceOnSetDataPoint;
            _device.OnSetImpedance += _DeviceOnSetImpedance;
            _device.ChangeMode += _DeviceChangeMode;
            _device.SetSampleRate(SamplingRate);
            _device.InitComPort();

            _deviceModeHasBeenSent = false;
        }

        protected override IPacket _OnGenerateFENVEZAData()
        {
            lock (_lockBuffer)
            {
                // Returns null until at least one complete frame exists.
                if (_samplesInBuffer == 0)
                    return null;

                var timeSeriesPacket = new StoragePacket();
                timeSeriesPacket.PCTime = TimeTools.Now;

                // Only channels that are switched on are packed, each one read from its hardware
                // channel's buffer from index 0 up to the frame count.
                foreach (var channel in _amplifierSetup.OnChannels)
                {
                    var storageSeriesShort = new StorageSerieShort(channel.Name, channel.ChannelIndex, new SamplingRate(WiFENVEZAAmplifier.SamplingRate), 0d, WiFENVEZAAmplifier.Resolution, SeriesDescriptions.FENVEZA);
                    storageSeriesShort.Set(_buffer[channel.HardwareChannel], 0, (int) _samplesInBuffer);  
                    timeSeriesPacket.Add(storageSeriesShort);
                }

                var timedDuration = _CheckTime(TimeTools.Now, (int) _samplesInBuffer, false);
                timeSeriesPacket.Timestamp = timedDuration.TimeStamp;
                timeSeriesPacket.Duration = timedDuration.Duration;

                // The arrays are kept and reused, and the next frames overwrite them from index 0.
                _samplesInBuffer = 0;
                return timeSeriesPacket;
            }
        }

        protected override IPacket _OnGenerateImpedanceData()
        {
            lock (_lockBuffer)
            {
                if (_samplesInBuffer == 0)
                    return null;

                // Only the newest frame is used: each raw value is divided by 450 and negatives
                // are clamped to 0. For example, a raw 900 gives 2.0 and a raw -90 gives -0.2,
                // which becomes 0.
                var impedance_kOhms = _amplifierSetup.OnChannels
                    .Select(channel => _buffer[channel.HardwareChannel][_samplesInBuffer - 1] / 450d)
                    .Select(kOhms => Math.Max(0, kOhms))
                    .ToArray();

                // Older frames in the buffer are discarded without being reported.
                _samplesInBuffer = 0;
                return _CreateImpedancePacket(impedance_kOhms);
            }
        }

        protected override bool _SendRecordingCommandToAmplifier()
        {
            return true;
        }

        /// <summary>
        /// A null setup is accepted and stored. Otherwise any rate other than 250 Hz throws before
        /// anything is stored, and each channel's Resolution is overwritten with the fixed
        /// constant.
        /// </summary>
        protected override bool _ProcessAmplifierSetup(AmplifierSetup info)
        {
            if (info != null)
            {
                if (info.CommonSamplingRate != SamplingRate)
                {
                    throw new NotSupportedException($"Using {info.CommonSamplingRate} Hz sampling rate is not supported. Only {SamplingRate} Hz is supported.");
                }

                foreach (var channel in info.Channels)
                {
                    channel.Resolution = Resolution;
                }
            }

            _amplifierSetup = info;
            _ResetRecording();
            _start = _start.AddSeconds(2);
            _NotifyAmplifierSetupChanged();
            return true;
        }

        private void _DeviceOnEvent(WiBNReadEventArgs args)
        {
            // Only these four disconnect conditions trigger the teardown; every event, including
            // these, is logged.
            if (args.Condition == WiBNReadCondition.DisconnectingTimeout ||
                args.Condition == WiBNReadCondition.DisconnectedInternalError ||
                args.Condition == WiBNReadCondition.DisconnectedByOperator ||
                args.Condition == WiBNReadCondition.ConnectionLostAttemptingReconnect)
            {
                // The lock is reentrant, so _ResetRecording can take it again while it is held
                // here.
                lock (_lockBuffer)
                {
                    _ResetRecording();
                }
                
                // StopAll replaces the reader through _PrepareDevice, so the reconnect below
                // starts on a new reader.
                StopAll();
                
                AmplifierStatus.ConnectionStatus = AmplifierConnectionStatuses.NOTCONNECTED;
                _SendStatusPacket();

                // Clearing _lastConnection first defeats the same-connection early return in
                // SetConnection, forcing a restart on the same port. If there was no previous
                // connection, the reader stays stopped.
                var lastConnection = _lastConnection;
                _lastConnection = null;
                SetConnection(lastConnection);
            }

            _logger.Info(args.ToString());
        }

        public void SetConnection(AmplifierConnection connection)
        {
            // A connection with the same amplifier id, address and type as the last one is
            // ignored, including while it is still connected.
            if (_lastConnection != null && connection != null && _lastConnection.AmplifierId == connection.AmplifierId && _lastConnection.Address == connection.Address &&
                _lastConnection.ConnectionType == connection.ConnectionType)
                return;

            // A running reader thread is stopped before connecting elsewhere or, when connection
            // is null, before staying disconnected.
            if (_device.IsConnected)
            {
                _device.StopThread();
            }


            if (connection == null)
            {
                return;
            }

            // The address must start with COM in any letter case; for example, "com4" passes. A
            // rejected address only logs and leaves _lastConnection unchanged.
            if (string.IsNullOrEmpty(connection.Address) || connection.Address.ToUpper().StartsWith("COM") == false)
            {
                _logger.Debug($"Invalid address: {connection.Address}");
                return;
            }

            // Recorded before the thread starts. If StartThread then fails, the error is logged
            // and a repeat call with the same connection returns at the early check.
            _lastConnection = connection;
            var wiFENVEZAConnection = new WiFENVEZASerialConnection(connection.Address);
            _UpdateAmpVersionInfo(connection.AmplifierName, "", null, null);
            _UpdateAmpConnectionType(connection.ConnectionType);

            try
            {
                _device.StartThread(wiFENVEZAConnection);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// The WiFENVEZA transmitter has no filter to deblock.
        /// </summary>
        public void Deblock()
        {
        }

        /// <summary>
        /// Only false is supported. Stop and close failures are logged, and a new reader is
        /// prepared afterwards in every case.
        /// </summary>
        public void StopAll(bool continueAmbulatoryRecording = false)
        {
            if (continueAmbulatoryRecording)
                throw new NotSupportedException("WiFENVEZA amplifier doesn't support ambulatory recording");
           
            try
            {
                _device.StopThread();
                _device.Close();
                
                _OnStopAll();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            _PrepareDevice();
            _deviceModeHasBeenSent = false;
        }

        private void _DeviceOnSetDataPoint(int channelId, double ms, short value)
        {
            // The first data point after a disconnect marks the amplifier connected and sends a
            // status packet.
            if (AmplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.NOTCONNECTED)
            {
                AmplifierStatus.ConnectionStatus = AmplifierConnectionStatuses.CONNECTED;
                _SendStatusPacket();
            }

            // Samples are dropped while Mode is NOTCONNECTED or INITIALIZING;
            // _ProcessRecorderCommand sets Mode from the reader's current mode.
            if (AmplifierStatus.Mode == AmplifierModes.NOTCONNECTED || AmplifierStatus.Mode == AmplifierModes.INITIALIZING)
                return;

            lock (_lockBuffer)
            {
                var channelIndex = _device.ChannelIdToChannelIndex(channelId);
                // The value is written at the current frame position. A channel that reports twice
                // before the frame completes overwrites its own slot.
                _buffer[channelId][_samplesInBuffer] = value;
                _sampleReady[channelIndex] = true;

                // The frame count only advances once all eight channels have reported for this
                // position.
                if (_IsAllSamplesReady() == false)
                    return;

                // Makes room for the next frame before the count advances.
                _CheckBufferSize();

                _samplesInBuffer++;
                _ResetAllReady();
            }
        }

        private AmplifierModes _WiFENVEZAModeToAmplifierMode(WiBNReaderMode mode)
        {
            // The reader's Impedance mode maps to IMPEDANCE and its FENVEZAData mode to FENVEZA.
            // Any other mode counts as not connected.
            if (mode == WiBNReaderMode.Impedance)
                return AmplifierModes.IMPEDANCE;

            if (mode == WiBNReaderMode.FENVEZAData)
                return AmplifierModes.FENVEZA;

            return AmplifierModes.NOTCONNECTED;
        }

        private bool _IsAllSamplesReady()
        {
            return _sampleReady.Count(b => !b) == 0;
        }

        private void _ResetAllReady()
        {
            Array.Clear(_sampleReady, 0, _sampleReady.Length);
        }

        private void _DeviceOnSetImpedance(uint secs, ushort impedanceWord)
        {

        }

        /// <summary>
        /// PreviewMode follows the reader's new mode. FENVEZA data mode always re-sends the
        /// recording command, impedance mode re-sends it only when a recording mode is set, and a
        /// status packet goes out on every change.
        /// </summary>
        private void _DeviceChangeMode(object sender, ChangedModeEventArgs e)
        {
            AmplifierStatus.PreviewMode = _WiFENVEZAModeToAmplifierMode(e.NewMode);

            if (e.NewMode == WiBNReaderMode.FENVEZAData)
            {
                // _SendRecordingCommand enqueues an info packet and then runs
                // _ProcessRecorderCommand, which stores the command, updates Mode and resets
                // recording.
                var command = _recordingCommand;
                command.AmplifierMode = AmplifierModes.FENVEZA;
                _SendRecordingCommand(command);
                _ResetRecording();
            }
            else if (e.NewMode == WiBNReaderMode.Impedance)
            {
                var command = _recordingCommand;
                command.AmplifierMode = AmplifierModes.IMPEDANCE;
                if (command.RecordingMode != RecordingModes.NONE)
                {
                    _SendRecordingCommand(command);
                }
                _ResetRecording();
            }

            _SendStatusPacket();
        }

        protected override bool _ProcessRecorderCommand(RecordingCommand command)
        {
            _recordingCommand = command;

            if (!_deviceModeHasBeenSent && command.RecordingMode != RecordingModes.NONE)
            {
                _deviceModeHasBeenSent = true;

                _recordingCommand.AmplifierMode = _WiFENVEZAModeToAmplifierMode(_device.CurrentMode);
                _packetQueue.Enqueue(new InfoPacket(new RecordingCommandInfo(_recordingCommand)));
            }

            // Only marks the amplifier disconnected here; it becomes connected again on the first
            // data point.
            if (_device.IsConnected == false)
            {
                AmplifierStatus.ConnectionStatus = AmplifierConnectionStatuses.NOTCONNECTED;
            }
            // A reader mode other than Impedance or FENVEZAData gives NOTCONNECTED, which makes
            // _DeviceOnSetDataPoint drop incoming samples.
            AmplifierStatus.Mode = _WiFENVEZAModeToAmplifierMode(_device.CurrentMode);

            _ResetRecording();

            return true;
        }

        /// <summary>
        /// Called under _lockBuffer. It checks only the first array's length, since all arrays grow
        /// together. When a frame is written at index 2499 of a 2500-sample array, every array is
        /// doubled to 5000 before the count advances.
        /// </summary>
        private void _CheckBufferSize()
        {
            if (_buffer.Values.First().Length - 1 > (int)_samplesInBuffer)
                return;

            for (var channelIndex = 0; channelIndex < NumberOfChannels; ++channelIndex)
            {
                var channel = _device.ChannelIxToChannelId(channelIndex);
                var newBuffer = new short[_buffer[channel].Length * 2];

                Buffer.BlockCopy(_buffer[channel], 0, newBuffer, 0, (int)_samplesInBuffer * sizeof(short)); 
                _buffer[channel] = newBuffer;
            }
        }

        private void _SendRecordingCommand(RecordingCommand command)
        {
            _packetQueue.Enqueue(new InfoPacket(new RecordingCommandInfo(command)));
            _ProcessRecorderCommand(command);
        }
        
        /// <summary>
        /// Takes the lock itself, so callers may hold it or not. The log text is the same in every
        /// case.
        /// </summary>
        private void _ResetRecording()
        {
            lock (_lockBuffer)
            {
                _logger.Info("RecordingMode == RecordingModes.PC");
                ResetTime();
                _ResetAllReady();
                _samplesInBuffer = 0;
            }
        }

        protected override void _OnGetAmplifierStatus(AmplifierStatus statusToReturn)
        {
            statusToReturn.BatteryLevel = _GetBatteryLevel();

            // Set backup values in the case that either the connection was lost or the amplifier is not recording
            switch (statusToReturn.Mode)
            {
                // For these modes it reports INITIALIZING, with the reader's mode as the preview,
                // and skips the mode override below.
                case AmplifierModes.NOTCONNECTED:
                case AmplifierModes.INITIALIZING:
                {
                    var previewMode = _WiFENVEZAModeToAmplifierMode(_device.CurrentMode);
                    statusToReturn.PreviewMode = previewMode;
                    statusToReturn.Mode = AmplifierModes.INITIALIZING;
                    base._OnGetAmplifierStatus(statusToReturn);
                    return;
                }
            }

            // Otherwise the reader's mode replaces Mode when it is Impedance or FENVEZAData; any
            // other reader mode keeps the given Mode.
            if (_device.CurrentMode == WiBNReaderMode.Impedance)
            {
                statusToReturn.Mode = AmplifierModes.IMPEDANCE;
            }
            else if (_device.CurrentMode == WiBNReaderMode.FENVEZAData)
            {
                statusToReturn.Mode = AmplifierModes.FENVEZA;
            }

            base._OnGetAmplifierStatus(statusToReturn);
        }

        /// <summary>
        /// Maps transmitter voltage to a percentage using linear segments whose results are
        /// truncated. For example, 3.7 V gives 26 and 3.9 V gives 73; below 3.0 V gives 0 and 4.18
        /// V or more gives 100. Neighbouring segments meet at their boundaries, so 3.5 V gives 5
        /// from either side.
        /// </summary>
        private int _GetBatteryLevel()
        {
            var wibnVoltage = _device.TransmitterVolts;
            if (wibnVoltage < 3.0) return 0;
            if (wibnVoltage < 3.5) return (int)(wibnVoltage * 10.0 - 30.0);
            if (wibnVoltage < 3.6) return (int)(wibnVoltage * 50.0 - 170.0);
            if (wibnVoltage < 3.68) return (int)(wibnVoltage * 125.0 - 440.0);
            if (wibnVoltage < 3.75) return (int)(wibnVoltage * 286.0 - 1032.0);
            if (wibnVoltage < 3.8) return (int)(wibnVoltage * 400.0 - 1460.0);
            if (wibnVoltage < 3.95) return (int)(wibnVoltage * 133.0 - 445.0);
            if (wibnVoltage < 4.1) return (int)(wibnVoltage * 100.0 - 315.0);
            if (wibnVoltage < 4.18) return (int)(wibnVoltage * 63.0 - 163.0);
            return 100;
        }
    }
}
