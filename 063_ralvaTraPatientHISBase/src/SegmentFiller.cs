/*
 * Builds HL7 segment strings (MSH, EVN, MSA, SFT) and person-name components from message metadata
 * and database lookups. Each Fill method writes field values into a string array at fixed
 * positions and passes it to _ConcatSegment, which joins the slots with the configured
 * segment-to-components splitter. Slots left unset are null and come out as empty fields. Message
 * and event type names, coded values and header settings come from database queries. Every public
 * method that has a try block stores any exception through ExceptionManager and returns null
 * instead of throwing, so callers must check for null.
 */
using System;
using static ralvaTra.Patient.HISBase.Structures;
using static ralvaTra.Patient.HISBase.Events;
using ralvaTra.Patient.Data.HL7;
using System.Linq;
using Toolbox.Utils;

namespace ralvaTra.Patient.HISBase
{
    internal class SegmentFiller
    {
        /// <summary>
        /// Formats the timestamps written into the MSH creation time and the EVN event time.
        /// </summary>
        private MessageHelper _messageHelper;
        /// <summary>
        /// The context argument is not stored; lookups open their own contexts through HL7Context.
        /// </summary>
        public SegmentFiller(MALinkEntities context)
        {
            _messageHelper = new MessageHelper();
        }
        public string FillMSH(stHL7Specific hl7)
        {
            try
            {
                // Sixteen slots cover MSH positions 0 to 15. Positions 3, 5, 7, 12 and 13 are
                // never set and come out as empty fields between splitters.
                string[] vstr = new string[16];
                vstr[0] = "MSH";
                vstr[1] = "^~\\&";
                // If no Misc row matches, FirstOrDefault yields null and reading Value throws,
                // which the catch turns into a null segment. The debugging and version lookups
                // behave the same way.
                vstr[(int)Enumerates.MSH.ToServer] = HL7Context.NewContext.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.HL7MessageFromId).Value;
                vstr[(int)Enumerates.MSH.FromServer] = hl7.ReceivingServer;
                vstr[(int)Enumerates.MSH.Createtime] = _messageHelper.GetDateTime(hl7.QueryTime);
                vstr[(int)Enumerates.MSH.MessageType] = _LinkEventToMessage(hl7);
                vstr[(int)Enumerates.MSH.MessageControlId] = hl7.MessageControlId;
                vstr[(int)Enumerates.MSH.Debuggin] = HL7Context.CurrentContext.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.HL7Debugging).Value;
                vstr[(int)Enumerates.MSH.Version] = HL7Context.CurrentContext.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.HL7Version).Value;
                vstr[(int)Enumerates.SegmentMSH.SENDACK] = "AL";
                vstr[(int)Enumerates.SegmentMSH.SENDAPPACK] = "NE";

                return _ConcatSegment(vstr);
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }

        }
        public string FillMSHResponse(string[] MSH, stHL7Specific hl7)
        {
            try
            {
                // The incoming MSH array must have at least 16 elements because slot 15 is read. A
                // shorter array throws, and the method returns null.
                string[] vstr = new string[16];
                vstr[0] = "MSH";
                vstr[1] = "^~\\&";
                // Sender and receiver are swapped so the reply is addressed back to the original
                // sender. The time, control id, debugging flag, version and acknowledgment
                // settings are copied unchanged.
                vstr[(int)Enumerates.MSH.ToServer] = MSH[(int)Enumerates.MSH.FromServer];
                vstr[(int)Enumerates.MSH.FromServer] = MSH[(int)Enumerates.MSH.ToServer];
                vstr[(int)Enumerates.MSH.Createtime] = MSH[(int)Enumerates.MSH.Createtime];
                vstr[(int)Enumerates.MSH.MessageType] = _LinkEventToMessage(hl7);
                vstr[(int)Enumerates.MSH.MessageControlId] = MSH[(int)Enumerates.MSH.MessageControlId];
                vstr[(int)Enumerates.MSH.Debuggin] = MSH[(int)Enumerates.MSH.Debuggin];
                vstr[(int)Enumerates.MSH.Version] = MSH[(int)Enumerates.MSH.Version];
                vstr[(int)Enumerates.SegmentMSH.SENDACK] = MSH[(int)Enumerates.SegmentMSH.SENDACK];
                vstr[(int)Enumerates.SegmentMSH.SENDAPPACK] = MSH[(int)Enumerates.SegmentMSH.SENDAPPACK];

                return _ConcatSegment(vstr);

            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }
        }
        public string FillEVN(stHL7Specific hl7)
        {
            try
            {
                string[] vstr = new string[2];
                // Element 0 carries both the segment name and its first field, joined by a literal
                // '|' rather than the configured splitter. The code is looked up by the event
                // type's enum ordinal, so EventType0003.R01 gives index 4.
                vstr[0] = "EVN|" + _GetdefTable("EVN", 0, (int)hl7.EventTypeId);
                vstr[1] = _messageHelper.GetDateTime(hl7.QueryTime);
                return _ConcatSegment(vstr);
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }
        }
        public string FillMSA(string messageControlId, Enumerates.AcknowledgmentCode0008 ac)
        {
            try
            {
                string[] vstr = new string[3];
                // AcknowledgmentCode0008.AE has ordinal 2, so the code text is the MSA position-0
                // definition table entry at index 2.
                vstr[0] = "MSA|" + _GetdefTable("MSA", 0, (int)ac);
                vstr[1] = messageControlId;
                vstr[2] = "We received your message";
                return _ConcatSegment(vstr);
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }
        }
        public string FillSFT()
        {
            try
            {
                // Only three of the six slots are filled, so the segment ends with three empty
                // trailing fields.
                string[] vstr = new string[6];
                vstr[0] = "SFT|Contoso Software";
                vstr[1] = "MAHL7 1.0";
                vstr[2] = "Contoso Software MAHL7";
                return _ConcatSegment(vstr);
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }
        }
        /// <summary>
        /// Resolves a coded value in two steps: first the component type defined for the segment
        /// name and position, then the attribute stored at indexInTable in that component's
        /// definition table.
        /// </summary>
        public string _GetdefTable(string SegmentName, int indexInSegment, int indexInTable)
        {
            try
            {
                DataHelper mh = new DataHelper();
                int componentId = mh.GetComponentTypeId(SegmentName, indexInSegment);
                return mh.GetDefTableAttribute(componentId, indexInTable);
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }
        }
        /// <summary>
        /// D takes the test's attending doctor, P the patient's own person id and U the event's
        /// FENVEZAUser. The default branch returns an empty string only for values outside these
        /// three members.
        /// </summary>
        public string _GenerateXCN(HL7EventArgs e, Enumerates.PersonType pt)
        {
            try
            {
                switch (pt)
                {
                    case Enumerates.PersonType.D:
                        return _SubXCN(e.Test.AttendingDoctor);
                    case Enumerates.PersonType.P:
                        return _SubXCN(e.Patient.PatientId);
                    case Enumerates.PersonType.U:
                        return _SubXCN(e.FENVEZAUser);
                    default: return "";
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }
        }
        /// <summary>
        /// Formats the name as last^first^middle and leaves Id out. A null part concatenates as
        /// empty, so last "L", first "F" and a null middle give "L^F^".
        /// </summary>
        public string _SubXCN(stPersonId pe)
        {
            return pe.LastName + "^" + pe.FirstName + "^" + pe.MiddleName;
        }

        /// <summary>
        /// Puts the splitter only between elements and never after the last: {"A","B","C"} gives A,
        /// s, B, s, C. Null elements add nothing, so unset slots appear as adjacent splitters, and
        /// an empty array yields "".
        /// </summary>
        public string _ConcatSegment(string[] vstr)
        {
            try
            {
                string str = "";
                for (int i = 0; i < vstr.Length; i++)
                {
                    str += vstr[i];
                    if (i + 1 < vstr.Length)
                    {
                        str += Constants.Splitters[(int)Enumerates.SplitterType.SegmentToComponents].ToString();
                    }
                }
                return str;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }
        }
        /// <summary>
        /// Finds the MessageTypes and EventTypes rows whose ids equal the enum ordinals and joins
        /// their names with '^'. A missing row makes the Name access throw, and the result is then
        /// null.
        /// </summary>
        private string _LinkEventToMessage(stHL7Specific hl7)
        {
            // The context is created before the try block, so an exception while obtaining it
            // propagates to the caller instead of producing null.
            MALinkEntities context = HL7Context.NewContext;
            try
            {
                string mt = context.MessageTypes.FirstOrDefault(u => u.MessageTypeId == (int)hl7.MessageTypeId).Name;
                string et = context.EventTypes.FirstOrDefault(u => u.EventTypeId == (int)hl7.EventTypeId).Name;
                return mt + "^" + et;
            }
            catch (Exception ex)
            {
                ExceptionManager.StoreException(ex);
                return null;
            }

        }
    }
}
