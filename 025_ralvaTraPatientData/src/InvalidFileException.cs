/*
 * Exception that carries only a message.
 */
namespace ralvaTra.Patient.Data
{
    using System;

    public class InvalidFileException : Exception
    {
        public InvalidFileException(string msg): base(msg){}
    }
}
