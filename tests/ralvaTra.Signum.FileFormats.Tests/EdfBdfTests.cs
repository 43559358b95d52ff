/*
 * Exercises the EDF and BDF readers. An exam written in the native format is exported to EDF and
 * read back, and a hand-built BDF+ file is read through BDFFile. A header is assembled from parsed
 * signal fields, and a non-EDF file must fail to open. Each test instance gets its own temporary
 * directory, created in the constructor and deleted recursively in Dispose, so tests do not share
 * files. The Field helper writes fixed-width ASCII fields as EDF headers lay them out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.FileFormats.Signum;
using Xunit;

namespace ralvaTra.Signum.FileFormats.Tests
{
    public class EdfBdfTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "edf_" + Guid.NewGuid().ToString("N"));

        public EdfBdfTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ExamExportedToEdfReadsBackSamplesLabelsAndAnnotations()
        {
            var examId = Guid.NewGuid();
            var source = new SignumDataAccessWithVerification();
            // CreateFrom takes the opened source, which is closed in finally so its file is
            // released before Dispose removes the directory.
            Assert.True(source.Open(examId, ExamFixture.Write(_dir, examId), true));
            var edfPath = Path.Combine(_dir, "export.edf");
            try
            {
                new EdfDataAccess().CreateFrom(source, new PatientInfo { Id = "P1", LastName = "Doe", FirstName = "Jane" },
                    new ExamInfo { ExamId = examId, Id = "E1", RecordedDate = ExamFixture.Start }, new VisitInfo(), edfPath, new TaskProgress());
            }
            finally
            {
                source.Close();
            }

            var edf = new EdfDataAccess();
            Assert.True(edf.Open(Guid.Empty, edfPath, true));
            try
            {
                // The export must keep channel names and order, and two seconds read from the
                // start must equal the fixture's sample function exactly.
                Assert.Equal(ExamFixture.Channels, edf.Labels.Select(l => l.Name));
                edf.Read(ExamFixture.Start, 2, null, out IPacket packet);
                var storage = (StoragePacket)packet;
                for (int c = 0; c < ExamFixture.Channels.Length; c++)
                    Assert.Equal(Enumerable.Range(0, 2 * ExamFixture.Rate).Select(n => ExamFixture.Sample(c, n)), ((StorageSerieShort)storage[c]).Samples);

                // The "eyes closed" annotation must reappear as an event 1 s after the recording
                // start.
                var events = (EventCollection)edf.ReadInfo(InfoTypes.EventCollectionInfo, Guid.Empty);
                Assert.Contains(events, e => e.Annotation == "eyes closed" && e.StartTime == ExamFixture.Start.AddSeconds(1));
            }
            finally
            {
                edf.Close();
            }
        }

        private static void Field(List<byte> header, string text, int size)
        {
            // PadRight then Substring forces exactly size bytes: "uV" with size 8 becomes "uV"
            // plus six spaces, and a 20-character text with size 16 loses its last four.
            header.AddRange(Encoding.ASCII.GetBytes(text.PadRight(size).Substring(0, size)));
        }

        /// <summary>
        /// A BDF+ file of two 24-bit channels at 256 Hz, two one-second records, and an annotation
        /// channel carrying "spike" at 1.5 s.
        /// </summary>
        private static string WriteBdf(string directory, DateTime start, Func<int, int, int> sample)
        {
            // Each record lasts one second, so a signal channel holds 256 samples per record and
            // the annotation channel 20 three-byte samples, 60 bytes of text per record.
            const int rate = 256, annotationSamples = 20, records = 2;
            var labels = new[] { "FENVEZA C3-Ref", "FENVEZA C4-Ref", "BDF Annotations" };
            // A BDF file begins with byte 0xFF and a 7-byte identifier field where EDF has an
            // 8-byte ASCII version field.
            var header = new List<byte> { 0xFF };
            Field(header, "BIOSEMI", 7);
            Field(header, "P2 X X X", 80);
            Field(header, "Startdate " + start.ToString("dd-MMM-yyyy", EdfHelper.FormatProvider) + " E2 X X", 80);
            Field(header, start.ToString("dd.MM.yy"), 8);
            Field(header, start.ToString("HH.mm.ss"), 8);
            // The header size is 256 bytes for the fixed part plus 256 per signal, so with three
            // signals it is 1024.
            Field(header, (256 * (labels.Length + 1)).ToString(), 8);
            // BDF+C marks a continuous BDF+ recording, whose records each carry a time-keeping
            // annotation.
            Field(header, "BDF+C", 44);
            Field(header, records.ToString(), 8);
            Field(header, "1", 8);
            Field(header, labels.Length.ToString(), 4);
            foreach (var l in labels) Field(header, l, 16);
            foreach (var l in labels) Field(header, "", 80);
            // The annotation channel has no unit and a physical range of -1 to 1, while the signal
            // channels use uV from -262144 to 262143 against the full 24-bit digital range.
            foreach (var l in labels) Field(header, l.StartsWith("BDF") ? "" : "uV", 8);
            foreach (var l in labels) Field(header, l.StartsWith("BDF") ? "-1" : "-262144", 8);
            foreach (var l in labels) Field(header, l.StartsWith("BDF") ? "1" : "262143", 8);
            foreach (var l in labels) Field(header, "-8388608", 8);
            foreach (var l in labels) Field(header, "8388607", 8);
            foreach (var l in labels) Field(header, "", 80);
            // Samples per record are 256 for each signal and 20 for the annotation channel,
            // matching what the data loop writes.
            foreach (var l in labels) Field(header, (l.StartsWith("BDF") ? annotationSamples : rate).ToString(), 8);
            foreach (var l in labels) Field(header, "", 32);

            var data = new List<byte>(header);
            for (int r = 0; r < records; r++)
            {
                for (int c = 0; c < 2; c++)
                    for (int n = 0; n < rate; n++)
                        data.AddRange(BitConverter.GetBytes(sample(c, r * rate + n)).Take(3));
                // Each record opens with a time-keeping entry: "+r", two 0x14 separators and a
                // zero byte. Record 1 also carries "spike" at onset +1.5, measured from the
                // recording start.
                var tal = "+" + r + "\u0014\u0014\0" + (r == 1 ? "+1.5\u0014spike\u0014\0" : "");
                // Zero padding to 60 bytes fills the annotation channel's 20 three-byte samples
                // exactly.
                data.AddRange(Encoding.ASCII.GetBytes(tal.PadRight(annotationSamples * 3, '\0')));
            }
            var path = Path.Combine(directory, "00001_00001.bdf");
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        [Fact]
        public void BdfFileReadsBackSamplesLabelsAndAnnotations()
        {
            var start = new DateTime(2023, 5, 6, 7, 8, 9);
            // Channel 0 gets negative and channel 1 positive values of n * 3001 mod 8000000, so
            // both signs are checked and every value fits in 24 bits.
            Func<int, int, int> sample = (c, n) => (c == 0 ? -1 : 1) * (n * 3001 % 8000000);
            var path = WriteBdf(_dir, start, sample);

            // BDFDataAccess also builds a Patient.Data exam entity from the header, which needs WPF
            // (PresentationCore) and can't load under Mono; the file is read through BDFFile.
            var bdf = new BDFFile();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Open on the stream is followed by LoadInfo, the order in which this reader is
                // used here before Header and GetEvents are touched.
                Assert.True(bdf.Open(stream, null));
                bdf.LoadInfo();
                // The file labels read "FENVEZA C3-Ref" and "FENVEZA C4-Ref", yet the active names
                // are expected as C3 and C4.
                Assert.Equal(new[] { "C3", "C4" }, bdf.Header.ActiveLabelNames.Take(2));
                Assert.Equal(start, bdf.Header.RecordingStart);

                // Two records of 256 samples need 512 ints per signal channel, and the annotation
                // channel gets an empty array; asked for 2 records from record 0, ReadBdf must
                // report 2.
                var data = new[] { new int[512], new int[512], new int[0] };
                Assert.Equal(2, bdf.ReadBdf(ref data, 0, 2));
                for (int c = 0; c < 2; c++)
                    Assert.Equal(Enumerable.Range(0, 512).Select(n => sample(c, n)), data[c]);

                // The spike entry in record 1 has onset +1.5, which must map to 1.5 s after the
                // header start time.
                Assert.Contains(bdf.GetEvents(), e => e.Annotation == "spike" && e.StartTime == start.AddSeconds(1.5));
            }
        }

        [Fact]
        public void HeaderBuiltFromValuesWithParsedSignalRecordIsValidAndReady()
        {
            var record = new List<byte>();
            Field(record, "FENVEZA C3-Ref", 16);
            Field(record, "", 80);
            Field(record, "uV", 8);
            Field(record, "-3276.8", 8);
            Field(record, "3276.7", 8);
            Field(record, "-32768", 8);
            Field(record, "32767", 8);
            Field(record, "", 80);
            Field(record, "256", 8);
            Field(record, "", 32);
            // The signal record is 16+80+8+8+8+8+8+80+8+32 = 256 bytes, with physical -3276.8 to
            // 3276.7 against digital -32768 to 32767.
            var signals = new EdfHeaderRecord(1, record.ToArray(), null, 2);
            Assert.True(signals.IsValid);

            // A header assembled in memory from these values and the parsed signal record must be
            // both valid and ready.
            var header = new EdfHeader(0, "X X X X", "Startdate X X X X", new DateTime(2023, 5, 6, 7, 8, 9), 512, 1, 1, 1, "EDF+C", signals);
            Assert.True(header.IsValid);
            Assert.True(header.IsReady);
        }

        [Fact]
        public void FileWithoutEdfHeaderDoesNotOpen()
        {
            var path = Path.Combine(_dir, "broken.edf");
            // Plain text has no EDF header, so Open must return false instead of throwing.
            File.WriteAllText(path, "not an EDF file");

            Assert.False(new EdfDataAccess().Open(Guid.Empty, path, true));
        }
    }
}
