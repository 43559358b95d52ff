/*
 * Exception type for database upgrade failures, with a parameterless constructor and one that
 * wraps an inner exception.
 */
using System;

namespace ralvaTra.Patient.Data.Exceptions
{
    public class DbUpgradeException : Exception
    {
        public DbUpgradeException() { }
        public DbUpgradeException(string message, Exception inner) : base (message, inner) {}

    }
}
