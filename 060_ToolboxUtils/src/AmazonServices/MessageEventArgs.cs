/*
 * Event data carrying one text message; the private setter fixes it at construction.
 */
using System;

namespace Toolbox.Utils.AmazonServices
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public MessageEventArgs(string msg)
        {
            Message = msg;
        }
    }
}
