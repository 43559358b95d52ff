/*
 * A StringWriter whose string Write and WriteLine overloads store nothing in the writer. Instead,
 * each call raises ConsoleMessageArrived with the text. Every overload funnels into
 * WriteLine(string), so each call produces exactly one event.
 */
using System;
using System.IO;
using Toolbox.Utils.CustomEventArgs;

namespace Toolbox.Utils
{
    public class MessageWriter : StringWriter
    {
        #region Constructors
        public MessageWriter()
            : base()
        {
        }
        #endregion Constructors

        #region EventHandler
        public event EventHandler<MessageEventArgs> ConsoleMessageArrived;
        #endregion EventHandler

        #region Public Method
        public override void Write(string value)
        {
            // Write is handled like WriteLine, so partial writes arrive as separate messages
            // rather than being joined until a newline.
            WriteLine(value);
        }
        public override void Write(string format, params object[] arg)
        {
            WriteLine(string.Format(format, arg));
        }
        public override void WriteLine(string format, params object[] arg)
        {
            WriteLine(string.Format(format, arg));
        }

        public override void WriteLine(string value)
        {
            // Call event
            _SendConsoleMessageArrived(value);
        }
        private void _SendConsoleMessageArrived(string value)
        {
            //// Call event
            if (ConsoleMessageArrived != null)
            {
                // The handlers run synchronously on the writing thread; with no subscribers the
                // text is simply dropped.
                ConsoleMessageArrived(this, new MessageEventArgs(value));
            }
        }
        #endregion Public Method
    }
}
