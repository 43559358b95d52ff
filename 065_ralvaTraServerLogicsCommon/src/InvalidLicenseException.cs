/*
 * Exception type for an invalid license, always built with a message.
 */
using System;

namespace ralvaTra.Server.Logics.Common
{
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string message):base(message)
        {
        }
    }
}
