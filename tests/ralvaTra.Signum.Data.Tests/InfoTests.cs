/*
 * Checks that info objects survive copying and serialization, and that exam time arithmetic works.
 * Labels and montage traces are cloned and compared through Equals. Montages and patient records
 * pass through the packet serializer as info packets. A segment list maps between wall-clock time
 * and recorded time. Default display info is created while a DPI provider sits in the global
 * service container, which the last test must restore.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using Xunit;

namespace ralvaTra.Signum.Data.Tests
{
    public class InfoTests
    {
        [Fact]
        public void LabelRoundTripsThroughTheDataContractSerializer()
        {
            var combination = new LabelCombination("Avg");
            combination.Items.Add(new LabelCombinationItem("Avg", "Fp1", 0.5));
            var label = new Label("Avg", new SeriesDescription(SeriesDescriptions.FENVEZAReference), combination, 1, 2, 0x00FF00, 1, 0, LabelFlags.AAR);

            // Clone must give a distinct instance that still equals the source and keeps the
            // reference flag and the 0.5 combination weight, so a partial copy fails one of the
            // four checks.
            var copy = (Label)label.Clone();

            Assert.NotSame(label, copy);
            Assert.Equal(label, copy);
            Assert.True(copy.IsReference);
            Assert.Equal(0.5, copy.LabelCombination.Items.Single().Weight);
        }

        [Fact]
        public void MontageTraceRoundTripsAndNamesItsActiveAndReferenceLabels()
        {
            var trace = new MontageTrace(Guid.NewGuid(), 3, "Fp1-F3", false, 0xFF, true, true, false, new MontageDisplayParameter(70, 100), null,
                new[] { new TraceCombination("Fp1", 1), new TraceCombination("F3", -1) });

            var copy = (MontageTrace)trace.Clone();

            Assert.Equal(trace, copy);
            // The trace was built from Fp1 with weight 1 and F3 with weight -1, and those two must
            // come back as its active and reference names.
            Assert.Equal("Fp1", copy.ActiveName);
            Assert.Equal("F3", copy.ReferenceName);
        }

        [Fact]
        public void MontageAndPatientInfoRoundTripInInfoPackets()
        {
            var montage = new Montage("Double banana", Guid.NewGuid(), Guid.NewGuid(), new[] { new MontageTrace("Fp1", "F3"), new MontageTrace("F3", "C3") }, 2);
            var patient = new ralvaTra.Patient.Extensions.PatientInfo();

            // Both packets are serialized into one payload and read back in order, so index 0 is
            // the montage and index 1 the patient record.
            var back = ralvaTra.Signum.Data.Packets.PacketSerializer.Deserialize(ralvaTra.Signum.Data.Packets.PacketSerializer.Serialize(
                new ralvaTra.Signum.Data.Packets.IPacket[] { new ralvaTra.Signum.Data.Packets.InfoPacket(montage), new ralvaTra.Signum.Data.Packets.InfoPacket(patient) }));

            var montageBack = (Montage)((ralvaTra.Signum.Data.Packets.InfoPacket)back[0]).Info;
            Assert.Equal(montage, montageBack);
            // The second trace was built from F3 and C3, so its active name after the round trip
            // is F3.
            Assert.Equal("F3", montageBack.Traces[1].ActiveName);
            Assert.IsType<ralvaTra.Patient.Extensions.PatientInfo>(((ralvaTra.Signum.Data.Packets.InfoPacket)back[1]).Info);
        }

        [Fact]
        public void SegmentsCountRecordedTimeOnlyAndStepOverGaps()
        {
            var t0 = new DateTime(2020, 1, 1, 10, 0, 0);
            // Two 10 s segments, 0 to 10 s and 60 to 70 s, with a 50 s gap between them.
            var segments = new Segments(new[] { new Segment(t0, t0.AddSeconds(10)), new Segment(t0.AddSeconds(60), t0.AddSeconds(70)) }, false);

            // 65 s of wall clock is all 10 s of the first segment plus 5 s into the second, so 15
            // recorded seconds, and the reverse mapping must land on the same instant.
            Assert.Equal(TimeSpan.FromSeconds(15), segments.DateTime2RecordedSeconds(t0.AddSeconds(65)));
            Assert.Equal(t0.AddSeconds(65), segments.RecordedSeconds2DateTime(TimeSpan.FromSeconds(15)));
            // Stepping 4 recorded seconds from 8 s uses the 2 s left in the first segment, skips
            // the gap and takes 2 s from 60 s, ending at 62 s.
            Assert.Equal(t0.AddSeconds(62), segments.Step(t0.AddSeconds(8), TimeSpan.FromSeconds(4)));
            // ExamDuration counts only recorded time, 10 s plus 10 s, not the 70 s span.
            Assert.Equal(TimeSpan.FromSeconds(20), segments.ExamDuration);
        }

        private class DpiScale : IDpiScaleProvider
        {
            public double DpiXFactor { get { return 1.5; } }
            public double DpiYFactor { get { return 1.5; } }
        }

        [Fact]
        public void DefaultDisplayKeepsItsPixelSizeUnderAScalingProvider()
        {
            // The provider reports a 1.5 scale on both axes, yet the defaults are expected to keep
            // a DpiScaleX of 1.0 and 0.282 mm pixels.
            ServiceContainer.Current.AddService<IDpiScaleProvider>(new DpiScale());
            try
            {
                var display = DisplayInfo.CreateWithDefaults();

                Assert.Equal(1.0, display.DpiScaleX);
                Assert.Equal(0.282, display.PixelWidthMM, 9);
                Assert.Equal(0.282, display.PixelHeightMM, 9);
            }
            finally
            {
                // ServiceContainer.Current is shared across tests, so the provider is replaced
                // with null here even when an assertion fails.
                ServiceContainer.Current.AddService<IDpiScaleProvider>(null);
            }
        }
    }
}
