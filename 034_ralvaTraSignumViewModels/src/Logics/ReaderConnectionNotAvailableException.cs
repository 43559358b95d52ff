using System;

namespace ralvaTra.Signum.ViewModels.Logics
{
    /// <summary>
    /// The connection to the reader service of the open exam is lost; ReaderStateManager starts a
    /// reconnect when it is reported as Error.
    /// </summary>
    public class ReaderConnectionNotAvailableException : Exception
    {
        public ReaderConnectionNotAvailableException() : base("The connection to the reader is not available.")
        {
        }
    }
}
