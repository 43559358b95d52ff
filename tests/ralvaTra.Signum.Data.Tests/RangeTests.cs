/*
 * Checks three range computations. ExcludeSectionCalculator keeps the parts of a segment outside
 * merged exclude events, and VideoSyncInfo.Prune makes one clip per kept range with its sync
 * positions at the range bounds. Halfwaves serializes items to bytes and back and drops a trailing
 * partial record.
 */
using System;
using System.Linq;
using ralvaTra.Patient.Data;
using Xunit;

namespace ralvaTra.Signum.Data.Tests
{
    public class RangeTests
    {
        private static readonly DateTime _t0 = new DateTime(2020, 1, 1, 10, 0, 0);

        [Fact]
        public void ExcludeSectionsKeepTheExamOutsideMergedExcludeEvents()
        {
            var segments = new Segments(new[] { new Segment(_t0, _t0.AddSeconds(60)) }, false);
            var events = new EventCollection(new[]
            {
                new EventMarker(_t0.AddSeconds(10), TimeSpan.FromSeconds(10), EventTypes.ExcludeEvent),
                new EventMarker(_t0.AddSeconds(15), TimeSpan.FromSeconds(15), EventTypes.ExcludeEvent),
                // Ends 50 ms past a whole second, which the end rounding lets go.
                new EventMarker(_t0.AddSeconds(40), TimeSpan.FromMilliseconds(4050), EventTypes.ExcludeEvent),
                new EventMarker(_t0.AddSeconds(50), TimeSpan.FromSeconds(5), Guid.NewGuid()),
            }, false);

            // Traced on 0–60 s: the events at 10–20 and 15–30 overlap and merge into 10–30, and
            // 40–44.05 has its end rounded to 44. The 50 s event has a new Guid as its type rather
            // than ExcludeEvent and is ignored. That leaves 0–10, 30–40 and 44–60.
            var kept = new ExcludeSectionCalculator().ExcludeSectionsFromFullExam(segments, events)
                .Select(r => (r.Start - _t0).TotalSeconds + "-" + (r.End - _t0).TotalSeconds);

            Assert.Equal(new[] { "0-10", "30-40", "44-60" }, kept);
        }

        [Fact]
        public void PruneMakesOneClipPerKeptRangeWithSyncPointsAtItsBounds()
        {
            var file = new VideoFile("a.avi", new[]
            {
                new VideoFENVEZASyncPoint(_t0, true, _t0, TimeSpan.Zero, "a.avi"),
                new VideoFENVEZASyncPoint(_t0.AddSeconds(60), true, _t0.AddSeconds(60), TimeSpan.FromSeconds(60), "a.avi"),
            });
            var info = new VideoSyncInfo(new[] { file });

            // Both ranges keep data and video; the second passes null as the video type and still
            // yields a clip.
            var clips = info.Prune(new IPruneInfo[]
            {
                new PruneInfo3(_t0.AddSeconds(10), _t0.AddSeconds(20), PruneTypes.KeepFENVEZAAndVideo, PruneVideoTypes.KeepVideoBoth),
                new PruneInfo3(_t0.AddSeconds(30), _t0.AddSeconds(40), PruneTypes.KeepFENVEZAAndVideo, null),
            }).VideoFiles;

            // The sync points map 0 s to 0 s and 60 s to 60 s, so each clip's video positions
            // equal its range's offsets from _t0.
            Assert.Equal(new[] { "10-20", "30-40" }, clips.Select(c => c.FirstVideoPosition.TotalSeconds + "-" + c.LastVideoPosition.TotalSeconds));
            Assert.All(clips, c => Assert.Equal("a.avi", c.VideoFileName));
        }

        [Fact]
        public void HalfwavesRoundTripAndATruncatedRecordIsDropped()
        {
            byte[] bytes = new HalfwaveItem(50, 0.02, true, 7, -3.5).Bytes.Concat(new HalfwaveItem(20, 0.04, false, 9, 1.25).Bytes).ToArray();

            var back = new Halfwaves { Serialized = bytes };
            // Dropping the last byte leaves the second record short, so only the first record is
            // parsed.
            var cut = new Halfwaves { Serialized = bytes.Take(bytes.Length - 1).ToArray() };

            Assert.Equal(new[] { 50.0, 20.0 }, back.Amplitudes);
            Assert.Equal(9, back.HalfwaveItems[1].SampleIndex);
            // Reserializing the parsed items gives back the same bytes.
            Assert.Equal(bytes, back.Serialized);
            Assert.Equal(1, cut.Count);
        }
    }
}
