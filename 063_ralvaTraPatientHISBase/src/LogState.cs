/*
 * Buffers the log rows of one parse in static lists shared by the whole process, then writes them
 * in one pass. ParseMessage calls ClearLogs, fills the buffers through the Add methods while
 * parsing, and calls SaveMessage last. Sub-component rows refer to their segment by list position
 * until SaveMessage swaps in database ids, so the lists must stay in step between those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ralvaTra.Patient.Data.HL7;

namespace ralvaTra.Patient.HISBase
{
    public static class LogState
    {
        public static List<MessageLog> MessageLogs { get; set; }
        public static List<SegmentLog> SegmentLogs { get; set; }
        public static List<SubComponentLog> SubComponentLogs { get; set; }

        /// <summary>
        /// Setting the lists to null rather than emptying them lets the Add methods recreate them
        /// on first use.
        /// </summary>
        public static void ClearLogs()
        {
            MessageLogs = null;
            SegmentLogs = null;
            SubComponentLogs = null;
        }

        public static void AddMessageLog(MessageLog messageLog)
        {
            if (MessageLogs == null)
                MessageLogs = new List<MessageLog>();
            MessageLogs.Add(messageLog);
        }

        public static void AddSegmentLog(SegmentLog segmentLog)
        {
            if (SegmentLogs == null)
                SegmentLogs = new List<SegmentLog>();
            SegmentLogs.Add(segmentLog);
        }

        public static void AddSubComponentLog(SubComponentLog subComponentLog)
        {
            if (SubComponentLogs == null)
                SubComponentLogs = new List<SubComponentLog>();
            SubComponentLogs.Add(subComponentLog);
        }

        public static void GetMatchedSubComponent()
        {
        }

        /// <summary>
        /// Only the first buffered message log is saved. Segment and sub-component logs are written
        /// only when the HL7Debugging Misc value parses as true; otherwise they are not stored.
        /// </summary>
        public static void SaveMessage()
        {
            var alContext = HL7Context.NewContext;
            if (MessageLogs != null && MessageLogs.Count() > 0)
                alContext.MessageLogs.AddObject(MessageLogs.FirstOrDefault());
            alContext.SaveChanges();
            if (bool.Parse(alContext.Miscs.FirstOrDefault(u => u.MiscId == MiscDefines.HL7Debugging).Value) == true)
            {
                // The new message's id is taken as the highest MessageLogId in the table after the
                // first save.
                long mLogID = alContext.MessageLogs.OrderByDescending(u => u.MessageLogId).FirstOrDefault().MessageLogId;

                if (SegmentLogs != null)
                    foreach (SegmentLog sl in SegmentLogs)
                    {
                        sl.MessageLogId = mLogID;
                        alContext.SegmentLogs.AddObject(sl);
                    }
                alContext.SaveChanges();
                // Each buffered sub-component holds the position of its own segment in SegmentLogs
                // (see DataHelper.AddComponentLog); that segment has its new id once saved.

                if (SubComponentLogs != null)
                    foreach (SubComponentLog scl in SubComponentLogs)
                    {
                        // For example, a buffered value of 1 becomes the id just assigned to
                        // SegmentLogs[1].
                        scl.SegmentLogId = SegmentLogs[(int)scl.SegmentLogId].SegmentLogId;
                        alContext.SubComponentLogs.AddObject(scl);
                    }
                alContext.SaveChanges();
            }
        }
    }
}
