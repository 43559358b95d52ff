/*
 * Parses one raw HL7 message. LoadMessage splits the message into segments on Splitters[1],
 * dropping empty ones, and splits the first segment into header fields on Splitters[2]. It then
 * fills the type, event, control id, acknowledgement, direction and peer properties, partly
 * through database lookups. ParseReceivedMessage and TestParseMessage clear LogState, buffer a
 * MessageLog, check required segments, break each later segment into its smallest parts through
 * DataHelper and CompositeHelper, and save with LogState.SaveMessage. LoadMessage must run first,
 * because later steps read the split header. Most methods store exceptions and return false, null
 * or ERR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data.HL7;

namespace ralvaTra.Patient.HISBase
{
    public class ParseMessage
    {
        /// <summary>
        /// Highest Splitters index that _MoreToParse checks when deciding whether a piece can be
        /// split further.
        /// </summary>
        private const int LastSplitterIndex = 5;

        private CompositeHelper _compositeHelper;
        private DataHelper _dataHelper;
        private string[] _segments;
        private string[] _vMSH;
        private string _message;

        /// <summary>
        /// Raised only by _ParseReceivedMessage, for an unsupported message type or a missing
        /// required segment. Handlers must be attached before a parse method is called; the
        /// constructor's LoadMessage raises nothing.
        /// </summary>
        public event EventHandler<Events.MessagesErrorArgs> MessageErrorEvent;

        public string MessageControlId { get; set; }

        public Enumerates.MessageType0076 MessageType { get; set; }

        public Enumerates.EventType0003 EventType { get; set; }

        public bool SendAck { get; set; }

        public bool IsOutMessage { get; set; }

        /// <summary>
        /// Set from the MSA segment, and only for ACK messages; otherwise empty.
        /// </summary>
        public string ReceivedAckCode { get; set; }

        public string ExternalServer { get; set; }

        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// The string properties start empty, so an unparsed or failed instance reports empty
        /// values instead of null. With parseNow false the header is not read, and LoadMessage must
        /// be called before either parse method.
        /// </summary>
        public ParseMessage(string message, bool parseNow = true)
        {
            try
            {
                _dataHelper = new DataHelper();
                _message = message;
                ExternalServer = "";
                ReceivedAckCode = "";
                MessageControlId = "";
                if (parseNow)
                    LoadMessage();
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
        }

        private void _sendErrorMessage(Events.MessagesErrorArgs args)
        {
            if (MessageErrorEvent != null)
                MessageErrorEvent(this, args);
        }

        /// <summary>
        /// Loads all Composite and CompositeToComposite rows once, through a fresh context. On
        /// failure it stores the exception and returns null; the field then stays null, so the next
        /// access tries again.
        /// </summary>
        private CompositeHelper CompositeHelper
        {
            get
            {
                try
                {
                    if (_compositeHelper == null)
                    {
                        var HL7Entities = HL7Context.NewContext;
                        Composite[] lstAllComposites = HL7Entities.Composites.ToArray();
                        CompositeToComposite[] lstAllCompositeCompositesToComposites = HL7Entities.CompositeToComposites.ToArray();
                        _compositeHelper = new CompositeHelper(lstAllComposites, lstAllCompositeCompositesToComposites);
                    }
                    return _compositeHelper;
                }
                catch (Exception ex)
                {
                    ExceptionManager.StoreException(ex);
                    return null;
                }
            }
        }



        private void _PopulateCompositeHelper()
        { 
        }

        /// <summary>
        /// Same steps as ParseReceivedMessage, but the caller chooses the direction, and the log's
        /// SendingApp is replaced by Constants.TestParsingServer. An empty message returns true
        /// with nothing logged.
        /// </summary>
        public bool TestParseMessage(bool incoming)
        {
            try
            {
                if (!string.IsNullOrEmpty(_message))
                {
                    // Clearing first keeps rows buffered by an earlier parse out of this save,
                    // since the buffers are static.
                    LogState.ClearLogs();

                    _ParseReceivedMessage(incoming, true);

                    LogState.SaveMessage();
                }
                return true;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return false;
            }
        }


        public bool ParseReceivedMessage(bool addToLog)
        {
            try
            {
                bool incoming = true;
                if (!string.IsNullOrEmpty(_message))
                {
                    LogState.ClearLogs();

                    // The result here is not checked. A rejected type or a failed segment still
                    // leads to a save and a return of true; false comes only from an exception
                    // escaping, such as a failed save.
                    _ParseReceivedMessage(incoming, false);

                    LogState.SaveMessage();
                }
                return true;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return false;
            }
        }

        /// <summary>
        /// Stops before any segment is parsed when the type is not supported. A missing required
        /// segment is only reported, and parsing goes on.
        /// </summary>
        private bool _ParseReceivedMessage(bool incoming, bool test)
        {
            try
            {
                //Getting the Message log for storing segments and components unparsed

                Enumerates.MessageType0076 mLogId = _BuildMessageLog(_message,incoming,test);

                if (mLogId == Enumerates.MessageType0076.ERR)
                {
                    string desc = "The Message: " + _vMSH[8] + " not supported";
                    var args = new Events.MessagesErrorArgs(Enumerates.MessageErrorType.R_ParsingError, MessageControlId, IsOutMessage, desc);
                    _sendErrorMessage(args);
                    return false;
                }

                if (!_DoSegmentsMatchMessage(_segments, mLogId))
                {
                    string desc = "Segment missing in message:  " + _vMSH[8];
                    var args = new Events.MessagesErrorArgs(Enumerates.MessageErrorType.R_ParsingError, MessageControlId, IsOutMessage, desc);
                    _sendErrorMessage(args);
                }

                // Parse Every Segment of Message
                for (int i = 1; i < _segments.Length; i++)
                {
                    // Starting at 1 skips the header segment, so MSH itself gets no segment or
                    // component logs.
                    _ParseSegment(_segments[i]);
                }

                return true;
                
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
            return false;
        }

        /// <summary>
        /// Fields keep empty entries so each keeps its position. The index passed on is the field's
        /// position after the segment name, counted from 0. Example: components {"PID","1","","X"}
        /// give calls for "1" at 0 and "X" at 2; the empty field is skipped but still counted.
        /// Returns false without parsing fields when DataHelper.AddSegmentLog refuses the segment
        /// name.
        /// </summary>
        public bool _ParseSegment(string segment)
        {
            try
            {

                string[] components = MessageHelper.Parse(segment, Constants.Splitters[2], false);

                string strSegment = components[0];

                if ( !_dataHelper.AddSegmentLog(strSegment))
                    return false;

                for (int i = 0; i < components.Length - 1; i++)
                {
                    if (components[i + 1].Length > 0)
                    {
                        _ParseComponent(components[i + 1], i, strSegment);
                    }
                }
                


                return true;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return false;
            }
        }

        /// <summary>
        /// Maps the segment name and field position to a ComponentTypeId, then to that type's
        /// CompositeId; Single throws when no row matches, which is caught and returns false.
        /// CompositeHelper is populated for this pair before the recursive split starts at level 0
        /// with fresh indexes.
        /// </summary>
        private bool _ParseComponent(string component, int icompo, string segmentType)
        {
            try
            {
                int componentTypeId = _dataHelper.GetComponentTypeId(segmentType, icompo);
                int compositeId = HL7Context.NewContext.ComponentTypes.Where(u => u.ComponentTypeId == componentTypeId).Single().CompositeId;

                CompositeHelper.Populate(componentTypeId, compositeId);

                CompositeStruct compositeIndexes = new CompositeStruct();

                _BuildSubComponentLog(Enumerates.SplitterType.ComponentsToParent, component, compositeIndexes, segmentType, 0);

                return true;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return false;
            }
        }

        /// <summary>
        /// Checks only that each required segment type name occurs among the first three characters
        /// of the segments, not order or repetition. Segments shorter than three characters are
        /// skipped, which leaves null slots at the end of the array. An exception counts as a match
        /// and returns true.
        /// </summary>
        private bool _DoSegmentsMatchMessage(string[] vSegments, Enumerates.MessageType0076 mt)
        {
            try
            {
                List<MessageToSegment> _segmentsInMessage = _dataHelper.GetSegmentFromMessageTypeId((int)mt);
                string[] vMessageSegments = new string[vSegments.Length];
                int k = 0;
                foreach (string term in vSegments)
                {
                    if (term.Length >= 3)
                    {
                        vMessageSegments[k] = term.Substring(0, 3);
                        k++;
                    }
                }

                foreach (MessageToSegment mts in _segmentsInMessage)
                {
                    if (mts.Required)
                    {
                        string sType = _dataHelper.GetSegmentType(mts.SegmentTypeId);
                        if (string.IsNullOrEmpty(vMessageSegments.Where(item => item == sType).FirstOrDefault()))
                            return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
            return true;
        }

        /// <summary>
        /// Uses the type, event and control id that LoadMessage already set, plus the header's
        /// version and sending application. An ERR type returns before anything is buffered. Any
        /// other type is buffered with Production false and then checked against the supported
        /// list.
        /// </summary>
        private Enumerates.MessageType0076 _BuildMessageLog(string message, bool incoming, bool test)
        {
            try
            {
                MessageLog ml = new MessageLog();

                ml.HL7Version = _vMSH[11];
                Enumerates.MessageType0076 mt = MessageType;
                Enumerates.EventType0003 et = EventType;
                if (mt == Enumerates.MessageType0076.ERR)
                    return mt;

                ml.MessageTypeId = (int)mt;
                ml.EventTypeId = (int)et;

                ml.DateInserted = DateTime.Now;
                ml.MessageControlId = MessageControlId;
                ml.SendingApp = _vMSH[2];
                if (test)
                    ml.SendingApp = Constants.TestParsingServer;

                ml.Production = false;
                ml.MessageUnparsed = message;

                ml.TrySendAck = SendAck;

                ml.Incoming = incoming;

                LogState.AddMessageLog(ml);
                
                // Only ADT, QRY, ORM, ORU and SRM go on to segment parsing. An ACK, for instance,
                // returns ERR after its MessageLog was buffered, so SaveMessage still stores that
                // row.
                switch (mt)
                {
                    case Enumerates.MessageType0076.ADT:
                    case Enumerates.MessageType0076.QRY:
                    case Enumerates.MessageType0076.ORM:
                    case Enumerates.MessageType0076.ORU:
                    case Enumerates.MessageType0076.SRM:
                        return mt;
                    default:
                        return  Enumerates.MessageType0076.ERR;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
            return Enumerates.MessageType0076.ERR;
        }

        /// <summary>
        /// Takes the first three characters of the header's message type, e.g. ADT from ADT^A01,
        /// and finds the MessageTypes row of that name after loading the whole table. No match,
        /// several matches or a value shorter than three characters throws and yields ERR.
        /// </summary>
        private Enumerates.MessageType0076 _GetMessageType(string messageType)
        {
            try
            {
                string messageTypesub = messageType.Substring(0, 3);
                return ( Enumerates.MessageType0076)HL7Context.NewContext.MessageTypes.ToList().Where(item => item.Name == messageTypesub).Single().MessageTypeId;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return Enumerates.MessageType0076.ERR ;
            }
        }

        /// <summary>
        /// Takes the three characters starting at index 4, e.g. A01 from ADT^A01, and matches them
        /// against EventTypes the same way; a value under seven characters yields ERR.
        /// </summary>
        private Enumerates.EventType0003 _GetEventType(string messageType)
        {
            try
            {
                string eventTypesub = messageType.Substring(4, 3);
                return (Enumerates.EventType0003)HL7Context.NewContext.EventTypes.ToList().Where(item => item.Name == eventTypesub).Single().EventTypeId;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
            return Enumerates.EventType0003.ERR;
        }

        /// <summary>
        /// Returns true when any separator from index (int)st up to LastSplitterIndex splits the
        /// text into more than one piece, and false on an exception.
        /// </summary>
        private bool _MoreToParse(string ToParse, Enumerates.SplitterType st)
        {
            try
            {
                string[] vStr = MessageHelper.Parse(ToParse, Constants.Splitters[(int)st], false);
                for(Enumerates.SplitterType stWork = st; (int)stWork <= LastSplitterIndex; stWork++)
                {
                    if (MessageHelper.Parse(ToParse, Constants.Splitters[(int)stWork], false).Count() > 1)
                        return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
            return false;
        }

        /// <summary>
        /// Splits on Splitters[(int)st + level] and records each piece's position as ParentIndex,
        /// ChildIndex or GrandChildIndex for levels 0, 1 and 2; levels above 2 record no position.
        /// A piece that _MoreToParse finds indivisible is logged through
        /// CompositeHelper.GetCompositeContainer and DataHelper.AddComponentLog; any other piece
        /// recurses one level deeper. Example: at level 0, a plain first piece is logged with
        /// ParentIndex 0, and a divisible second piece is split again with ParentIndex 1.
        /// </summary>
        private void _BuildSubComponentLog(Enumerates.SplitterType st, string ToParse, CompositeStruct compositeIndexes, string segmentType, int level) 
        {
            try
            {
                string[] _vStr = MessageHelper.Parse(ToParse, Constants.Splitters[(int)st + level], false);
                for (int i = 0; i < _vStr.Length; i++)
                {
                    if (level == 0)
                        compositeIndexes.ParentIndex = i;
                    if (level == 1)
                        compositeIndexes.ChildIndex = i;
                    if (level == 2)
                        compositeIndexes.GrandChildIndex = i;

                    if (!_MoreToParse(_vStr[i], st + level))
                    {
                        CompositeContainer cc = CompositeHelper.GetCompositeContainer(compositeIndexes, level);
                        _dataHelper.AddComponentLog(segmentType, _vStr[i], cc);
                    }
                    else
                        _BuildSubComponentLog(st, _vStr[i], compositeIndexes, segmentType, level + 1);

                }
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
        }

        /// <summary>
        /// Empty segments are dropped, while header fields keep empty entries so fixed positions
        /// such as 8, 9 and 11 stay meaningful. With no message it returns early, leaving _segments
        /// and _vMSH null.
        /// </summary>
        public void LoadMessage()
        {
            try
            {
                if (string.IsNullOrEmpty(_message))
                    return;

                _segments = MessageHelper.Parse(_message, Constants.Splitters[1], true);
                _vMSH = MessageHelper.Parse(_segments[0], Constants.Splitters[2], false);

                MessageType = _GetMessageType(_vMSH[8]);
                MessageControlId = _vMSH[9];
                EventType = _GetEventType(_vMSH[8]);
                // The length check lets a short header pass with SendAck false; only the exact
                // value AL turns it on.
                SendAck = _vMSH.Length > 14 && _SendAck(_vMSH[14]);

                // Must follow the MessageType assignment, because _IsOutMessage decides direction
                // partly from whether the message is an ACK.
                IsOutMessage = _IsOutMessage(_vMSH[2]);

                //Parsed from the ACK to the get the received code.

                ReceivedAckCode = "";
                // When several MSA segments are present, the last one's first field wins.
                if (MessageType == Enumerates.MessageType0076.ACK)
                {
                    foreach (string VSegment in _segments)
                    {
                        string[] subStrings = MessageHelper.Parse(VSegment, Constants.Splitters[2], false);
                        if (subStrings.Length > 1)
                        {
                            if (subStrings[0] == "MSA")
                                ReceivedAckCode = subStrings[1];
                        }
                    }
                }
                
                //The actual EGG user that are communicating to HIS.
                if (IsOutMessage)
                    ExternalServer = _vMSH[4];
                else
                    ExternalServer = _vMSH[2];

            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
        }

        /// <summary>
        /// Compares the header's sending application with the HL7MessageFromId Misc value. A match
        /// gives true for a non-ACK and false for an ACK; another sender gives true for an ACK and
        /// false otherwise. A lookup failure gives false.
        /// </summary>
        private bool _IsOutMessage(string mshSendingApp)
        {
            try
            {
                string sendingApp = _dataHelper.GetMisc(MiscDefines.HL7MessageFromId).Value;
                if (mshSendingApp.Equals(sendingApp))
                {
                    if (MessageType == Enumerates.MessageType0076.ACK)
                        return false;
                    else
                        return true;
                }
                else
                {
                    if (MessageType == Enumerates.MessageType0076.ACK)
                        return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return false;
            }
        }

        private bool _SendAck(string msh15)
        {
            if (msh15.Equals("AL"))
                return true;
            return false;
        }

        /// <summary>
        /// Puts the from value at header position 4 and the to value at position 2, then rebuilds
        /// the message with ConcatSegment and ConcatMessage. The result therefore gains the framing
        /// separators and loses empty segments. Returns null after storing the exception if the
        /// message cannot be split or indexed.
        /// </summary>
        public static string AddToFromSender(string message, string from, string to)
        {
            try
            {
                string[] vStr = MessageHelper.Parse(message, Constants.Splitters[1], true);
                string[] MSH = MessageHelper.Parse(vStr[0], Constants.Splitters[2], false);
                MSH[4] = from;
                MSH[2] = to;
                vStr[0] = MessageHelper.ConcatSegment(MSH);
                return MessageHelper.ConcatMessage(vStr);
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
            }
            return null;
        }

        /// <summary>
        /// Removes every newline, splits the data on Splitters[0] into blocks, then splits each
        /// block on Splitters[7], dropping empty pieces throughout. A block that yields more than
        /// one piece is logged as an error, but all its pieces are still returned as separate
        /// messages.
        /// </summary>
        public static List<string> FromDataToMessages(string data)
        {
            try
            {
                List<string> Messages = new List<string>();
                string[] receivedMessagesTemp = MessageHelper.Parse(MessageHelper.TrimmOut(data, '\n'), Constants.Splitters[0], true);

                foreach (string nm in receivedMessagesTemp)
                {
                    string[] msgs = MessageHelper.Parse(nm, Constants.Splitters[7], true);
                    if (msgs.Length > 1)
                        ExceptionManager.StoreException(new Exception("The start and end message spitters don't match"));
                    
                    Messages.AddRange(msgs);
                }
                return Messages.ToList();
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }
        }

        /// <summary>
        /// Drops empty segments, the same way LoadMessage does.
        /// </summary>
        public static string[] ParseMessageToSegment(string message)
        {
            try { return MessageHelper.Parse(message, Constants.Splitters[1], true); }
            catch (Exception ex) { ExceptionManager.StoreException(ex); }
            return null;
        }

        /// <summary>
        /// Keeps empty fields so positions line up with those LoadMessage reads.
        /// </summary>
        public static string[] ParseSegmentToComponents(string segment)
        {
            try { return MessageHelper.Parse(segment, Constants.Splitters[2], false); }
            catch (Exception ex) { ExceptionManager.StoreException(ex); }
            return null;
        }
    }
}
