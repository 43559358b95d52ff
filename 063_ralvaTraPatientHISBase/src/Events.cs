/*
 * Groups the EventArgs types that carry HL7 message data between components: parse errors,
 * outgoing text with its target server, received replies, and patient, test and person structures.
 * The classes only hold values; nothing here raises events or checks what is stored. In the shown
 * code, ParseMessage raises MessageErrorEvent with MessagesErrorArgs when a message type is
 * unsupported or a required segment is missing.
 */
using System;


namespace ralvaTra.Patient.HISBase
{
    public class Events
    {
        public class MessagesErrorArgs : EventArgs
        {
            public Enumerates.MessageErrorType MessageErrorType { get; set; }
            public string MessageControlId { get; set; }
            public bool IsOutMessage { get; set; }
            public string Description { get; set; }

            /// <summary>
            /// Arguments come in a different order from the property declarations: error type,
            /// control id, direction flag, then description. ParseMessage passes its own
            /// MessageControlId and IsOutMessage here, with a description built from the header's
            /// message type.
            /// </summary>
            public MessagesErrorArgs(Enumerates.MessageErrorType etype, string messageControlId, bool outMessage, string desc)
            {
                MessageErrorType = etype;
                IsOutMessage = outMessage;
                MessageControlId = messageControlId;
                Description = desc;
            }
        }

        public class MessageToSendArgs : EventArgs
        {
            private string _messageToSend;

            public MessageToSendArgs(string message, string hL7server)
            {
                MessageToSend = message;
                HL7Server = hL7server;
            }

            public string MessageToSend
            {
                get { return _messageToSend; }
                set { _messageToSend = value; }
            }

            public string HL7Server { get; set; }
        }

        public class MessageReceivedArgs : EventArgs
        {
            private string _ReturnMessage;

            /// <summary>
            /// The full constructor sets only the reply text, control id and acknowledgement flag;
            /// MessageTypeId and OutMessage keep their defaults until assigned separately.
            /// </summary>
            public MessageReceivedArgs(string returnMessage, string messageControlId, bool isAckMessage)
            {
                ReturnMessage = returnMessage;
                MessageControlId = messageControlId;
                IsAckMessage = isAckMessage;
            }

            /// <summary>
            /// Leaves every property at its default (null strings, false, and the enum's zero
            /// value) for callers that fill it in afterwards.
            /// </summary>
            public MessageReceivedArgs()
                : base()
            {
            }

            public string ReturnMessage
            {
                get { return _ReturnMessage; }
                set { _ReturnMessage = value; }
            }

            public string MessageControlId { get; set; }

            public bool IsAckMessage { get; set; }

            public Enumerates.MessageType0076 MessageTypeId { get; set; }

            public string OutMessage { get; set; }
        }

        public class HL7EventArgs : EventArgs
        {
            private Structures.stPatient _patient;
            private Structures.stPersonId _fenvezaUser;
            private Structures.stTest _test;
            private Structures.stHL7Specific _hL7Specific;

            public Structures.stPersonId FENVEZAUser
            {
                get { return _fenvezaUser; }
                set { _fenvezaUser = value; }
            }

            public Structures.stHL7Specific HL7Specific
            {
                get { return _hL7Specific; }
                set { _hL7Specific = value; }
            }

            public Structures.stTest Test
            {
                get { return _test; }
                set { _test = value; }
            }

            public Structures.stPatient Patient
            {
                get { return _patient; }
                set { _patient = value; }
            }
        }
    }
}
