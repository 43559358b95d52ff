using ralvaTra.Patient.HISBase;
using Xunit;

namespace ralvaTra.Patient.HISBase.Tests
{
    /// <summary>
    /// The framing and splitting that need no HL7 database. Type lookups, the ACK segments and the
    /// error log all go through MALinkEntities (SQL Server), which is not on this machine.
    /// </summary>
    public class FramingTests
    {
        private const string Admit = "MSH|^~\\&|LAB|HOSP|HL7Fenmerio|EEG|20260101120000||ADT^A01|MSG0001|P|2.3|||AL|NE";
        private const string Order = "MSH|^~\\&|LAB|HOSP|HL7Fenmerio|EEG|20260101120500||ORM^O01|MSG0002|P|2.3|||NE|NE";

        [Fact]
        public void TwoFramedMessagesReadTogetherAreSplitIntoSegmentsAndHeaderFields()
        {
            string data = MessageHelper.ConcatMessage(new[] { Admit, "PID|1||12345||Doe^John||19800101|M" })
                + MessageHelper.ConcatMessage(new[] { Order, "PID|1||12345||Doe^John", "ORC|NW|4711" });

            var messages = ParseMessage.FromDataToMessages(data);

            Assert.Equal(2, messages.Count);
            string[] segments = ParseMessage.ParseMessageToSegment(messages[1]);
            Assert.Equal(3, segments.Length);
            Assert.StartsWith("ORC|NW|4711", segments[2]);
            string[] msh = ParseMessage.ParseSegmentToComponents(ParseMessage.ParseMessageToSegment(messages[0])[0]);
            // Field positions as LoadMessage reads them: 8 type, 9 control id, 11 version, 14 ack.
            Assert.Equal("ADT^A01", msh[8]);
            Assert.Equal("MSG0001", msh[9]);
            Assert.Equal("2.3", msh[11]);
            Assert.Equal("AL", msh[14]);
        }

        [Fact]
        public void ForwardedMessageIsReaddressedAndFramedAgain()
        {
            string framed = ParseMessage.AddToFromSender(MessageHelper.ConcatMessage(new[] { Admit, "PID|1||12345" }), "EEG2", "LAB2");

            Assert.Equal('\x0B', framed[0]);
            Assert.EndsWith("\n\x1C", framed);
            string[] segments = ParseMessage.ParseMessageToSegment(framed.Trim('\x0B', '\n', '\x1C'));
            string[] msh = ParseMessage.ParseSegmentToComponents(segments[0]);
            Assert.Equal("LAB2", msh[2]);
            Assert.Equal("EEG2", msh[4]);
            Assert.Equal("MSG0001", msh[9]);
            Assert.Equal("PID|1||12345", segments[1]);
        }

        [Fact]
        public void EmptySegmentGetsNoSeparatorSoAMessageWithoutEventSegmentStaysContiguous()
        {
            // _FindSegment gives "" for a segment the incoming message lacks (e.g. QRD or ORC).
            string message = MessageHelper.ConcatMessage(new[] { "MSH|x", "", "ORC|NW" });

            Assert.Equal("\x0BMSH|x\rORC|NW\n\x1C", message);
        }
    }
}
