/*
 * Tests the IPruneInfo list operations with times given as second offsets from one fixed instant.
 * _Prune builds a PruneInfo3 from those offsets and _Text prints one back as "start-end type", so
 * each expected result reads as a plain string. The expected lists pin down how SplitMerge, Merge
 * and Intersect treat overlaps, touching ranges, types and cuts.
 */
using System;
using System.Linq;
using ralvaTra.Patient.Data;
using Toolbox.Utils.Interfaces;
using Xunit;

namespace ralvaTra.Patient.Data.Tests
{
    public class PruneInfoTests
    {
        private static readonly DateTime _t0 = new DateTime(2020, 1, 1, 10, 0, 0);

        private static PruneInfo3 _Prune(int start, int end, PruneTypes type, PruneVideoTypes? video = null)
        {
            return new PruneInfo3(_t0.AddSeconds(start), _t0.AddSeconds(end), type, video);
        }

        private static string _Text(IPruneInfo p)
        {
            // A prune from _t0+2s to _t0+7s that keeps video prints as "2-7 KeepFENVEZAAndVideo".
            return (p.Start - _t0).TotalSeconds + "-" + (p.End - _t0).TotalSeconds + " " + p.PruneType;
        }

        [Fact]
        public void SplitMergeKeepsVideoWhereAnyOverlappingPruneKeepsItAndJoinsEqualNeighbours()
        {
            var prunes = new IPruneInfo[]
            {
                _Prune(0, 5, PruneTypes.KeepFENVEZAOnly),
                _Prune(2, 4, PruneTypes.KeepFENVEZAAndVideo),
                _Prune(3, 7, PruneTypes.KeepFENVEZAAndVideo),
                _Prune(10, 12, PruneTypes.KeepFENVEZAOnly),
            };

            // Traced: 0-5 keeps only FENVEZA while 2-4 and 3-7 keep video, so seconds 2 to 7 keep
            // video and 0-2 stays FENVEZA-only. The video pieces 2-4 and 3-7 join into 2-7, and
            // 10-12 overlaps nothing and stays as it is.
            Assert.Equal(new[] { "0-2 KeepFENVEZAOnly", "2-7 KeepFENVEZAAndVideo", "10-12 KeepFENVEZAOnly" },
                prunes.SplitMerge().Select(_Text));
        }

        [Fact]
        public void MergeLeavesItsInputAloneAndMergesOnlyWhatCanMergeAllows()
        {
            var first = _Prune(0, 2, PruneTypes.KeepFENVEZAOnly);
            var prunes = new IPruneInfo[] { first, _Prune(2, 5, PruneTypes.KeepFENVEZAOnly), _Prune(4, 6, PruneTypes.KeepFENVEZAAndVideo) };

            // The touching 0-2 and 2-5 of the same type join into 0-5, while 4-6 of the other type
            // overlaps but stays apart. The last assert shows that the first input still ends at
            // 2s after the merge.
            Assert.Equal(new[] { "0-5 KeepFENVEZAOnly", "4-6 KeepFENVEZAAndVideo" }, prunes.Merge().Select(_Text));
            Assert.Equal(_t0.AddSeconds(2), first.End);
        }

        [Fact]
        public void IntersectCutsThePrunesToTheSegmentsAndKeepsThePruneSettings()
        {
            var segments = new IRange<DateTime>[] { new DateTimeRange(_t0, _t0.AddSeconds(10)) };
            var prunes = new IPruneInfo[] { _Prune(-5, 3, PruneTypes.KeepFENVEZAOnly), _Prune(8, 20, PruneTypes.KeepFENVEZAAndVideo, PruneVideoTypes.KeepOnlyVideo2) };

            var result = segments.Intersect(prunes).ToList();

            // The prune from -5 to 3 is cut at the segment start 0 and the one from 8 to 20 at the
            // segment end 10, and the second keeps its video type through the cut.
            Assert.Equal(new[] { "0-3 KeepFENVEZAOnly", "8-10 KeepFENVEZAAndVideo" }, result.Select(_Text));
            Assert.Equal(PruneVideoTypes.KeepOnlyVideo2, result[1].PruneVideoType);
        }
    }
}
