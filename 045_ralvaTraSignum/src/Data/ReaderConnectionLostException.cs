// Thrown when a client comes back to a session that was closed after its connection was lost
// (IReader's fault contract names ReaderConnectionLostFaultFormat for it).
using System;

namespace ralvaTra.Signum.Data
{
    [Serializable]
    public class ReaderConnectionLostException : Exception
    {
        public ReaderConnectionLostException()
            : base("The session was closed after its connection was lost")
        {
        }
    }
}
