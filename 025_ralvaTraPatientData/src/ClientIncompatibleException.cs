using System;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Signals that the current client version is incompatible with the server.
    /// </summary>
    public class ClientIncompatibleException : Exception
    {
        /// <summary>
        /// Version reported by the server, kept so the handler can offer a client matching it; set
        /// once in the constructor.
        /// </summary>
        public string ServerVersion { get; private set; }
        public ClientIncompatibleException(string message, string serverVersion) : base(message)
        {            
            ServerVersion = serverVersion;
        }
    }
}
