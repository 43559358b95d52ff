using System;
using log4net;

namespace TrackIt
{
    /// <summary>
    /// Sends info, debug, status and error messages to the registered DeviceMessage handlers, and logs the
    /// text ones under T.
    /// </summary>
    public class DeviceMessageHandler<T>
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(T));
        private EventHandler<DeviceMessage> _deviceMessage;

        public void RegisterDeviceMessage(EventHandler<DeviceMessage> handler)
        {
            _deviceMessage += handler;
        }

        public virtual void UnRegisterAll()
        {
            _deviceMessage = null;
        }

        public void DebugMessage(string msg)
        {
            _DebugMessage(msg);
        }

        protected void _InfoMessage(string msg)
        {
            _log.Info(msg);
            _Send(new DeviceMessage(DeviceMessageType.Info, msg));
        }

        protected void _DebugMessage(string msg)
        {
            _log.Debug(msg);
            _Send(new DeviceMessage(DeviceMessageType.Debug, msg));
        }

        protected void _StatusMessage(DeviceConnectionStatus status, DeviceModes mode, bool recording, bool headboxOn)
        {
            _Send(new DeviceMessage(status, mode, recording, headboxOn));
        }

        protected void _PropagateError(Exception e)
        {
            _log.Error(e);
            _Send(new DeviceMessage(DeviceMessageType.Error, e));
        }

        protected void _Send(DeviceMessage msg)
        {
            var handler = _deviceMessage;
            if (handler != null)
                handler(this, msg);
        }
    }
}
