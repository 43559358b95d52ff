/*
 * Exception type with no members of its own, apart from two constructors: one with a message and
 * one without.
 */
using System;


namespace ralvaTra.Server.Logics.Common
{
    public class InvalidActivationException : Exception
    {
        public InvalidActivationException()
        {
        }

        public InvalidActivationException(String message)
            : base(message)
        {
          
        }

    }
}
