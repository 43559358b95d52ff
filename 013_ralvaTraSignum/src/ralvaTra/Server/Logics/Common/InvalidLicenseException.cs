/*
 * Exception type whose only constructor requires a message.
 */
using System;


namespace ralvaTra.Server.Logics.Common
{
    public class InvalidLicenseException : Exception
    {

        public InvalidLicenseException(String message)
            : base(message)
        {
          
        }

    }
}
