/*
 * Wraps an exception as event data so handlers can receive the failure.
 */
using System;

namespace SybeTix
{
    public class CommunicationErrorEventArgs : EventArgs
    {

        /// <summary>
        /// Set only by the constructor, so handlers cannot replace it.
        /// </summary>
        public Exception Error { get; private set; }

        public CommunicationErrorEventArgs(Exception e)
        {
            Error = e;
        }
    }


}
