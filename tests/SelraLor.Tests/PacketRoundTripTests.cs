/*
 * Round-trips the listed payload types through the packet writer, the receive-buffer framing and
 * the parser, both plain and encrypted, and checks that each public field comes back unchanged.
 * Payloads are built by reflection. Fill seeds the fields of a struct, Counted sets a header's
 * count field to match the list built by Items, and AssertSameFields walks lists and nested
 * structs to compare them. _Packet stamps sequence id 9 on every packet it builds, and the plain
 * round trip checks that this id survives. Further facts cover a payload over 64 KiB, a truncated
 * packet, the receive buffer's handling of partial packets and overflow, and writing then
 * reloading a secure software update file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ParameterInfo = SelraLor.Packets.ParameterInfo;
using System.Runtime.InteropServices;
using SelraLor;
using SelraLor.Packets;
using Xunit;

namespace SelraLor.Tests
{
    public class PacketRoundTripTests
    {
        // Fixed-size payloads: every field gets a distinct non-zero value.
        // AmplifierSetupRequest and DataSegmentRequest are left out: 003's reader builds them
        // empty and drops their fields.
        private static readonly Type[] _fixedPayloads =
        {
            typeof(RecordingCommand), typeof(ExamInfo), typeof(EndOfRecording), typeof(AmplifierConfiguration),
            typeof(ImpedanceConfiguration), typeof(Deblock), typeof(Calibration), typeof(ImpedanceThreshold),
            typeof(ParameterInfo), typeof(OSTime), typeof(ApplySoftwareUpdateCommand), typeof(DeleteSoftwareUpdateFileCommand),
            typeof(ExamInfoRequest), typeof(Ping), typeof(AmplifierConfigurationRequest), typeof(DaisyChainRequest),
            typeof(ParameterInfoRequest), typeof(OSTimeRequest), typeof(Ack), typeof(Nack), typeof(Pong),
            typeof(AmplifierStatus), typeof(Event), typeof(RemoveData), typeof(SerialInterfaceConfiguration),
            typeof(TriggerOutputConfiguration), typeof(AuthenticationKey), typeof(InterfaceSetupRequest),
            typeof(AmplifierStatusRequest), typeof(AvailableWifiNetworksRequest), typeof(WifiConnect),
            typeof(NetworkStatusRequest), typeof(HostInfo), typeof(HostInfoRequest), typeof(AmplifierVersionInfoRequest),
            typeof(AmplifierVersionInfo), typeof(FileListRequest), typeof(FileTransferRequest), typeof(MissingData),
        };

        /// <summary>
        /// Each type's 1-based position in _fixedPayloads becomes its Fill seed, so neighbouring
        /// types get different field values. Each row yielded is one theory case.
        /// </summary>
        public static IEnumerable<object[]> FixedPayloads()
        {
            return _fixedPayloads.Select((t, i) => new object[] { Fill(t, i + 1) });
        }

        /// <summary>
        /// Payloads made of a header plus a variable part. Headers with a count field go through
        /// Counted, so the count equals the number of items supplied alongside. Raw-byte payloads
        /// carry 37, 5, 6, 100 bytes from Bytes.
        /// </summary>
        public static IEnumerable<object[]> LayeredPayloads()
        {
            yield return new object[] { new Data { header = Fill<DataHeader>(1), data_array = Bytes(37, 1) } };
            yield return new object[] { new AmplifierSetup { header = Counted<AmplifierSetupHeader>("input_count", 2), inputs = Items<InputDescription>(2) } };
            yield return new object[] { new AmplifierSetupResponse { header = Counted<AmplifierSetupResponseHeader>("input_count", 2), inputs = Items<InputResponseDescription>(2) } };
            yield return new object[] { new DataSegmentInfo { header = Counted<DataSegmentInfoHeader>("segment_count", 3), segments = Items<DataSegment>(3) } };
            yield return new object[] { new DaisyChain { header = Counted<DaisyChainHeader>("module_count", 2), modules = Items<DaisyChainModule>(2) } };
            yield return new object[] { new InterfaceSetup { header = Counted<InterfaceSetupHeader>("interface_setup_count", 2), interfaces = Items<Interface>(2) } };
            yield return new object[] { new AvailableWifiNetworks { header = Counted<AvailableWifiNetworksHeader>("network_count", 2), networks = Items<AvailableWifiNetwork>(2) } };
            yield return new object[] { new ReceiveSerialData { header = Fill<ReceiveSerialDataHeader>(2), data_array = Bytes(5, 2) } };
            yield return new object[] { new SendSerialData { header = Fill<SendSerialDataHeader>(3), data_array = Bytes(6, 3) } };
            yield return new object[] { new DataRequest { header = Counted<DataRequestHeader>("interval_count", 2), intervals = Items<DataRequestInterval>(2) } };
            yield return new object[] { new ImpedanceLedState { header = Counted<ImpedanceLedStateHeader>("channel_count", 2), infos = Items<ImpedanceLedStateItem>(2) } };
            yield return new object[] { new NetworkStatusInfo { header = Counted<NetworkStatusInfoHeader>("network_count", 2), network_infos = Items<NetworkStatusItem>(2) } };
            yield return new object[] { new FileListInfo { header = Counted<FileListInfoHeader>("file_count", 2), fileListInfos = Items<FileListInfoItem>(2) } };
            yield return new object[] { new FileTransferData { header = Fill<FileTransferDataHeader>(4), file_data = Bytes(100, 4) } };
        }

        /// <summary>
        /// Both member-data sources feed the same theory, so every payload listed in either one
        /// runs as its own case.
        /// </summary>
        [Theory]
        [MemberData(nameof(FixedPayloads))]
        [MemberData(nameof(LayeredPayloads))]
        public void Payload_WrittenFramedAndParsed_ComesBackEqual(IPayload payload)
        {
            // A null crypto helper writes and parses the packet unencrypted.
            var parsed = _RoundTrip(payload, null);

            Assert.Equal(payload.GetPacketType(), parsed.GetPacketType());
            // 9 is the sequence id that _Packet wrote into the header, so seeing it here shows the
            // header was parsed and not only the payload.
            Assert.Equal((byte)9, ((Header)parsed.GetHeader()).sequence_id);
            AssertSameFields(payload, parsed.GetPayload());
        }

        [Theory]
        [MemberData(nameof(FixedPayloads))]
        [MemberData(nameof(LayeredPayloads))]
        public void Payload_EncryptedAndPadded_ComesBackEqual(IPayload payload)
        {
            // Raw-byte payloads come back without the cipher padding.
            var crypto = new StratusCryptoHelper(Bytes(16, 5), Bytes(32, 6));
            // One helper instance, built from Bytes(16, 5) and Bytes(32, 6), is handed to both
            // ToArray and Parse inside _RoundTrip.
            var parsed = _RoundTrip(payload, crypto).GetPayload();

            AssertSameFields(payload, parsed);
        }

        [Theory]
        [MemberData(nameof(FileFormatPayloads))]
        public void Payload_WrittenToFileFormatAndParsed_ComesBackEqual(IPayload payload)
        {
            // This path skips StratusPacketHelper and the receive buffer. The bytes from
            // PacketToArray go straight to Serialization.Parse, whose result is compared field by
            // field.
            var bytes = Serialization.PacketToArray<IPayload>(payload);

            AssertSameFields(payload, Serialization.Parse(bytes));
        }

        /// <summary>
        /// Limits the file-format test to payloads picked by runtime type from the other two
        /// sources: AmplifierSetup and DataSegmentInfo with their item lists, plus AmplifierStatus,
        /// ExamInfo and RecordingCommand.
        /// </summary>
        public static IEnumerable<object[]> FileFormatPayloads()
        {
            return LayeredPayloads().Where(p => p[0] is AmplifierSetup || p[0] is DataSegmentInfo)
                .Concat(FixedPayloads().Where(p => p[0] is AmplifierStatus || p[0] is ExamInfo || p[0] is RecordingCommand));
        }

        [Fact]
        public void DataPacket_LongerThan64K_FramesByItsThreeByteLength()
        {
            // 70000 bytes is more than 65535, the largest length two bytes can hold, so the packet
            // length needs a third byte to frame correctly.
            var data = new Data { header = Fill<DataHeader>(1), data_array = Bytes(70000, 7) };

            var parsed = _RoundTrip(data, null);

            Assert.Equal(data.data_array, ((Data)parsed.GetPayload()).data_array);
        }

        [Fact]
        public void Parse_PacketShorterThanItsHeaderSays_IsRejected()
        {
            var bytes = StratusPacketHelper.ToArray(_Packet(new Data { header = Fill<DataHeader>(1), data_array = Bytes(40, 1) }), null);
            // Dropping the last 30 bytes leaves fewer bytes than the header's own length field
            // states, and Parse is then given that shorter count.
            var cut = bytes.Take(bytes.Length - 30).ToArray();

            // The exception must be an ArgumentException; any other exception type fails the test.
            Assert.Throws<ArgumentException>(() => StratusPacketHelper.Parse(cut, 0, cut.Length, null));
        }

        [Fact]
        public void RxBuffer_KeepsPartialPacketUntilTheRestArrives()
        {
            var first = StratusPacketHelper.ToArray(_Packet(Fill<AmplifierStatus>(1)), null);
            var second = StratusPacketHelper.ToArray(_Packet(new Event { event_type_id = (byte)EventTypeEnum.InternalStorageFull }), null);
            // The two packets sit back to back, as they would arrive on one TCP stream.
            var stream = first.Concat(second).ToArray();
            var rx = new StratusRXBuffer(4096);

            // Only the first packet and 5 bytes of the second are delivered. GetPackets reports
            // just the one complete packet's length, and the 5 extra bytes stay buffered.
            rx.PutBytes(stream, 0, first.Length + 5);
            Assert.Equal(new[] { first.Length }, rx.GetPackets());

            // After the first packet is popped, the 5 leftover bytes make an incomplete packet.
            // That gives an empty list, in contrast to the null returned when the start marker is
            // gone.
            rx.PopBytes(first.Length);
            Assert.Empty(rx.GetPackets());

            // Delivers the rest of the second packet, starting where the first delivery stopped:
            // offset first.Length + 5, count second.Length - 5.
            rx.PutBytes(stream, first.Length + 5, second.Length - 5);
            Assert.Equal(new[] { second.Length }, rx.GetPackets());
            // Parsing starts at offset 0 because PopBytes moved the second packet to the front of
            // RxBuffer.
            Assert.Equal(EventTypeEnum.InternalStorageFull, ((Event)StratusPacketHelper.Parse(rx.RxBuffer, 0, second.Length, null).GetPayload()).GetEventType());
        }

        [Fact]
        public void RxBuffer_PutBytesMoreThanTheFreeSpace_Throws()
        {
            var rx = new StratusRXBuffer(16);
            rx.PutBytes(new byte[10]);

            // The 16-byte buffer already holds 10, leaving 6 free, so 7 bytes do not fit. RxLength
            // staying at 10 shows the put is rejected whole and not partly copied.
            Assert.Throws<ArgumentException>(() => rx.PutBytes(new byte[7]));
            Assert.Equal(10, rx.RxLength);
        }

        [Fact]
        public void RxBuffer_PutBytesPastTheEndOfTheData_Throws()
        {
            var rx = new StratusRXBuffer(16);

            // Offset 4 plus count 8 ends at 12, past the end of the 8-byte source, and nothing is
            // copied.
            Assert.Throws<ArgumentException>(() => rx.PutBytes(new byte[8], 4, 8));
            Assert.Equal(0, rx.RxLength);
        }

        [Fact]
        public void RxBuffer_WithoutStartMarker_DropsEverything()
        {
            var bytes = StratusPacketHelper.ToArray(_Packet(new Ping()), null);
            // Overwriting the second byte breaks the start marker. GetPackets then returns null
            // and RxLength drops to 0, so the unframed bytes are discarded rather than kept.
            bytes[1] = 0x00;
            var rx = new StratusRXBuffer(4096);
            rx.PutBytes(bytes);

            Assert.Null(rx.GetPackets());
            Assert.Equal(0, rx.RxLength);
        }

        [Fact]
        public void SecureSoftwareUpdate_TwoFilesWritten_LoadBack()
        {
            // A new GUID names a fresh temp directory for this run, and the finally block deletes
            // it recursively even when an assert throws.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
            System.IO.Directory.CreateDirectory(dir);
            try
            {
                // The same 256-byte signature goes to the writer's SetParameters and to the
                // reader's LoadAndParseFile. Both helpers are also built from the same IV and key
                // bytes.
                var signature = Bytes(256, 8);
                var writer = new SecureSoftwareUpdateHelper(Bytes(16, 5), Bytes(32, 6));
                writer.SetParameters(FileType.FILE_TYPE_SECURE_UPDATE, signature);
                for (int i = 0; i < 2; i++)
                {
                    string source = System.IO.Path.Combine(dir, "f" + i);
                    // Writes two 100-byte source files with seeds 0 and 1, each added under its
                    // own destination path.
                    System.IO.File.WriteAllBytes(source, Bytes(100, i));
                    Assert.True(writer.AddFile(source, "/dest/f" + i));
                }
                string ssu = System.IO.Path.Combine(dir, "update.ssu");
                Assert.True(writer.CreateOutputFile(ssu));

                var reader = new SecureSoftwareUpdateHelper(Bytes(16, 5), Bytes(32, 6));
                // LastError is passed as the failure message, so a failed load reports the
                // reader's own reason.
                Assert.True(reader.LoadAndParseFile(ssu, signature), reader.LastError);
            }
            finally
            {
                System.IO.Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Wraps a payload in a packet whose header carries the payload's own packet type and
        /// sequence id 9. The round-trip and framing tests all build their packets here.
        /// </summary>
        private static StratusPacket _Packet(IPayload payload)
        {
            var packet = new StratusPacket();
            packet.SetPayload(payload);
            packet.SetHeader(new Header { packet_type = payload.GetPacketType(), sequence_id = 9 });
            return packet;
        }

        /// <summary>
        /// Writes the packet as the TCP client does, frames it through the receive buffer and
        /// parses it back.
        /// </summary>
        private static IStratusPacket _RoundTrip(IPayload payload, StratusCryptoHelper crypto)
        {
            var bytes = StratusPacketHelper.ToArray(_Packet(payload), crypto);
            // The buffer gets 16 bytes of capacity beyond the packet, so PutBytes, which throws
            // when data does not fit, always accepts the whole array.
            var rx = new StratusRXBuffer(bytes.Length + 16);
            rx.PutBytes(bytes);

            var lengths = rx.GetPackets();

            // Exactly one length, equal to the whole written array, shows the framing found one
            // packet with nothing left over.
            Assert.Equal(new[] { bytes.Length }, lengths);
            return StratusPacketHelper.Parse(rx.RxBuffer, 0, lengths[0], crypto);
        }

        /// <summary>
        /// Makes a byte sequence with step 7 that starts at seed·31+1 and wraps past 255. Seed 1
        /// gives 32, 39, 46, and so on. Because 7 and 256 share no factor, any two consecutive
        /// bytes differ.
        /// </summary>
        private static byte[] Bytes(int count, int seed)
        {
            return Enumerable.Range(0, count).Select(i => (byte)(seed * 31 + i * 7 + 1)).ToArray();
        }

        private static T Fill<T>(int seed) { return (T)Fill(typeof(T), seed); }

        /// <summary>
        /// A struct with every public field set: numbers from the seed, fixed arrays to their
        /// marshalled size.
        /// </summary>
        private static object Fill(Type type, int seed)
        {
            object value = Activator.CreateInstance(type);
            int n = 0;
            foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                n++;
                // Gives each field a value from 1 to 120, never zero and small enough for any
                // integer type down to sbyte. For seed 1, field 1 gets 18+1 = 19 and field 2 gets
                // 23+1 = 24.
                long v = (seed * 13 + n * 5) % 120 + 1;
                object fieldValue;
                if (f.FieldType == typeof(byte[]))
                {
                    // The length of a byte array comes from the field's MarshalAs SizeConst, so
                    // the array matches the fixed size the struct is marshalled with.
                    fieldValue = Bytes(f.GetCustomAttribute<MarshalAsAttribute>().SizeConst, seed + n);
                }
                else if (f.FieldType == typeof(double))
                {
                    // Adding 0.25 keeps the double exact in binary, so the plain Equals comparison
                    // in AssertSameFields can match it.
                    fieldValue = v + 0.25;
                }
                else
                {
                    fieldValue = Convert.ChangeType(v, f.FieldType);
                }
                f.SetValue(value, fieldValue);
            }
            return value;
        }

        /// <summary>
        /// Fills the header with seed 3, then overwrites the named count field with the real item
        /// count, converted to the field's own type. This makes the header agree with the list
        /// passed beside it. Like Fill, it works on the boxed header.
        /// </summary>
        private static T Counted<T>(string countField, int count)
        {
            object header = Fill(typeof(T), 3);
            var f = typeof(T).GetField(countField);
            f.SetValue(header, Convert.ChangeType(count, f.FieldType));
            return (T)header;
        }

        private static List<T> Items<T>(int count)
        {
            // Items use seeds 10, 11, and so on, so each list element differs from the others and
            // from the header.
            return Enumerable.Range(0, count).Select(i => Fill<T>(10 + i)).ToList();
        }

        /// <summary>
        /// Compares expected and actual field by field using the expected object's public instance
        /// fields. It recurses into lists and nested structs, and every leaf failure names
        /// Type.field.
        /// </summary>
        private static void AssertSameFields(object expected, object actual)
        {
            Assert.NotNull(actual);
            Assert.Equal(expected.GetType(), actual.GetType());
            foreach (var f in expected.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object e = f.GetValue(expected), a = f.GetValue(actual);
                // byte[] also implements IList, so it is excluded here and compared as a whole
                // sequence in the last branch.
                if (e is IList list && !(e is byte[]))
                {
                    var other = (IList)a;
                    Assert.Equal(list.Count, other.Count);
                    for (int i = 0; i < list.Count; i++)
                    {
                        AssertSameFields(list[i], other[i]);
                    }
                }
                else if (e != null && f.FieldType.IsValueType && !f.FieldType.IsPrimitive)
                {
                    AssertSameFields(e, a);
                }
                else
                {
                    // Equals handles boxed numbers and strings. Byte arrays have reference
                    // equality, so they fall back to SequenceEqual.
                    Assert.True(Equals(e, a) || (e is byte[] eb && a is byte[] ab && eb.SequenceEqual(ab)), type(expected) + "." + f.Name);
                }
            }
        }

        private static string type(object o) { return o.GetType().Name; }
    }
}
