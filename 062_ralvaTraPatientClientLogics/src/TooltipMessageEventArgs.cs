/*
 * Event data carrying one message string, set by the constructor and read-only to outside code.
 */
using System;

namespace ralvaTra.Patient.Client.Logics
{
    public class TooltipMessageEventArgs : EventArgs
    {
        public String Message { get; private set; }

        public TooltipMessageEventArgs(string message) {
            this.Message = message;            
        }

       }
}
