/*
 * Builds the amplifier setup and one-second storage packets from Channels and Rate. Write then
 * drives SignumDataAccessWithVerification in this order: Create, label info, StartRecording2 with
 * the setup and first packet, two more packets, StopRecording, annotation and montage info, and
 * finally Close. The file extension comes from the current brand, and Write returns the path so
 * callers can open the file.
 */
using System;
using System.IO;
using System.Linq;
using ralvaTra.Branding;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Signum;

namespace ralvaTra.Signum.FileFormats.Tests
{
    /// <summary>
    /// Writes a two-channel Signum exam at 256 Hz: two seconds, a gap, one more second (two
    /// segments), one annotation and one montage. Sample n of channel c is c * 1000 + n % 500.
    /// </summary>
    internal static class ExamFixture
    {
        /// <summary>
        /// Every channel and each packet use this rate, so one packet holds 256 samples per
        /// channel.
        /// </summary>
        public const int Rate = 256;
        public static readonly string[] Channels = { "Fp1", "Fp2" };
        public static readonly DateTime Start = new DateTime(2024, 1, 2, 3, 4, 5);
        /// <summary>
        /// Ten seconds after Start; with only two one-second packets before it, 2–10 s is a gap
        /// between the two segments.
        /// </summary>
        public static readonly DateTime SecondSegment = Start.AddSeconds(10);
        public static readonly Guid DisplayId = ContextTypes.MontageTypeId.ReviewMontage;

        public static short Sample(int channel, int n)
        {
            // Worked: channel 1, sample 600 gives 1000 + 600 % 500 = 1100; the two channels stay
            // within 0..1499, well inside short.
            return (short)(channel * 1000 + n % 500);
        }

        public static AmplifierSetup Setup()
        {
            // One input per channel, each with a new id that the channel description at the same
            // index refers to.
            var inputs = Channels.Select(name => new AmplifierInput { AmplifierInputId = Guid.NewGuid() }).ToArray();
            // Channel index, rate, resolution 0.1 and short data type match what Packet writes, so
            // the setup agrees with the data.
            var channels = Channels.Select((name, i) => new ChannelDescription
            {
                Name = name,
                AmplifierInputId = inputs[i].AmplifierInputId,
                ChannelIndex = (short)i,
                LabelType = "FENVEZA",
                TraceName = name + "-Ref",
                SamplingRate = new SamplingRate(Rate),
                Resolution = 0.1,
                DataType = typeof(short).FullName,
                SeriesDescriptionId = SeriesDescriptions.FENVEZA,
                DatasourceId = DatasourceTypes.RawData,
                PhysicalDimension = "uV",
            });
            return new AmplifierSetup
            {
                Name = "test",
                AmplifierSetupId = Guid.NewGuid(),
                Channels = new ChannelDescriptions(channels),
                CommonSamplingRate = new SamplingRate(Rate),
                Amplifier = new AmplifierDescription { AmplifierDescriptionId = Guid.NewGuid(), Name = "test amplifier", AmplifierInputs = inputs },
            };
        }

        /// <summary>One second from sample number first.</summary>
        public static StoragePacket Packet(DateTime timestamp, int first)
        {
            // The timestamp is used as given, so any gap comes only from the times the caller
            // passes.
            var packet = new StoragePacket { Timestamp = timestamp, Duration = TimeSpan.FromSeconds(1), BaseSamplingRate = new SamplingRate(Rate) };
            for (int c = 0; c < Channels.Length; c++)
            {
                var serie = new StorageSerieShort(Channels[c], (short)c, new SamplingRate(Rate), 0, 0.1, SeriesDescriptions.FENVEZA);
                // Sample numbers run on from first, so packets starting at 0, Rate and 2 * Rate
                // continue the pattern even across the gap.
                serie.Add(Enumerable.Range(first, Rate).Select(n => Sample(c, n)).ToArray());
                packet.Add(serie);
            }
            return packet;
        }

        public static string Write(string directory, Guid examId)
        {
            // The extension is asked of the current brand, so the file name follows whatever brand
            // is active.
            var path = Path.Combine(directory, "exam" + BrandHelper.GetBrand().GetFENVEZAFileExtension());
            var access = new SignumDataAccessWithVerification();
            access.Create(examId, "tester", path);
            access.WriteInfo(DateTime.Now, new LabelCollection(Channels.Select(name => new Label(name, new SeriesDescription(SeriesDescriptions.FENVEZA), null))));
            // Recording opens with the setup and the first packet (sample 0 at Start); the next
            // two packets start at samples 256 and 512.
            access.StartRecording2(Setup(), Packet(Start, 0));
            access.Write(Packet(Start.AddSeconds(1), Rate));
            access.Write(Packet(SecondSegment, 2 * Rate));
            access.StopRecording();
            // The annotation is written after StopRecording and covers the second recorded second.
            access.WriteInfo(DateTime.Now, new EventMarker(Start.AddSeconds(1), TimeSpan.FromSeconds(1), EventTypes.Annotation, "eyes closed"));
            var traces = Channels.Select((name, i) => new MontageTrace(name, "Ref")).ToArray();
            access.WriteInfo(DateTime.Now, new Montage("Referential", Guid.NewGuid(), DisplayId, traces, 0));
            access.Close();
            return path;
        }
    }
}
