/*
 * Exception that carries only a message, which it passes to Exception.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public class ArchiveDisconnectedException : Exception
    {
        public ArchiveDisconnectedException(String message)
            : base(message)
        {
        }
    }
}
