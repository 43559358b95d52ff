/*
 * Exception type that only passes its message on to the base Exception.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public class UnitsManagerNotInitializedException : Exception
    {
        public UnitsManagerNotInitializedException(string message)
            : base(message)
        { }
    }
}
