/*
 * Exception type that carries only a message, thrown for a database version mismatch.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public class DbVersionMismatchException : Exception
    {
        public DbVersionMismatchException(string message) : base(message)
        {
        }
    }
}
