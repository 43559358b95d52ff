using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using ralvaTra.Patient.Data ;
using ralvaTra.Patient.Data.HL7;
using System.Data.Objects ;

namespace ralvaTra.Patient.HISBase
{
    /// <summary>
    ///  This is the object used to store all logs in the Database. No need to call
    ///  this object directly since the message parser already calls it
    /// </summary>
    public class DataHelper
    {

        private MALinkEntities DataContext 
        { 
            get 
            {
                return HL7Context.NewContext ;
            }
        }

        private long _lastMessageLogId ;  // Keeps track of the last logged message id
        
        /// <summary>
        /// Misc table Query. There are few configuration options stored in the misc table (InBoundAppplication, etc)
        /// </summary>
        /// <param name="miscType"></param>
        /// <returns></returns>
        public Misc GetMisc(Guid miscType)
        {
            try 
            {

                // Returns null both when the misc id is absent and when the query fails.
                return DataContext.Miscs.FirstOrDefault(       u => 
                                                            u.MiscId == miscType
                                                        ) ;
            }
            catch ( Exception exc ) 
            {
                ExceptionManager.StoreException(exc);
                return null;
            }
        }
        /// <summary>
        /// Add a Segment to the Log. Segment by itself has no information.
        /// </summary>
        /// <param name="segmentType">MSH, PR1, PID, etc</param>
        /// <returns>true if successful. Failure means the segment is not recognized</returns>
        public bool AddSegmentLog(string segmentType)
        {
            try
            {
                // Log the segmentType. If we don't have the segment type recorded, abort.
                SegmentLog slog = new SegmentLog();
                // GetSegmentTypeId returns -1 for an unknown segment type or a failed lookup. In
                // both cases nothing is added.
                slog.SegmentTypeId = GetSegmentTypeId(segmentType);
                if (slog.SegmentTypeId == -1) return false;
                // The segment is tied to the message log that is expected to come next: highest
                // existing id + 1. On an empty table this gives 1, and if the id lookup failed
                // (-1) it gives 0.
                slog.MessageLogId = this._LastMessageLogId + 1 ;
                LogState.AddSegmentLog(slog);

                return true;
            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
                return false;
            }
        }


        /// <summary>
        /// Queries the database on every read. It returns 0 when there are no message logs and -1
        /// when the query fails.
        /// </summary>
        private long _LastMessageLogId
        {
            get
            {
                try
                {
                    // Find the last message log id in the database.
                    List<MessageLog> mlogs = DataContext.MessageLogs.OrderByDescending(item => item.MessageLogId).ToList();
                    if (mlogs.Count() == 0)
                    {
                        return 0;
                    }
                    _lastMessageLogId = mlogs[0].MessageLogId;
                    return _lastMessageLogId;
                }
                catch ( Exception exc )
                {
                    ExceptionManager.StoreException(exc);
                    return -1 ; 
                }

            }
        }


        /// <summary>
        /// Add a Component to the Log. Specific field of a Segment
        /// </summary>
        public void AddComponentLog(string segmentType, string value, CompositeContainer cc)
        {
            try
            {

                SubComponentLog sLog = new SubComponentLog();
                //Get the type of segment
                int segmentTypeId = GetSegmentTypeId(segmentType);
                //Position in LogState of the segment being parsed (the last of its type); LogState.SaveMessage swaps it for that segment's saved id
                sLog.SegmentLogId = LogState.SegmentLogs.IndexOf(LogState.SegmentLogs.Last(u => u.SegmentTypeId == segmentTypeId)) ;
                
                sLog.ComponentTypeId = cc.ComponentTypeId;
                sLog.Value = value;
                GetComponentType(sLog.ComponentTypeId);


                // Indexes are stored one higher than the container's, so ChildIndex 2 is stored as
                // 3. A ChildIndex of 0 or 1 is stored as -1.
                sLog.ChildIndex = cc.ChildIndex + 1;
                if (cc.ChildIndex <= 1)
                {
                    sLog.ChildIndex = -1;
                }
                sLog.GrandChildIndex = cc.GrandChildIndex + 1;
                sLog.ParentIndex = cc.ParentIndex + 1;

                // Single throws if the component type is missing. In that case the exception is
                // stored and nothing is logged.
                sLog.MainCompositeId = DataContext.ComponentTypes.Where(u => u.ComponentTypeId == cc.ComponentTypeId).Single().CompositeId;
                sLog.LastCompositeId = cc.LastCompositeId;
                sLog.CompositeLevel = -1;

                // The lookups above still run for an empty or null value, but such a value is
                // never logged.
                if (string.IsNullOrEmpty(sLog.Value))
                {
                    return;
                }

                LogState.AddSubComponentLog(sLog);
            }
            catch ( Exception exc ) 
            {
                ExceptionManager.StoreException(exc);
            }
        }
            

        /// <summary>
        /// Get a ComponentType object from its id
        /// </summary>
        /// <param name="componentTypeId"></param>
        /// <returns></returns>
        public ComponentType GetComponentType(int componentTypeId)
        {
            try 
            {
                return DataContext.ComponentTypes.Where(item => 
                                                                item.ComponentTypeId == componentTypeId).Single() ;
            }
            catch (Exception exc ) 
            {
                ExceptionManager.StoreException(exc);
                return null;
            }
        }

        /// <summary>
        /// Return the Component ID. Needed in case a component has Multiple Occurrence. 
        /// We distinguish the component by its segment type and componentindex within the segment
        /// </summary>
        /// <param name="segmentType"></param>
        /// <param name="componentIndex"></param>
        /// <returns></returns>
        public int GetComponentTypeId(string segmentType, int componentIndex) {
            try 
            {
                // Convert from string to integer
                int segmentTypeId = GetSegmentTypeId(segmentType);

                // Get a list of components related to the segment, ordering the resulting list by componentTypeId ASC . 
                List<ComponentType> lct = (
                                            from item 
                                            in DataContext.ComponentTypes
                                            where item.SegmentTypeId == segmentTypeId 
                                            orderby item.ComponentTypeId 
                                            select item
                ).ToList()  ;

                //return the single value for the component based on the componentindex (1, 2, 3...) 
                return lct[componentIndex].ComponentTypeId;
            }
            catch (Exception exc ) 
            {
                ExceptionManager.StoreException(exc);
                return -1;
            }
        }


        public string GetDefTableAttribute(int ComponentTypeId, int defIndex)
        {
            try 
            {
                // Get the particular componentType
                ComponentType compo = (from item 
                                       in DataContext.ComponentTypes
                                       where item.ComponentTypeId == ComponentTypeId 
                                       select item).First() ;


                // Using Component.DefTableId, we get the corresponding defTables based on the defIndex
                return (
                        from item in DataContext.DefTables
                        where item.DefTableId == compo.DefTableId
                        select item
                        ).ToList()[defIndex].AttributeValue ;
            }
            catch (Exception exc ) 
            {
                ExceptionManager.StoreException(exc);
                return "";
            }
        }


        /// <summary>
        /// Packs three indexes into one id, for example component 3, sub 2 and subsub 5 give 30000
        /// + 200 + 5 = 30205. Ids stay distinct only while subIndex and subsubIndex are each from 0
        /// to 99.
        /// </summary>
        private int _CalcSubComponentId(int componentIndex, int subIndex, int subsubIndex)
        {
            try
            {
                return 10000 * componentIndex + 100 * subIndex + subsubIndex;
            }
            catch ( Exception exc ) 
            {
                ExceptionManager.StoreException(exc);
                return -1;
            }
        }

        /// <summary>
        /// Get a SegmentType ID based on its string name. i.e. MSH
        /// </summary>
        /// <param name="strsegmentType"></param>
        /// <returns></returns>
        public int GetSegmentTypeId(string strsegmentType)
        {
            try
            {
                List<SegmentType> segtype = new List<SegmentType>();
                // Loads every segment type into memory and compares names exactly, case included.
                // An unknown name gives -1, and with duplicate names the first one wins.
                segtype = (
                            from item 
                            in DataContext.SegmentTypes.ToList()
                            where item.Name == strsegmentType 
                            select item
                            ).ToList();
                if (segtype.Count ==0)
                {
                    return -1;
                }
                return segtype[0].SegmentTypeId;
            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
                return -1;
            }
        }
       
        /// <summary>
        /// We map the message types types to segment types in the database. MessageTypeId should be a valid index on the db.
        /// </summary>
        /// <param name="MessageTypeId"></param>
        /// <returns></returns>
        public List<MessageToSegment> GetSegmentFromMessageTypeId(int MessageTypeId)
        {
            try
            {
                return (from item
                            in DataContext.MessageToSegments
                        where item.MessageTypeId == MessageTypeId
                        select item).ToList();
            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
                return null;
            }
        }

        /// <summary>
        /// Get the Redeable name string based on a Id
        /// </summary>
        /// <param name="segmentTypeId"></param>
        /// <returns></returns>
        public string GetSegmentType(int segmentTypeId)
        {
            try
            {
                return DataContext.SegmentTypes.Where(item => item.SegmentTypeId == segmentTypeId).Single().Name;
            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
                return "";
            }
        }

        /// <summary>
        /// Get the Segment ID based on the Id to the Component. This is used to position the GUI in a component
        /// </summary>
        /// <param name="componentTypeId"></param>
        /// <returns></returns>
        public int GetSegmentTypeIdFromComponentId(int componentTypeId)
        {
            try
            {
                return DataContext.ComponentTypes.Where(item => item.ComponentTypeId == componentTypeId).Single().SegmentTypeId;
            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
                return -1;
            }
        }

        /// <summary>
        /// Event fired when the engine wants to send a local message.
        /// </summary>
        public event EventHandler<Events.HL7EventArgs>  LocalMessageRequest;



        /// <summary>
        /// Adds a OutMessage to be Any Application.
        /// </summary>
        /// <param name="outmessage"></param>
        public void AddMessageOut(OutMessage outmessage)
        {
            try
            {
                lock ( _lockAddOutMessage )
                { 
                    using (var data = DataContext  )
                    {
                        data.OutMessages.AddObject(outmessage);
                        
                        
                        data.SaveChanges();
                    }
                }

            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
            }
        }        

        /// <summary>
        /// Get a array of outMessages that have not been suspended
        /// Suspended Messages are those that the Server defer because it cannot connect to the destination due to EXCEPTION.        
        /// </summary>
        /// <returns>Array of outmessages to send</returns>
        public OutMessage[] GetOutMessagesToSend()
        {
            try
            {
                
                // Any failure is stored and gives an empty array, never null.
                return DataContext.OutMessages.Where(u => ( ( bool)u.Suspended == false )).ToArray() ;
            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
            }

            return new OutMessage[0];
        }


        /// <summary>
        /// Get a array of MessageLog objects that need to send an ACK back
        /// </summary>
        /// <returns>Array of MessageLogs that need to send an ACK back</returns>
        public MessageLog[] GetReciveAckMessagesToSend()
        {

            try
            {
                // Any failure gives an empty array, and the exception is not stored.
                return DataContext.MessageLogs.Where(u => ((bool)u.TrySendAck == true )).ToArray();
            }
            catch
            {
            }

            return  new MessageLog[0];
        }


        /// <summary>
        /// Get a list of IP Addresses, Ports, Message types from the HL7Server table
        /// </summary>
        /// <returns></returns>
        public HL7Server[] GetHL7Servers()
        {
            try
            {
                return DataContext.HL7Server.ToArray();
            }
            catch
            {
            }

            return  new HL7Server[0];
        }


        /// <summary>
        /// Add a KnowMessageError object from the possible know message errors list
        /// </summary>
        /// <param name="etype"></param>
        /// <param name="messageControlId"></param>
        /// <param name="outMessage"></param>
        public void AddKnowMessageError(Enumerates.MessageErrorType etype, string messageControlId, bool outMessage)
        {
            lock (_lockAddError)
            {
                try
                {
                    using (MALinkEntities dcn = DataContext)
                    {
                        Guid errorId = Constants.GetErrorType(etype);
                        // Finds an OutMessage or a MessageLog depending on outMessage. Both carry
                        // an ErrorTypeId, so reflection sets it on either one. When no message
                        // matches, os is null, GetType throws and nothing is saved.
                        object os = _GetMessage(dcn, messageControlId, outMessage);
                        Type t = os.GetType();
                        t.InvokeMember("ErrorTypeId", BindingFlags.SetProperty, null, os, new object[] { errorId });
                        dcn.SaveChanges();
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.StoreException(exc);
                }
            }
        }

        /// <summary>
        /// Returns null both when no message matches and when several match, because the exception
        /// from SingleOrDefault is caught here.
        /// </summary>
        private object _GetMessage(MALinkEntities data, string messageControlId, bool outMessage)
        {
            try
            {
                object os;
                if (outMessage)
                {
                    os = data.OutMessages.SingleOrDefault(u => u.MessageControlId == messageControlId);
                }
                else
                {
                    os = data.MessageLogs.SingleOrDefault(u => u.MessageControlId == messageControlId);
                }

                return os;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }
        }


        /// <summary>
        /// Shared by MessageSuccessful and AddReceiveAckMessage.
        /// </summary>
        private static object _lockReceiveMessage = new object();

        /// <summary>
        /// Suspend sending messages
        /// </summary>
        /// <param name="messageControlId"></param>
        /// <param name="outMessage"></param>
        public void SuspendMessage(string messageControlId, bool outMessage)
        {
            lock (_lockSuspendMessage)
            {
                try
                {

                    using (MALinkEntities dcn = DataContext)
                    {
                        object os = _GetMessage(dcn, messageControlId, outMessage);

                        // For outgoing messages, suspending stops them being picked by
                        // GetOutMessagesToSend. For received messages, it stops further ACK
                        // attempts instead.
                        if (outMessage)
                        {
                            (os as OutMessage).Suspended = true;
                        }
                        else
                        {
                            (os as MessageLog).TrySendAck = false;
                        }

                        dcn.SaveChanges();
                    }

                }
                catch (Exception exc)
                {
                    ExceptionManager.StoreException(exc);
                }
            }
        }


        /// <summary>
        /// Update the number of retires and suspend
        /// </summary>
        /// <param name="messageControlId">messageControlId</param>
        /// <param name="outMessage">outMessage</param>
        /// <param name="suspend">suspend</param>
        public void UpDateNumberOfRetries(string messageControlId, bool outMessage, out bool suspend)
        {
            lock (_lockUpdateRetries)
            {
                try
                {

                    using (MALinkEntities dcn = DataContext)
                    {
                        // The NumberOfRetries misc value must exist and hold an integer. Otherwise
                        // the exception is stored and suspend comes back false.
                        int maxRetries = int.Parse( dcn.Miscs.SingleOrDefault(u => u.MiscId == MiscDefines.NumberOfRetries).Value);
                        int retries = 0;
                        if (outMessage)
                        {
                            OutMessage os = dcn.OutMessages.SingleOrDefault(u => u.MessageControlId == messageControlId);

                            // A null retry count stays null after adding 1, and .Value then
                            // throws, so suspend is false.
                            os.NumerOfRetries = os.NumerOfRetries + 1;
                            retries = os.NumerOfRetries.Value;
                        }
                        else
                        {
                            MessageLog os  = dcn.MessageLogs.SingleOrDefault(u => u.MessageControlId == messageControlId);

                            os.NumerOfRetries = os.NumerOfRetries + 1;
                            retries = os.NumerOfRetries.Value;

                        }

                        dcn.SaveChanges();

                        // With a limit of 3, the first two calls leave suspend false and the third
                        // sets it true. The count is saved before the comparison, so it grows even
                        // past the limit.
                        suspend = retries >= maxRetries;
                    }

                }
                catch (Exception exc)
                {
                    suspend = false;
                    ExceptionManager.StoreException(exc);
                }
            }

        }

        /// <summary>
        /// Message successfully sent
        /// </summary>
        public void MessageSuccessful(string messageConrolId, bool outMessage, int messageType, string externalServer)
        {
            lock (_lockReceiveMessage)
            {
                try
                {

                    _MessageSuccessful(messageConrolId, outMessage, messageType, externalServer);
                }
                catch (Exception exc)
                {
                    ExceptionManager.StoreException(exc);
                }
            }
        }


        /// <summary>
        /// We call thid object whenever a message is successfully sent out.
        /// We want to keep track of Sucessfully incoming and outgoing, be they synchornous or not. 
        /// Even when we send a ACK in response to another message. 
        /// </summary>
        /// <param name="messageConrolId"></param>
        /// <param name="outMessage"></param>
        /// <param name="messageType"></param>
        /// <param name="externalServer"></param>
        private void _MessageSuccessful(string messageConrolId, bool outMessage, int messageType, string externalServer)
        {
            using (MALinkEntities dcn = DataContext)
            {
                SuccessMessageLog ms = new SuccessMessageLog();
                ms.DateInserted = DateTime.Now;
                ms.MessageControlId = messageConrolId;
                ms.OutGoing = outMessage;
                ms.MessageType = messageType;
                ms.ExternalServer = externalServer;
                dcn.SuccessMessageLogs.AddObject(ms);
                dcn.SaveChanges();
            }
        }


        /// <summary>
        /// Try to Delete OutMessagr from de DataBase.
        /// This is done when we receive a ACK notification the message sent out
        /// </summary>
        /// <param name="messageControlId"></param>
        public void TryDeleteOutMessage(string messageControlId)
        {
            using (MALinkEntities dcn = DataContext)
            {
                // The message is only looked up. Nothing is deleted or saved here.
                OutMessage ms = dcn.OutMessages.SingleOrDefault(u => u.MessageControlId == messageControlId);
            }
        }


        /// <summary>
        /// Once a outMessage has been sent, update the database with the ACK message. 
        /// Used to double check connection
        /// </summary>
        /// <param name="ackMessage"></param>
        /// <param name="messageControlId"></param>
        /// <param name="ackCode"></param>
        public void AddSendAckMessage(string ackMessage, string messageControlId, string ackCode)
        {
            try
            {
                using (MALinkEntities dcn = DataContext)
                {
                    // An unknown control id leaves the database unchanged. The ack code is kept in
                    // ErrorDescription.
                    OutMessage os = dcn.OutMessages.SingleOrDefault(u => u.MessageControlId == messageControlId);

                    if (os != null)
                    {
                        os.AckMessage = ackMessage;
                        os.ErrorDescription = ackCode;
                        dcn.SaveChanges();
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
            }
        }


        /// <summary>
        /// When receiving a ACK response to an outgoing message, update the datbase. 
        /// </summary>
        /// <param name="ackMessage"></param>
        /// <param name="messageControlId"></param>
        /// <param name="successSending"></param>
        /// <param name="parser"></param>
        public void AddReceiveAckMessage(string ackMessage, string messageControlId, bool successSending, ParseMessage parser)
        {
            // Shares its lock with MessageSuccessful, so ACK updates and success entries never
            // interleave. _MessageSuccessful is called directly inside the lock because it takes
            // no lock of its own.
            lock (_lockReceiveMessage)
            {
                try
                {

                    using (MALinkEntities dcn = DataContext)
                    {
                        MessageLog os = null;
                        // SingleOrDefault throws when several logs share a control id. In that
                        // case the first match is used instead.
                        try
                        {
                            os = dcn.MessageLogs.SingleOrDefault(u => u.MessageControlId == messageControlId);
                        }
                        catch (Exception exc)
                        {
                            ExceptionManager.StoreException(exc);
                            os = dcn.MessageLogs.FirstOrDefault(u => u.MessageControlId == messageControlId);
                        }

                        if (os == null)
                        {
                            return;
                        }
                        os.AckMessage = ackMessage;

                        // On success the ACK is no longer resent and the retry count goes back to
                        // 0. On failure the log is flagged for resending and the count is set to
                        // 1, not increased.
                        if (successSending)
                        {
                            // Stop sending ACK back
                            os.TrySendAck = false;
                            os.NumerOfRetries = 0;
                        }
                        else
                        {
                            // Try to send back the ACK and increase the count by 1
                            os.TrySendAck = true;
                            os.NumerOfRetries = 1;
                        }

                        dcn.SaveChanges();

                        // The success entry is written only after the ACK state is saved. It uses
                        // the parser's control id and is recorded as incoming (OutGoing = false).
                        if (successSending)
                        {
                            _MessageSuccessful(parser.MessageControlId, false, (int)parser.MessageType,
                                parser.ExternalServer);

                        }
                    }

                }
                catch (Exception exc)
                {
                    ExceptionManager.StoreException(exc);
                }
            }
        }




        /// <summary>
        /// Get the default (empty) values of all the SimpleFields, to reset the view
        /// </summary>
        /// <returns>An array with the (empty) value of all simpleFields
        /// Note that each simpleField type has a unique index, which sereves too as a index in the arrya</returns>
        public string[] GetDefaultSimpleFieldValues()
        {
            int index = 0;
            // Slots are filled with each field's Name in the order the query returns the rows, not
            // by SimpleFieldId.
            SimpleField[] values = DataContext.SimpleFields.ToArray();

            string[] vals = new string[values.Count()];
            foreach (SimpleField sf in values)
            {
                vals[index] = sf.Name;
                index++;
            }

            return vals;
        }

        /// <summary>
        /// Parse a Date in HIS format to a normal date structured (MM/DD/YYYY)
        /// </summary>
        public DateTime ParseHISDateTime(string dateTime)
        {
            // 1753-01-01 is the lowest value a SQL Server datetime column accepts. It stands for
            // "no date" on empty or null input.
            DateTime dateApp = new DateTime(1753, 1, 1);
            if (string.IsNullOrEmpty(dateTime))
            {
                return dateApp;
            }

            // Input must be exactly 12 digits in the form yyyyMMddHHmm, so "201403051230" gives 5
            // March 2014 12:30. Any other form throws FormatException to the caller, because
            // nothing is caught here.
            dateApp = DateTime.ParseExact(dateTime, "yyyyMMddHHmm", null);
            return dateApp;
        }

        /// <summary>
        /// Get the next message control id, based on the highest OutMessage id
        /// </summary>
        /// <returns></returns>
        public string GetMessgeControlIdFromOutMessage()
        {
            // The next control id is the highest MessageId + 1, as text. With ids up to 41 it
            // returns "41" + 1 = "42", and on an empty table it returns "0".
            if (HL7Context.CurrentContext.OutMessages.Count() > 0)
            {
                OutMessage[] om = HL7Context.CurrentContext.OutMessages.OrderByDescending(u => u.MessageId).ToArray();

                if (om[0] != null)
                {
                    return (om[0].MessageId + 1).ToString();
                }
            }
            return "0";
        }




        /// <summary>
        /// We want to delete the log associated with a particular message from Database
        /// We always deletes the useless log, we asume we loaded it.
        /// </summary>
        /// <param name="messageLogId"></param>
        public void RemoveFromMessageFromMessageLog(long messageLogId)
        {
            try
            {
                using (MALinkEntities dcn = DataContext)
                {
                    // Deletes children before parents: sub component logs, then segment logs, then
                    // the message log. A single SaveChanges applies all of it together. If the
                    // message log does not exist, DeleteObject throws and nothing is removed.
                    MessageLog mlog = dcn.MessageLogs.SingleOrDefault(u => u.MessageLogId == messageLogId);

                    SegmentLog[] slogs = dcn.SegmentLogs.Where(u => u.MessageLogId == messageLogId).ToArray();
                    for (int i = slogs.Count() - 1; i >= 0; i--)
                    {
                        SegmentLog slog = slogs[i];


                        if (dcn.SubComponentLogs.Where(u => u.SegmentLogId == slog.SegmentLogId).Count() > 0)
                        {
                            SubComponentLog[] componentLog = (dcn.SubComponentLogs.Where(u => u.SegmentLogId == slog.SegmentLogId)).ToArray();
                            for (int j = componentLog.Count() - 1; j >= 0; j--)
                            {
                                SubComponentLog comp = componentLog[j];

                                dcn.SubComponentLogs.DeleteObject(comp);
                            }
                        }

                        dcn.SegmentLogs.DeleteObject(slog);
                    }

                    dcn.MessageLogs.DeleteObject(mlog);

                    dcn.SaveChanges();
                }
            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
            }
        }


        /// <summary>
        /// Static, so only one PopulateReceivedMessage runs at a time across all instances.
        /// </summary>
        private static object _lockPopulateReceive = new object();
        /// <summary>
        /// Return the last log in the database, in terms of HIS simple fields (Id, LastName, FirstName, Exam, etc)
        /// </summary>
        public Int64 PopulateReceivedMessage(string receivedMessage, out Extensions.HISReportFieldsInfo reportInfo)
        {
            lock ( _lockPopulateReceive)
            {
                try
                {
                    // Returns -1 with a null reportInfo when there are no logs. On any exception
                    // it returns -1 with an empty HISReportFieldsInfo instead.
                    if (DataContext.MessageLogs.Count() == 0)
                    {
                        reportInfo=null;
                        return -1;
                    }
                    // Get the last message log in the database
                    MessageLog x = DataContext.MessageLogs.OrderBy(u => u.MessageLogId).ToList().Last();

                    bool bIn = true;
                    reportInfo = _PopulateMainfromLog(x, bIn);

                    // ADT messages are given the current time as the exam start.
                    if ( reportInfo.MessageTypeId == "ADT" )
                    {
                        reportInfo.ExamStartTime = System.DateTime.Now.ToString() ;
                    }                

                    return x.MessageLogId;

                }
                catch (Exception exc)
                {
                    ExceptionManager.StoreException(exc);
                    reportInfo = new Extensions.HISReportFieldsInfo();
                    return -1;
                }
            }
        }

        /// <summary>
        /// The result array has one slot per HISReportFieldsInfo property and is indexed by
        /// SimpleFieldId. Each matching SimpleFieldId must therefore be lower than the property
        /// count. Slots with no matching field or with a null value stay null.
        /// </summary>
        public string[] HISReportFieldsInfoToSimpleArray(Extensions.HISReportFieldsInfo reportFieldsInfo)
        {
            PropertyInfo[] pos = reportFieldsInfo.GetType().GetProperties();

            string[] sfieldvals = new string[pos.Count()];

            SimpleField[] simpleFields = DataContext.SimpleFields.ToArray();

            foreach (PropertyInfo item in pos)
            {                            
                // SingleOrDefault throws if two simple fields share a name.
                SimpleField sfield = simpleFields.SingleOrDefault(u => u.Name == item.Name);

                if (sfield != null)
                {
                    object val = item.GetValue(reportFieldsInfo, null);

                    if (val != null)
                    {
                        sfieldvals[sfield.SimpleFieldId] = val.ToString();
                    }
                }
            }

            return sfieldvals;
        }

        /// <summary>
        /// Give a MessageLog objet, and Incoming boolean, it returns a ReportFieldsInfo.
        /// For the moment this is completed hardcoded here
        /// </summary>
        /// <param name="mlog"></param>
        /// <param name="Incoming"></param>
        /// <returns></returns>
        private Extensions.HISReportFieldsInfo _PopulateMainfromLog(MessageLog mlog, bool Incoming)
        {
            // Always reads the highest MessageLogId, not mlog's own id. It uses mlog only for the
            // message type and control id.
            try
            {
                // Get the last message log id
                long lastMessageLogId = DataContext.MessageLogs.OrderByDescending(u => u.MessageLogId).First().MessageLogId;


                // Get all the LogToSimple view, with simple fields populated. This contains all the main information.

                List<LogToSimpleView> lts =
                  DataContext.LogToSimpleViews.Where(l => l.MessageLogId == lastMessageLogId)
                  .Where(u => u.Incoming == Incoming).ToList();
                // SimpleFieldId values must be below 58, or the assignment throws and the whole
                // method returns null.
                string[] s3 = new string[58];

                Extensions.HISReportFieldsInfo reportFieldInfo =  new Extensions.HISReportFieldsInfo();
                foreach (LogToSimpleView lsts in lts)
                {
                    // Reflection does not allow nameless reference so change them and try again
                    string sfield = lsts.SimpleField;
                    if (sfield == "Id")
                    {
                        sfield = "PatientId";

                    }
                    if (sfield == "GenderMale")
                    {
                        sfield = "Gender";
                    }

                    if (sfield == "ExamSimpleId")
                    {
                        sfield = "ExamId";
                    }
                    _SetValue(sfield, lsts.Value, reportFieldInfo);

                    s3[lsts.SimpleFieldId] = lsts.Value;
                }

                reportFieldInfo.MessageTypeId = DataContext.MessageTypes.Where(u => u.MessageTypeId == mlog.MessageTypeId).Single().Name;
                // The control id reported is the message log's database id, not the HL7 control
                // id.
                reportFieldInfo.MessageControlId = mlog.MessageLogId.ToString();

                return reportFieldInfo;


            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
                return null;
            }
        }




        private void _SetValue(string property, string value, object to)
        {
          PropertyInfo[] pis = to.GetType().GetProperties();
          PropertyInfo pi = _FindProperty(pis, property);
          if (pi != null && pi.CanWrite)
          {
            pi.SetValue(to, value, null);
          }
        }
    
        private PropertyInfo _FindProperty(PropertyInfo[] properties, string name)
        {
          foreach (PropertyInfo pi in properties)
          {
            if (pi.Name == name)
            {
              return pi;
            }
          }
          return null;
        }
    
        private void _PopulatePatient(Data.HL7.Interfaces.ISRPatient Isrp)
        {
            try
            {
                using (MALinkEntities dcn = DataContext)
                {
                    // Create the equivalent SRPatient object
                    SRPatient srp = _PopulatePatientFromInterface(Isrp);

                    // Replaces any stored patient with the same PatientID. The delete and the add
                    // are saved in one SaveChanges. When no patient exists, or several do, Single
                    // throws, and the catch lets the add go ahead.
                    try
                    {
                        SRPatient s = dcn.SRPatients.Where(u => u.PatientID == srp.PatientID).Single();
                        dcn.SRPatients.DeleteObject(s);

                    }
                    catch
                    {
                        // If the SRPatient could not be deleted it is because it does not exist in the database. 
                    }

                    // Year 1 is the default DateTime, meaning no birth date was supplied. It is
                    // below the SQL Server datetime range, so 1900-01-01 is stored instead.
                    if (srp.DateOfBirth.Year == 1)
                    {
                        srp.DateOfBirth = new DateTime(1900, 1, 1);
                    }

                    dcn.SRPatients.AddObject(srp);

                    dcn.SaveChanges();
                }
            }
            catch (Exception exc)
            {
                ExceptionManager.StoreException(exc);
            }

        }
        
        /// <summary>
        /// CopyProperties copies the interface's properties onto a new SRPatient. Any failure
        /// returns null.
        /// </summary>
        private SRPatient _PopulatePatientFromInterface(Data.HL7.Interfaces.ISRPatient pat)
        {
            try 
            {
                SRPatient p = new SRPatient();
                Toolbox.Utils.Tools.CopyProperties(pat, p, false);
    
                return p;
            }
            catch ( Exception exc ) 
            {
                ExceptionManager.StoreException(exc);
                return null;
            }
        }
        /// <summary>
        /// These locks are static, so they serialize the writes across every DataHelper instance
        /// and not only within one.
        /// </summary>
        private static object _lockAddOutMessage = new object();
        private static object _lockAddError = new object();
        private static object _lockUpdateRetries = new object();
        private static object _lockSuspendMessage = new object();
    }
}
