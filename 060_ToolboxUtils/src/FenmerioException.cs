/*
 * An exception type offering the three standard constructors, each passing its arguments unchanged
 * to Exception; it adds no members of its own.
 */
using System;

namespace Toolbox.Utils
{
    public class FenmerioException : Exception
    {
        public FenmerioException()
            : base()
        {
        }

        public FenmerioException(string message)
            : base(message)
        {
        }

        public FenmerioException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
