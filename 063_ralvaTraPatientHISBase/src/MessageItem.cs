/*
 * Holds one HL7 message together with either a server id or an IP endpoint, the time the item was
 * created, a failure counter and the message's control id. Both filled constructors build a
 * ParseMessage, which reads the header and runs database lookups, only to copy out
 * MessageControlId.
 */
using System;
using System.Net;

namespace ralvaTra.Patient.HISBase
{
    public class MessageItem
    {
        public string Message { get; set; }
        public DateTime InsertionTime { get; set; }
        public Guid ServerId { get; set; }
        public int FailedSendingCount { get; set; }
        public IPEndPoint EndPoint { get; set; }
        public string MessageControlId { get; set; }

        public MessageItem()
        { 
        }

        public MessageItem(string message, Guid serverId)
        {
            try
            {
                Message = message;
                ServerId = serverId;
                InsertionTime = DateTime.Now;
                FailedSendingCount = 0;
                EndPoint = null;
                ParseMessage pm = new ParseMessage(message);
                MessageControlId = pm.MessageControlId;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
        }

        /// <summary>
        /// This form leaves ServerId as Guid.Empty, while the server-id form leaves EndPoint null.
        /// </summary>
        public MessageItem(string message, IPEndPoint endPoint)
        {
            try
            {
                Message = message;
                ServerId = Guid.Empty;
                InsertionTime = DateTime.Now;
                FailedSendingCount = 0;
                EndPoint = endPoint;
                ParseMessage pm = new ParseMessage(message);
                MessageControlId = pm.MessageControlId;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
        }

    }
}
