/*
 * Carries a balloon notification raised by ClientLogics. The three-argument form builds a full
 * message with a title and type. The message-only form sets UpdateMessageOnly so receivers can
 * replace just the text of a balloon already shown, as the shutdown countdown does.
 */
using System;

namespace ralvaTra.Patient.Client.Logics
{
    public class BalloonMessageEventArgs : EventArgs
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public ClientLogicsMessageType MessageType { get; private set; }
        public bool UpdateMessageOnly { get; private set; }

        public BalloonMessageEventArgs(string title, string message, ClientLogicsMessageType messageType)
        {
            Title = title;
            Message = message;
            MessageType = messageType;
            UpdateMessageOnly = false;
        }

        public BalloonMessageEventArgs(string message)
        {
            // Title stays null and MessageType keeps its default value in this form.
            Message = message;
            UpdateMessageOnly = true;
        }
    }
}
