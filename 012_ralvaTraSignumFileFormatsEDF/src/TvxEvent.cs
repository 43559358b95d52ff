using ralvaTra.Signum.FileFormats.EDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ralvaTra.Signum.FileFormats.EDF
{
    class TvxEvent : TevEvent
    {
        /// <summary>
        /// Shared logger for every TvxEvent instance.
        /// </summary>
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TvxEvent));

        /// <summary>
        /// millisecond resolution
        /// </summary>
        private const double msResolution = 62.0;

        /// <summary>
        /// the event type as enum
        /// </summary>
        internal TvxConstants.TvxEventListKey TvxEventType
        {
            // The stored key is cast directly to the enum, so a key with no named member still
            // comes through as its raw number.
            get { return (TvxConstants.TvxEventListKey)EventTypeKey; }
        }

        /// <summary>
        /// numerical value from event
        /// </summary>
        internal Int32 NumericalValue { get; set; }

        /// <summary>
        /// numerical value integer and unit from event as string
        /// </summary>
        internal string NumericalValueUnit
        {
            get
            {
                // Photic events get a unit only when a frequency is present; with a value of 0
                // they fall through to the empty string.
                if ((TvxEventType == TvxConstants.TvxEventListKey.PhoticStart) ||
                    (TvxEventType == TvxConstants.TvxEventListKey.PhoticStop))
                {
                    if (NumericalValue > 0) // frequency for Photic
                        return " Hz";
                }
                else if ((TvxEventType == TvxConstants.TvxEventListKey.HV) ||
                    (TvxEventType == TvxConstants.TvxEventListKey.HVStart) ||
                    (TvxEventType == TvxConstants.TvxEventListKey.HVStop) ||
                    (TvxEventType == TvxConstants.TvxEventListKey.PostHV) ||
                    (TvxEventType == TvxConstants.TvxEventListKey.PostHVStart) ||
                    (TvxEventType == TvxConstants.TvxEventListKey.PostHVStop))
                {
                    // Every HV and post-HV event gets this unit even when its value is 0, and that
                    // non-empty unit makes _InitEvent always add the value to the label.
                    return " x 10s"; // fixed time length for hyperventilation
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Decoding is left to the base class, which gets the same arguments, and from the override
        /// shown it presumably calls _InitEvent.
        /// </summary>
        internal TvxEvent(DateTime recordingStart, Dictionary<int, string> eventListKey, List<byte> eventBuffer)
            : base(recordingStart, eventListKey, eventBuffer)
        {
        }

        // The first 2 bytes of the 6-bytes TVX event item is the Key used to "lookup" the 
        // Event Type in the EventInfoList, which is loaded from the Host computer.

        // The first 8 bits indicate the pre-defined event type shown in Appendix A. 
        // The rest 8 bits are for the numerical values, applicable to Photic and HV events.

        // The second 2 bytes of the 6-bytes TVX Event item stores the month, day, hour values.

        // The third 2 bytes of the TVX event item contains the minute, second and millisecond value.


        // 6-bytes TVX event item
        //
        //      2     2      2
        // +--------+--------+--------+
        // |Key|Val |MDH|    |MS|X   |
        // +--------+--------+--------+

        /// <summary>
        /// Initialize a TvxEvent
        /// </summary>
        /// <param name="recordingStart"></param>
        /// <param name="eventListKey"></param>
        /// <param name="eventBuffer"></param>
        protected override void _InitEvent(DateTime recordingStart, Dictionary<int, string> eventListKey, List<byte> eventBuffer)
        {
            // The three 16-bit words are read in file order: type and value, then month/day/hour,
            // then minute/second/sub-second. BitConverter uses the machine byte order, which is
            // little-endian on .NET Framework.
            int start = 0;
            byte[] eventTypeTemp = eventBuffer.GetRange(start, 2).ToArray();
            start += 2;
            UInt16 eventType = BitConverter.ToUInt16(eventTypeTemp, 0);

            byte[] monthTemp = eventBuffer.GetRange(start, 2).ToArray();
            start += 2;
            UInt16 month = BitConverter.ToUInt16(monthTemp, 0);

            byte[] minuteTemp = eventBuffer.GetRange(start, 2).ToArray();
            start += 2;
            UInt16 minute = BitConverter.ToUInt16(minuteTemp, 0);


            // The type is the high byte of the first word. With a word of 0x1A05, for example, the
            // key is 0x1A (HVStart) and the value is 5.
            EventTypeKey = (UInt16)((eventType & TvxConstants.EventTypeMask) >> TvxConstants.EventTypeShiftAmount);
            // An empty slot stops decoding here, so its value, label and time are never set.
            if (TvxEventType == TvxConstants.TvxEventListKey.NoEvent)
                return;

            // some events have a custom event type that can have numerical value
            NumericalValue = (eventType & TvxConstants.NumericalValueMask) >> TvxConstants.NumericalValueShiftAmount;

            // skip predefined events
            if (!_IsBuiltInType())
            {
                // A custom event has its value added to its label only when the value is non-zero
                // or its type carries a unit. For example, "Label: 5 x 10s".
                if (NumericalValue > 0 || !string.IsNullOrEmpty(NumericalValueUnit))
                {
                    // eventListKey has to contain every non-built-in key that shows up in the
                    // file; a missing key throws KeyNotFoundException, and the try block below
                    // does not catch it.
                    EventTypeText = $"{eventListKey[EventTypeKey]}: {NumericalValue}{NumericalValueUnit}";
                }
                else
                {
                    EventTypeText = eventListKey[EventTypeKey];
                }
            }

            // The time fields come from raw bits, so month 0, day 0, hour over 23 or minute over
            // 59 can make the DateTime constructor throw.
            try
            {
                // The year is not stored in the event, so the recording start year is used. An
                // event after a year boundary therefore gets the wrong year.
                EventTime = new DateTime(
                                recordingStart.Year,
                                (int)((month & TvxConstants.MonthMask) >> TvxConstants.MonthShiftAmount),
                                (int)((month & TvxConstants.DayMask) >> TvxConstants.DayShiftAmount),
                                (int)((month & TvxConstants.HourMask) >> TvxConstants.HourShiftAmount),
                                (int)((minute & TvxConstants.MinuteMask) >> TvxConstants.MinuteShiftAmount),
                                (int)((minute & TvxConstants.SecondMask) >> TvxConstants.SecondShiftAmount),
                                (int)((minute & TvxConstants.SecondMantissaMask) >> TvxConstants.SecondMantissaShiftAmount) * (int)msResolution);
            }
            catch (Exception ex)
            {
                // A bad timestamp does not stop the event from being read; the base class handler
                // decides what EventTime becomes.
                _HandleInvalidEventTime(recordingStart, ex);
            }
        }

        /// <summary>
        /// Encodes the event in the same layout that _InitEvent reads, so a round trip keeps every
        /// field except the fine milliseconds.
        /// </summary>
        internal override byte[] ToByteArray()
        {
            List<byte> eventBuffer = new List<byte>();

            UInt16 temp;
            UInt16 eventType = 0;
            UInt16 month = 0;
            UInt16 minute = 0;

            eventType |= (UInt16)(EventTypeKey << TvxConstants.EventTypeShiftAmount);
            // NumericalValue is not masked to 8 bits, so a value over 255 spills into the type
            // byte.
            eventType |= (UInt16)NumericalValue;

            month |= (UInt16)(EventTime.Month << TvxConstants.MonthShiftAmount);
            month |= (UInt16)(EventTime.Day << TvxConstants.DayShiftAmount);
            month |= (UInt16)(EventTime.Hour << TvxConstants.HourShiftAmount);

            minute |= (UInt16)(EventTime.Minute << TvxConstants.MinuteShiftAmount);
            minute |= (UInt16)(EventTime.Second << TvxConstants.SecondShiftAmount);
            // Milliseconds are turned back into 62 ms steps and limited to 15. For example, 200 ms
            // becomes 3, which reads back as 186 ms.
            minute |= (UInt16)Math.Min(EventTime.Millisecond / msResolution, TvxConstants.SecondMantissaMask);

            // add event type
            temp = eventType;
            // The words are written in the same order and machine byte order as they are read.
            eventBuffer.AddRange(BitConverter.GetBytes(temp));

            // add month
            temp = month;
            eventBuffer.AddRange(BitConverter.GetBytes(temp));

            // add minutes
            temp = minute;
            eventBuffer.AddRange(BitConverter.GetBytes(temp));

            return eventBuffer.ToArray();
        }
    }
}
