/*
 * Base for serial devices that only send out data. It keeps their latest numeric readings and a
 * connect state in one shared VSsimple_State. The serial start and stop hooks clear or set a
 * disconnect request. A write thread polls that request about once per frame and moves the state
 * to DisconnectRequested, raising StatusChangedEvent on each transition. Readings are handed out
 * as copies, and both events are raised through helpers that log and swallow handler exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO.Ports;

namespace VitalSignsCommon
{
    public abstract class VitalSignsSimpleDeviceIObase : VitalSignsDeviceIObase
    {
        protected VSsimple_State _state = new VSsimple_State();
        /// <summary>
        /// Incremented atomically once per write-thread pass.
        /// </summary>
        protected long _frameCounter;

        /// <summary>
        /// A 32 ms sleep per pass allows at most about 31 passes a second; work done in the loop
        /// lowers the real rate.
        /// </summary>
        protected int _frameDuration = 32; // 32mS for 30Hz

        public event EventHandler<SpiDataEventArgs> NewSpiDataEvent;
        public event EventHandler<VitalSignsStatusChangedEventArgs> StatusChangedEvent;

        public VS_StatusChanged GetStatus()
        {
            return VSsimple_State.ConvertConnectState(_state.GetConnectState());
        }

        public void SubScribe(List<SpiDataCode> subscribeToList)
        {
            // Ignore for this device - it only produces output
        }

        /// <summary>
        /// Returns copies made under the state lock; on an exception it logs the error and returns
        /// an empty list.
        /// </summary>
        public List<SpiNumericData> GetAllNumericParameters()
        {
            List<SpiNumericData> returnData = new List<SpiNumericData>();
            try
            {
                return _state.GetParameters();
            }
            catch (Exception ex)
            {
                _logger.Error("Error in GetParametersList.", ex);
            }
            return returnData;
        }

        /// <summary>
        /// Clears the flag the write thread polls, so a new session does not start out
        /// disconnecting.
        /// </summary>
        protected override void _OnSerialCommsStarting()
        {
            _state.ResetDisconnect();
        }

        /// <summary>
        /// Sets the flag the write thread turns into DisconnectRequested on its next pass.
        /// </summary>
        protected override void _OnSerialCommsStopping()
        {
            _state.SetDisconnect();
        }


        /// <summary>
        /// Clears stored readings so none from the old port remain; listeners are told Disconnected
        /// even though the stored state becomes NotConnected.
        /// </summary>
        protected override void _OnComPortChanging(string oldComPort, string newComPort)
        {
            _state.ClearParameters();
            _state.SetConnectState(VSsimple_ConnectState.NotConnected);
            _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.Disconnected, null));
        }

        /// <summary>
        /// Same as a port change except the stored readings are kept.
        /// </summary>
        protected override void _OnComPortReconnected()
        {
            _state.SetConnectState(VSsimple_ConnectState.NotConnected);
            _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.Disconnected, null));
        }

        /// <summary>
        /// Reports NotConnected once at start. Each pass turns a pending disconnect request into
        /// DisconnectRequested and notifies only on an actual change; once that state is set,
        /// IsDisconnectRequested returns false, so the transition is reported once. The loop ends
        /// only when the state reads Disconnected, which this method never sets itself.
        /// </summary>
        protected override void _SerialWriteThread()
        {
            _SetConnectStateAndNotifyStatusChanged(VSsimple_ConnectState.NotConnected, VSsimple_ConnectState.NotConnected);
            bool done = false;
            while (!done)
            {
                VSsimple_ConnectState oldConnectedState, connectStateToSet;
                connectStateToSet = oldConnectedState = _state.GetConnectState();
                if (_state.IsDisconnectRequested())
                {
                    _logger.Info("Disconnect requested");
                    connectStateToSet = VSsimple_ConnectState.DisconnectRequested;
                }

                if (connectStateToSet != oldConnectedState)
                    _SetConnectStateAndNotifyStatusChanged(oldConnectedState, connectStateToSet);
 

                if (connectStateToSet == VSsimple_ConnectState.Disconnected)
                {
                    done = true;
                }

                Thread.Sleep(_frameDuration);
                Interlocked.Increment(ref _frameCounter);
            }
        }

        protected void _SetConnectStateAndNotifyStatusChanged(VSsimple_ConnectState oldConnectedState, VSsimple_ConnectState newConnectedState)
        {
            _logger.Info("Connected state changed: " + newConnectedState.ToString() + " (was: " + oldConnectedState.ToString() + ")");
            _state.SetConnectState(newConnectedState);

            var status = VSsimple_State.ConvertConnectState(newConnectedState);

            _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(status, null));
        }

        /// <summary>
        /// Handler exceptions are logged and swallowed so a failing subscriber cannot end the write
        /// thread; handlers run on the thread that raises the event.
        /// </summary>
        protected void _NotifyStatusChanged(VitalSignsStatusChangedEventArgs statusChanged)
        {
            try
            {
                StatusChangedEvent?.Invoke(this, statusChanged);
            }
            catch (Exception ex)
            {
                _logger.Error("Unhandled Exception in StatusChangedEvent handler", ex);
            }
        }

        protected void _NotifyNewData(SpiDataEventArgs newDataArgs)
        {
            try
            {
                NewSpiDataEvent?.Invoke(this, newDataArgs);
            }
            catch (Exception ex)
            {
                _logger.Error("Unhandled Exception in NewSpiDataEvent handler", ex);
            }
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(VitalSignsSimpleDeviceIObase));
    }

    /// <summary>
    /// One lock guards the disconnect flag, the connect state and the readings list, so the write
    /// thread and callers can use them concurrently.
    /// </summary>
    public class VSsimple_State
    {
        public VSsimple_State()
        {
            _connectState = VSsimple_ConnectState.NotConnected;
            _disconnectRequested = false;
        }

        private bool _disconnectRequested;

        private VSsimple_ConnectState _connectState;
        private object _lockThis = new object();

        private List<SpiNumericData> _vitalSignsParameters = new List<SpiNumericData>();

        public void ClearParameters()
        {
            lock (_lockThis)
            {
                _vitalSignsParameters.Clear();
            }
        }

        /// <summary>
        /// Readings are keyed by DataType: a known type is updated in place and Update's
        /// goodness-change result is returned; a new type is stored as a copy and returns false, so
        /// a first reading is never reported as a change.
        /// </summary>
        public bool SaveUpdatedParameter(SpiNumericData nirsData)
        {
            lock (_lockThis)
            {
                var item = _vitalSignsParameters.FirstOrDefault(p => p.DataType == nirsData.DataType);
                if (item != null)
                    return item.Update(nirsData);

                _vitalSignsParameters.Add(new SpiNumericData(nirsData));
                return false;
            }
        }


        /// <summary>
        /// Returns copies so callers cannot change stored items outside the lock.
        /// </summary>
        public List<SpiNumericData> GetParameters()
        {
            lock (_lockThis)
            {
                List<SpiNumericData> returnData = new List<SpiNumericData>();

                foreach(var item in _vitalSignsParameters)
                   returnData.Add(new SpiNumericData(item));

                return returnData;
            }
        }

        internal void ResetDisconnect()
        {
            lock (_lockThis)
            {
                _disconnectRequested = false;
            }
        }

        internal void SetDisconnect()
        {
            lock (_lockThis)
            {
                _disconnectRequested = true;
            }
        }

        internal void SetConnectState(VSsimple_ConnectState connectState)
        {
            lock (_lockThis)
            {
                _connectState = connectState;
            }
        }

        internal VSsimple_ConnectState GetConnectState()
        {
            lock (_lockThis)
                return _connectState;
        }

        /// <summary>
        /// True only while the flag is set and the state is NotConnected or Connected.
        /// </summary>
        internal bool IsDisconnectRequested()
        {
            lock (_lockThis)
            {
                if (_disconnectRequested && 
                    (_connectState == VSsimple_ConnectState.NotConnected || _connectState == VSsimple_ConnectState.Connected))
                {
                    return true;
                }
                return false;       
            }
        }

        /// <summary>
        /// Any value outside the four handled states maps to NoChange.
        /// </summary>
        public static VS_StatusChanged ConvertConnectState(VSsimple_ConnectState state)
        {
            VS_StatusChanged retVal = VS_StatusChanged.NoChange;
            switch (state)
            {
                case VSsimple_ConnectState.NotConnected:
                    retVal = VS_StatusChanged.NotConnected;
                    break;
                case VSsimple_ConnectState.Connected:
                    retVal = VS_StatusChanged.Connected;
                    break;
                case VSsimple_ConnectState.DisconnectRequested:
                    retVal = VS_StatusChanged.Disconnecting;
                    break;
                case VSsimple_ConnectState.Disconnected:
                    retVal = VS_StatusChanged.Disconnected;
                    break;
            }

            return retVal;
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(VSsimple_State));
    }
}
