/*
 * Trace listener that forwards Write and WriteLine to a wrapped event log listener. It drops null
 * or empty messages and cuts longer ones to MaxEventLogStringLength characters.
 */
using System.Diagnostics;

namespace ralvaTra.Patient.Data
{
    public class EventLogTraceListenerWrapper : TraceListener
    {
        /// <summary>
        /// Public and static, so changing it affects every wrapper instance; with the default, a
        /// 45000-character message is cut to its first 30000 characters.
        /// </summary>
        public static int MaxEventLogStringLength = 30000;

        public EventLogTraceListenerWrapper(EventLogTraceListener listener) {
            Listener = listener;
        }

        public EventLogTraceListener Listener { get; private set; }

        public override void Write(string message) {
            if (string.IsNullOrEmpty(message)) {
                return;
            }

            if (message.Length > MaxEventLogStringLength) {
                message = message.Substring(0, MaxEventLogStringLength);
            }

            Listener.Write(message);
        }

        public override void WriteLine(string message) {
            if (string.IsNullOrEmpty(message)) {
                return;
            }

            if (message.Length > MaxEventLogStringLength) {
                message = message.Substring(0, MaxEventLogStringLength);
            }

            Listener.WriteLine(message);
        }
    }
}
