using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Occurs when we recieve a status signal from the ampli. This is usually for management of connection and disconnection.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction and exposed read-only, so one handler cannot change the status
        /// other handlers see.
        /// </summary>
        private AmplifierStatus _status;

        public StatusEventArgs(AmplifierStatus status)
        {
            _status = status;
        }

        public AmplifierStatus Status
        {
            get
            {
                return _status;
            }
        }
    }
}
