/*
 * Exception type carrying an optional message, for use when an activation is found invalid.
 */
using System;

namespace ralvaTra.Server.Logics.Common
{
    public class InvalidActivationException : Exception
    {
        public InvalidActivationException()
        {
        }

        public InvalidActivationException(string message):base(message)
        {
        }
    }
}
