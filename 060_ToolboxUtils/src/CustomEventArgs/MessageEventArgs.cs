/*
 * Event data carrying one plain message string, fixed at construction.
 */
using System;

namespace Toolbox.Utils.CustomEventArgs
{
    public class MessageEventArgs: EventArgs
    {
        public string Message
        {
            get;private set;
        }

        public MessageEventArgs(string message)
        {
            Message = message;
        }

    }
}
