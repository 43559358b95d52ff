/*
 * Builds a three-file recording by hand, with the .EEG naming the .PNT and the .PNT naming the
 * .LOG. It then opens it through NihonFenvezaFile. Each file starts as a zero-filled buffer. Seeks
 * then place a device block at 0, a control block at 128 and a type-specific block at 1024, and
 * the .EEG adds a data block at 7000. The main test checks that patient fields, data block timing,
 * channel names, samples and events come back as written. The other two tests expect Init to
 * return false for an unsupported device type and for a next-file link that points outside the
 * recording folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ralvaTra.Signum.FileFormats.FENVEZA;
using Xunit;

namespace ralvaTra.Signum.FileFormats.Tests
{
    /// <summary>
    /// Writes a small Nihon Kohden recording (".EEG" -> ".PNT" -> ".LOG") in the layout the reader
    /// reads and opens it through NihonFenvezaFile.
    /// </summary>
    public class NihonFenvezaFileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "nk_" + Guid.NewGuid().ToString("N"));
        private readonly string _rec;
        /// <summary>
        /// One start time feeds the device blocks, the BCD data-block header and the event clock
        /// times, so the assertions can compare against it directly.
        /// </summary>
        private static readonly DateTime _start = new DateTime(2021, 3, 5, 10, 20, 30);

        public NihonFenvezaFileTests()
        {
            _rec = Directory.CreateDirectory(Path.Combine(_dir, "rec")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static void Text(BinaryWriter w, string text, int size, char pad = '\0')
        {
            // Pads with the given character and then cuts to exactly size bytes, so every field
            // keeps its fixed width. For example, "NK01.PNT" with size 16 and a space pad becomes
            // 8 characters plus 8 spaces.
            w.Write(Encoding.ASCII.GetBytes(text.PadRight(size, pad).Substring(0, size)));
        }

        private static void DeviceBlock(BinaryWriter w, string deviceType, string nextFile)
        {
            // Writes a marker byte, the space-padded device type and the space-padded next file
            // name in order from offset 0. It then writes the start time as 14 digits at 0x40.
            w.Seek(0, SeekOrigin.Begin);
            w.Write((byte)0);
            Text(w, deviceType, 16, ' ');
            Text(w, nextFile, 16, ' ');
            w.Seek(0x40, SeekOrigin.Begin);
            Text(w, _start.ToString("yyyyMMddHHmmss"), 14);
        }

        /// <summary>Control block at 80H listing one block at address.</summary>
        private static void ControlBlock(BinaryWriter w, string deviceType, int address, int slots)
        {
            w.Seek(128, SeekOrigin.Begin);
            w.Write((byte)1);
            Text(w, deviceType, 16, ' ');
            w.Write((byte)1);
            for (int i = 0; i < slots; i++)
            {
                // Each of the slots takes a 4-byte int address plus a 16-byte name, and only slot
                // 0 carries the real address and "BLOCK1".
                w.Write(i == 0 ? address : 0);
                Text(w, i == 0 ? "BLOCK1" : "", 16, ' ');
            }
        }

        private static byte Bcd(int value)
        {
            // Packs two decimal digits into one byte, tens in the high nibble. For example, year
            // 2021 % 100 = 21 gives (2 << 4) | 1 = 0x21.
            return (byte)((value / 10) << 4 | value % 10);
        }

        private void WriteRecording(string deviceType, short[,] samples)
        {
            using (var w = new BinaryWriter(File.Create(Path.Combine(_rec, "NK01.EEG"))))
            {
                // The zero buffer fixes the file's size, so every byte the seeks skip over reads
                // as 0.
                w.Write(new byte[8192]);
                DeviceBlock(w, deviceType, "NK01.PNT");
                ControlBlock(w, deviceType, 1024, 43);
                // second-level control block at 1024, listing the data block at 7000
                w.Seek(1024, SeekOrigin.Begin);
                w.Write((byte)2);
                Text(w, deviceType, 16, ' ');
                w.Write((byte)1);
                w.Write(7000u);
                Text(w, "WAVE", 16, ' ');
                w.Seek(7000, SeekOrigin.Begin);
                w.Write((byte)3);
                Text(w, "FENVEZA DATA", 16, ' ');
                w.Write((byte)0);                         // data type
                w.Write((byte)2);                         // bytes per sample
                w.Write((byte)2);                         // mark bytes per row
                foreach (var part in new[] { _start.Year % 100, _start.Month, _start.Day, _start.Hour, _start.Minute, _start.Second })
                    w.Write(Bcd(part));
                // The test expects SampleRate 500, so the reader has to drop the 0x8000 flag bit
                // from this word (0x81F4).
                w.Write((ushort)(0x8000 | 500));          // rate, top bits are flags
                // Written as a 4-byte int; 50 tenths make 5 seconds, which matches the 10:20:30 to
                // 10:20:35 span and 00:00:05 in the .PNT file.
                w.Write(50);                              // sample number (duration in 1/10 s)
                w.Write((ushort)2048);                    // AD offset
                w.Write((ushort)4096);                    // AD range
                w.Write((byte)12);
                w.Write((byte)0);
                int channels = samples.GetLength(1);
                w.Write((byte)channels);
                for (int c = 0; c < channels; c++)
                {
                    // Each channel entry is an 8-byte code followed by two bytes, and the test
                    // expects codes 0 and 1 back as FP1 and FP2.
                    w.Write((long)c);                     // FP1, FP2, ...
                    w.Write((byte)7);
                    w.Write((byte)6);
                }
                for (int row = 0; row < samples.GetLength(0); row++)
                {
                    for (int c = 0; c < channels; c++)
                        w.Write((ushort)(samples[row, c] + 2048));
                    // The 2-byte mark word that closes each row, matching the mark bytes per row
                    // written above.
                    w.Write((ushort)0);
                }
            }

            using (var w = new BinaryWriter(File.Create(Path.Combine(_rec, "NK01.PNT"))))
            {
                w.Write(new byte[4096]);
                DeviceBlock(w, deviceType, "NK01.LOG");
                ControlBlock(w, deviceType, 1024, 43);
                w.Seek(1024, SeekOrigin.Begin);
                w.Write((byte)4);
                Text(w, "PATIENT", 16);
                w.Write((byte)0);                         // no parameter descriptors
                // Each field is a zero-filled label area followed by a zero-padded value. The
                // reader finds values only by their fixed positions, so every size here matters,
                // including those of the empty fields.
                void Field(int labelSize, string value, int size) { Text(w, "", labelSize); Text(w, value, size); }
                Field(6, "PAT-42", 12);
                Field(12, "", 12);
                Field(6, "Doe_Jane", 22);
                Field(6, "female", 8);
                Field(14, "1980/07/15", 12);
                Field(6, "40", 6);
                Field(14, "", 22);
                Field(14, "Dr Who", 22);
                Field(14, "", 6);
                Field(8, "172.5", 12);
                Field(8, "64", 12);
                foreach (var size in new[] { 182, 182, 182, 182, 182 }) Field(22, "", size);
                Field(10, "", 22);
                Field(14, "2021/03/05", 12);
                Field(10, "", 162);
                Field(12, "", 8);
                Field(12, "10:20:30", 8);
                Field(12, "10:20:35", 8);
                Field(14, "00:00:05", 8);
            }

            using (var w = new BinaryWriter(File.Create(Path.Combine(_rec, "NK01.LOG"))))
            {
                w.Write(new byte[2048]);
                DeviceBlock(w, deviceType, "");
                ControlBlock(w, "FENVEZA-2110", 1024, 43);
                w.Seek(1024, SeekOrigin.Begin);
                w.Write((byte)5);
                Text(w, "LOG", 16);
                w.Write((byte)0);
                // Of the two events written, the second has an empty name, and the test expects
                // only the named one back from the reader.
                w.Write((byte)2);                         // two events
                w.Write((byte)45);
                foreach (var (name, offset) in new[] { ("Eyes open", 2), ("", 3) })
                {
                    Text(w, name, 20);
                    // Elapsed time as six digits, for example "000002" for offset 2. The next
                    // field holds the clock time as the start plus the offset in parenthesised
                    // yyMMddHHmmss.
                    Text(w, "0000" + offset.ToString("00"), 6);
                    Text(w, _start.AddSeconds(offset).ToString("(yyMMddHHmmss)"), 14);
                    w.Write((byte)0);
                    w.Write((byte)0);
                    w.Write((byte)'1');
                    w.Write((ushort)0);
                }
            }
        }

        [Fact]
        public void WrittenRecordingOpensWithPatientSamplesAndEvents()
        {
            var samples = new short[,] { { 10, -20 }, { 30, -40 }, { 50, -60 } };
            WriteRecording("FENVEZA-2100A", samples);

            using (var file = new NihonFenvezaFile(Path.Combine(_rec, "NK01.EEG")))
            {
                Assert.True(file.Open());

                var patient = file.Patient;
                Assert.Equal("PAT-42", patient.Id);
                Assert.Equal("Doe_Jane", patient.FirstName);
                Assert.False(patient.GenderMale);
                Assert.Equal(new DateTime(1980, 7, 15), patient.DateOfBirth);
                Assert.Equal(172.5, patient.Height);

                var block = file.FenvezaFile.Fenveza2mControlBlocks.Single().FenvezaDataBlocks.Single();
                Assert.Equal(_start, block.StartTime);
                Assert.Equal(500, block.SampleRate);
                Assert.Equal(new[] { "FP1", "FP2" }, block.Channels.Select(c => c.Name));

                // Byte count for all rows: 6 samples × 2 bytes = 12, plus 3 rows × 2 mark bytes =
                // 6, making 18 bytes, or three rows of 6 bytes.
                block.ReadChannelData(0, samples.Length * 2 + 3 * 2);
                Assert.Equal(new short[] { 10, 30, 50 }, block.Channels[0].Data);
                Assert.Equal(new short[] { -20, -40, -60 }, block.Channels[1].Data);

                var evt = file.LogFile.EventsDataBlocks.Single().Events.Single();
                Assert.Equal("Eyes open", evt.EventName);
                Assert.Equal(_start.AddSeconds(2), evt.ClockTime);
                Assert.Equal(TimeSpan.FromSeconds(2), evt.ElapsedTime);
            }
        }

        [Fact]
        public void UnsupportedDeviceIsRefused()
        {
            WriteRecording("EEG-9999", new short[,] { { 1 } });

            Assert.False(new NihonFenvezaFile(Path.Combine(_rec, "NK01.EEG")).Init());
        }

        [Fact]
        public void LinkLeavingTheFolderIsRefused()
        {
            WriteRecording("FENVEZA-1100", new short[,] { { 1 } });
            // The copy makes the linked file exist one level up, so the refusal comes from where
            // the link points and not from a missing file.
            File.Copy(Path.Combine(_rec, "NK01.PNT"), Path.Combine(_dir, "NK01.PNT"));
            // File.OpenWrite does not truncate, so only the device block at the start is rewritten
            // and the rest of the .EEG stays intact.
            using (var w = new BinaryWriter(File.OpenWrite(Path.Combine(_rec, "NK01.EEG"))))
            {
                DeviceBlock(w, "FENVEZA-1100", "../NK01.PNT");
            }

            Assert.False(new NihonFenvezaFile(Path.Combine(_rec, "NK01.EEG")).Init());
        }
    }
}
