/*
 * Event data passing one exception to error handlers, set only through the constructor.
 */
using System;

namespace Toolbox.Utils.Interfaces
{
    public class ErrorHandlerEventArgs : EventArgs
    {
        public Exception Exception
        {
            get;
            private set;
        }

        public ErrorHandlerEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
