using System;


namespace ralvaTra.Signum.Server.RemoteControl
{
    /// <summary>
    /// Provides the access code for remote control.
    /// </summary>
    public interface IRemoteControlHelper
    {
        /// <summary>
        /// Read-only; implementers supply the code that grants remote control.
        /// </summary>
        Guid AccessCode { get;  }
    }
}
