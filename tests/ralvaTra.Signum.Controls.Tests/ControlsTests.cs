/*
 * Covers drawing and helper routines used by the signal controls. The Bresenham and BresenhamDraw
 * routines draw into uint ARGB buffers, where pixel (x, y) sits at index y × width + x. Other
 * tests place a sensor on the head from its azimuth and longitude, and decide whether the montage
 * trace editor expects an active or a reference input next. The rest count spectrum samples per
 * segment, drop negative scale values while moving the selection, and strip a database name down
 * to letters and digits.
 */
using System;
using System.Linq;
using ralvaTra.Signum.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Xunit;

namespace ralvaTra.Signum.Controls.Tests
{
    public class ControlsTests
    {
        [Fact]
        public void PolylineIsDrawnOpaqueAlongItsPoints()
        {
            var map = new uint[10 * 5];
            // Draws from (0, 2) to (9, 2) in a 10 × 5 buffer. The colour's alpha is 0, but every
            // drawn pixel must read back with alpha FF.
            Bresenham.Polyline(map, 10, 5, new[] { 0, 9 }, new[] { 2, 2 }, 0x00FF0000u);
            Assert.All(Enumerable.Range(0, 10), x => Assert.Equal(0xFFFF0000u, map[2 * 10 + x]));
            // Exactly ten non-zero pixels means nothing was drawn outside row 2.
            Assert.Equal(10, map.Count(p => p != 0));
        }

        [Fact]
        public void ConfidenceBandIsBlendedAndTheLineStaysOpaque()
        {
            var map = new uint[4 * 10];
            // The buffer is 4 wide and 10 high. The asserted line pixel is in row 5, a band pixel
            // in row 3, and row 0 must stay empty.
            Bresenham.PolylineWithConfidence(map, 4, 10, new[] { 0, 3 }, new[] { 5, 5 }, new[] { 8, 8 }, new[] { 2, 2 },
                new[] { 0u, 0x000000FFu }, 0.5);
            // The line pixel is opaque blue even though the blue colour entry has alpha 0.
            Assert.Equal(0xFF0000FFu, map[5 * 4 + 1]);
            // band row 3: half of the blue over an empty pixel
            Assert.Equal(0xFF00007Fu, map[3 * 4 + 1]);
            Assert.Equal(0u, map[0 * 4 + 1]);
        }

        [Fact]
        public void HalfTransparentRectangleBlendsEachColourChannel()
        {
            var map = new[] { 0xFF404040u };
            // Blending channel 0x40 (64) with 0x80 (128) at alpha 0x80 gives 0x60 (96), about 64 +
            // 64 × 0.5. The result is opaque.
            BresenhamDraw.Rectangle(map, 1, 1, 0, 0, 1, 1, 0x80808080u);
            Assert.Equal(0xFF606060u, map[0]);
        }

        [Theory]
        [InlineData(90, 0, 100, 0)]
        [InlineData(45, 90, 0, 50)]
        public void SensorPositionOnTheHeadFollowsAzimuthAndLongitude(double azimuth, double longitude, double x, double y)
        {
            double px, py;
            // With radius 100, azimuth 90 and longitude 0 give (100, 0), and azimuth 45 with
            // longitude 90 gives (0, 50). Both are compared to six decimal places.
            CoordinateHelper.GetCoordinates(new Label("C3", null, null, longitude, azimuth), 100, out px, out py);
            Assert.Equal(x, px, 6);
            Assert.Equal(y, py, 6);
        }

        [Fact]
        public void TraceEditorWaitsForTheReferenceOnlyAfterAUnipolarActive()
        {
            var eeg = new SeriesDescription(Guid.NewGuid(), "EEG", false, "uV", Polarity.NA, 0, 0);
            var bipolar = new SeriesDescription(Guid.NewGuid(), "ECG", true, "uV", Polarity.NA, 0, 0);
            var labels = new[] { new Label("C3", eeg, null), new Label("ECG", bipolar, null), new Label("A1", eeg, null) };

            // For C3 on the non-bipolar EEG series, an active pick asks for a reference next. Once
            // A1 is chosen the trace goes back to Active and reports A1 as its reference name.
            var trace = new MontageTrace("C3", null, labels) { SelectedInputType = InputType.Active };
            Assert.Equal(InputType.Reference, trace.NextInputType);
            trace.SelectedInputType = InputType.Reference;
            trace.Reference = labels[2];
            Assert.Equal(InputType.Active, trace.NextInputType);
            Assert.Equal("A1", trace.ReferenceName);

            // ECG is on a bipolar series, so after an active pick the trace asks for another
            // active input.
            var ecg = new MontageTrace("ECG", null, labels) { SelectedInputType = InputType.Active };
            Assert.Equal(InputType.Active, ecg.NextInputType);
            // started with the common reference: complete at once
            Assert.Equal(InputType.Active, new MontageTrace("C3", "A1", labels).NextInputType);
        }

        [Fact]
        public void SpectrumSamplesOfASegmentCountEveryStartedBlock()
        {
            var serie = new FloatSerie { SamplingRate = new SamplingRate(2) };
            var start = new DateTime(2020, 1, 1);
            // At 2 Hz a 125-second segment starts five 30-second blocks (125 / 30 ≈ 4.2, counted
            // up to 5), so 5 × 30 × 2 = 300 samples. A block length of 0 gives 0.
            Assert.Equal(5u * 60u, serie.GetSamplesInSegment(new Segment(start, start.AddSeconds(125)), 30));
            Assert.Equal(0u, serie.GetSamplesInSegment(new Segment(start, start.AddSeconds(125)), 0));
        }

        [Fact]
        public void NegativeScaleValuesAreDroppedAndTheSelectionMoves()
        {
            var values = new ValuesWithUnit(new double[] { -50, 0, 50 }, "uV", "Items", "Selected");
            // The selected value -50 is removed, so the selection moves to 0. A second call
            // returns false because no negative value is left.
            values.Select(-50);
            Assert.True(values.RemoveNegativeValues());
            Assert.Equal(new double[] { 0, 50 }, values.Items.Select(i => i.Value));
            Assert.Equal(0, values.SelectedValue.Value);
            Assert.False(values.RemoveNegativeValues());
        }

        [Fact]
        public void DatabaseNameKeepsOnlyLettersAndDigits()
        {
            string name;
            // "my-db 1" returns false and puts out "mydb1"; "Signum2" is already alphanumeric and
            // returns true.
            Assert.False("my-db 1".VerifyAlphaNumeric(out name));
            Assert.Equal("mydb1", name);
            Assert.True("Signum2".VerifyAlphaNumeric(out name));
        }
    }
}
