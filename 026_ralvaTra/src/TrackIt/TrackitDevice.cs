/*
 * Wraps a DeviceLogic and turns its status messages into a connection flag and a repeating
 * heartbeat. A connected status starts a System.Timers.Timer that sends a heartbeat each interval,
 * and a disconnected status stops it. Subclasses change the interval through
 * _GetHeartbeatIntervalMs and add work before each tick through _OnBeforeSendingHeartbeat.
 * CloseAll stops the timer, closes the logic and drops ConnectionStatusChanged subscribers.
 */
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using log4net;
using System;
using System.Configuration;
using System.Timers;

namespace TrackIt
{
    public class TrackitDevice
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TrackitDevice));
        
        protected readonly DeviceLogic _device;
        /// <summary>
        /// Volatile so that IsRunning sees writes made on other threads.
        /// </summary>
        protected volatile bool _running = false;
        /// <summary>
        /// Set once a disconnect has stopped the heartbeat, so later non-connected status messages
        /// do not stop it again. The next connect clears it, and CloseAll sets it.
        /// </summary>
        private volatile bool _isDisonnecting = false;

        private Timer _heartbeatTimer;
        private bool _isConnected = false;
        protected int _heartbeatIntervalMs;

        public event Action ConnectionStatusChanged;

        public TrackitDevice(DeviceLogic device, EventHandler<DeviceMessage> deviceMessageHandler, IncomingData.HeartbeatCallback heartbeatCallback)
        {
            _device = device;

            // The class's own handler is registered before the caller's.
            _device.RegisterDeviceMessage(_OnDeviceMessage);
            _device.RegisterDeviceMessage(deviceMessageHandler);
            _device.RegisterHeartbeat(heartbeatCallback);
            // The timer exists before Connect, so a connected status raised during Connect can
            // start the heartbeat.
            _heartbeatTimer = new Timer();
            _device.Connect();
        }

        public bool IsRunning
        {
            get
            {
                return _running;
            }
        }

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                // Raises ConnectionStatusChanged on every assignment, even when the value does not
                // change.
                _isConnected = value;
                if (ConnectionStatusChanged != null)
                {
                    ConnectionStatusChanged();
                }
            }
        }

        private void _OnDeviceMessage(object sender, DeviceMessage msg)
        {
            // A status that is neither connected nor disconnected leaves IsConnected unchanged but
            // still runs the start/stop step. Repeated connected messages are harmless, because
            // StartHeartbeat returns at once while the heartbeat is running.
            if (msg.IsStatus())
            {
                if (msg.IsConnected())
                {
                    IsConnected = true;
                }
                else if (msg.IsDisconneced())
                {
                    IsConnected = false;
                }
                if (IsConnected)
                {
                    _isDisonnecting = false;
                    StartHeartbeat();
                }
                else if (!IsConnected && !_isDisonnecting)
                {
                    _isDisonnecting = true;
                    StopHeartbeat();
                }
            }
        }

        protected virtual void _OnBeforeSendingHeartbeat()
        { }
        public void StartHeartbeat()
        {
            // Does nothing while the heartbeat is running. The interval is read again on each
            // start and must be positive. Elapsed is removed before it is added, so a restart
            // never attaches the handler twice.
            if (_running)
            {
                return;
            }
            _running = true;
            _heartbeatIntervalMs = _GetHeartbeatIntervalMs();
            _heartbeatTimer.Interval = _heartbeatIntervalMs;
            _heartbeatTimer.Elapsed -= _heartbeatTimer_Elapsed;
            _heartbeatTimer.Elapsed += _heartbeatTimer_Elapsed;
            _heartbeatTimer.Start();
            _logger.DebugFormat("Heartbeat interval set at {0} ms", _heartbeatIntervalMs);
        }

        private void _heartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread each interval. Exceptions from the hook or the send are
            // logged here rather than escaping the timer callback.
            try
            {
                _OnBeforeSendingHeartbeat();
                SendHeartbeat();
            }
            catch (Exception excp)
            {
                _logger.Error(excp);
            }
            
        }

        protected virtual int _GetHeartbeatIntervalMs()
        {
            int msValue;
            // A missing or non-integer HeartbeatIntervalMS setting falls back to 1000 ms.
            if (!int.TryParse(ConfigurationManager.AppSettings["HeartbeatIntervalMS"], out msValue))
            {
                msValue = 1000;
            }
            return msValue;
        }

        public void StopHeartbeat()
        {
            if (_heartbeatTimer != null)
            {
                _running = false;
                // Stopping leaves the Elapsed handler attached; StartHeartbeat detaches and
                // reattaches it when it restarts.
                _heartbeatTimer.Stop();
            }
        }

        public void UnRegisterAll()
        {
            _device.UnRegisterAll();
        }
        public void CloseAll()
        {
            // The flag is set first, so a disconnected status arriving from now on does not run
            // StopHeartbeat again. Subscribers are dropped only after the logic is closed.
            _isDisonnecting = true;
            StopHeartbeat();
            _device.CloseAll();
            ConnectionStatusChanged = null;
        }


        public void SendHeartbeat()
        {
            _device.SendHeartbeat();
        }

        public void ReadVersion()
        {
            _device.ReadVersion();
        }

        public IDeviceCommunication DeviceCommunication
        {
            get { return _device.DeviceCommunication; }
        }
    }
}
