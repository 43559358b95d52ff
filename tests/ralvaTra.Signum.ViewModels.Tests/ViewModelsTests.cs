using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Signum.ViewModels.Settings;
using Xunit;

namespace ralvaTra.Signum.ViewModels.Tests
{
    /// <summary>
    /// An IReader that records its calls and answers the video endpoint ones.
    /// </summary>
    internal class ReaderRecorder : RealProxy
    {
        /// <summary>
        /// Each entry is the method name followed by its input arguments joined by commas, for
        /// example "SetVideoEndpointCount(2,2)".
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        public ReaderRecorder() : base(typeof(IReader)) { }

        /// <summary>
        /// Calls made on the returned transparent proxy are routed to Invoke.
        /// </summary>
        public IReader Reader { get { return (IReader)GetTransparentProxy(); } }

        /// <summary>
        /// Logs the call and then answers it. SetVideoEndpointCount returns true.
        /// GetVideoStreamEndpoints returns one URI that ends with its first argument, so a test can
        /// tell which index an endpoint came from. Any other method returns null, which is enough
        /// for void calls.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Calls.Add(call.MethodName + "(" + string.Join(",", call.InArgs) + ")");
            object result = null;
            if (call.MethodName == "SetVideoEndpointCount")
                result = true;
            else if (call.MethodName == "GetVideoStreamEndpoints")
                result = new[] { new Uri("net.tcp://127.0.0.1/video/" + call.InArgs[0]).ToExtendedUri(Guid.NewGuid()) };
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    public class ViewModelsTests
    {
        /// <summary>
        /// The cache has no user groups, and its three-argument callback always returns false.
        /// </summary>
        private static ConfigCacheProxy _NewCache()
        {
            return new ConfigCacheProxy(() => Enumerable.Empty<ralvaTra.Patient.Data.UserGroup>(), (a, b, c) => false);
        }

        [Fact]
        public void PerspectiveSelectorAppliesACopyAndFallsBackToTheReviewMontageForAcquisition()
        {
            var montage = new Montage("Bipolar", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage);
            var palette = new EventPalette();
            var perspective = new Perspective(Guid.NewGuid())
            {
                Name = "Review",
                MontageId = montage.MontageId,
                EventPaletteId = palette.EventPaletteId,
                Montage = montage,
                Montages = new System.Collections.ObjectModel.ObservableCollection<Montage> { montage },
                EventPalettes = new System.Collections.ObjectModel.ObservableCollection<EventPalette> { palette },
                AllChannelControl = new AllChannelControl(70, 100),
            };
            var selector = new PerspectiveSelector();
            PerspectiveUpdatedEventArgs updated = null;
            // The handler keeps the last event arguments, so if updated is still null afterwards,
            // the event was never raised.
            selector.PerspectiveUpdated += (s, e) => updated = e;

            selector.ApplyPerspective(perspective);

            Assert.NotNull(updated);
            Assert.Equal(montage.MontageId, selector.Perspective.Montage.MontageId);
            // The selector holds a copy of the montage, with the same id but a different instance,
            // while the palette is used as the same instance.
            Assert.NotSame(montage, selector.Perspective.Montage);
            Assert.Same(palette, selector.Perspective.EventPalette);
            // The perspective is given only a review-type montage, and the acquisition montage is
            // expected to carry that montage's id.
            Assert.Equal(montage.MontageId, selector.Perspective.AcquireMontage.MontageId);
        }

        [Fact]
        public void VideoEndpointsHelperOpensOneEndpointSetPerDistinctStreamInAscendingOrder()
        {
            var reader = new ReaderRecorder();
            // The streams 3, 1 and 3 have two distinct values, {1, 3}, so two endpoint sets are
            // expected.
            var sync = new VideoSyncInfo(new ushort[] { 3, 1, 3 }.Select((stream, i) => new VideoFile("v" + i + ".mp4", stream)));

            var helper = new VideoEndpointsHelper(reader.Reader, sync, null, null, Guid.NewGuid());

            // The count is set first and the endpoints are opened next, and only then are the sets
            // fetched one by one, by index 0 and then index 1.
            Assert.Equal(new[] { "SetVideoEndpointCount(2,2)", "OpenVideoEndpoints()", "GetVideoStreamEndpoints(0)", "GetVideoStreamEndpoints(1)" }, reader.Calls);
            Assert.Equal(new ushort[] { 1, 3 }, helper.Endpoints.Keys.OrderBy(k => k));
            // Stream 1 is the lowest, so it gets index 0, and the recorder gives it a URI ending
            // in "/video/0".
            Assert.EndsWith("/video/0", helper.Endpoints[1].Single().Uri.ToString());
            Assert.Equal(string.Empty, helper.DnsIdentity);
        }

        [Fact]
        public void VideoEndpointsHelperWithoutVideoAsksTheReaderForNothing()
        {
            var reader = new ReaderRecorder();

            // With no sync info, the helper must not call the reader at all.
            var helper = new VideoEndpointsHelper(reader.Reader, null, null, null, Guid.NewGuid());

            Assert.Empty(reader.Calls);
            Assert.Empty(helper.Endpoints);
        }

        [Fact]
        public void TrendExportWritesTheHeaderAndOneLinePerSampleWithAColumnPerTrace()
        {
            // The packet holds two series, one per trace, each with two samples at 1 Hz.
            var packet = new FloatDataPacket { Timestamp = new DateTime(2020, 1, 2, 3, 4, 5) };
            foreach (var values in new[] { new float[] { 1, 2 }, new float[] { 10, 20 } })
                packet.Add(new FloatSerie { SamplingRate = new SamplingRate(1), Samples = values });
            // GetTempFileName creates the file, and the finally block deletes it even when an
            // assertion fails.
            var file = Path.GetTempFileName();
            try
            {
                new TrendExportHelper().Export(file, new[] { packet }, new TrendExportParameters
                {
                    TransformationName = "aEEG",
                    SamplingRate = "1",
                    SignalUnit = "uV",
                    ZoomDuration = TimeSpan.FromMinutes(1),
                    VisibleTraces = new[] { "C3", "C4" },
                });
                var lines = File.ReadAllLines(file);
                Assert.Equal("aEEG", lines[0]);
                Assert.Equal("Time\tC3\tC4", lines[4]);
                // This is the second sample. Its time is 03:04:05 plus one period at 1 Hz, which
                // gives 03:04:06, and its values are 2 from C3 and 20 from C4.
                Assert.Equal("2020-01-02 03:04:06.000\t2\t20", lines[6]);
                Assert.Equal(7, lines.Length);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ConfigSynchronizerCopiesOnlyTheNamedSettingsFromOneCacheToTheOther()
        {
            var a = _NewCache();
            var b = _NewCache();
            var wanted = new Montage("Wanted", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage);
            var other = new Montage("Other", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage);
            a.MontagesEditable.Add(wanted);
            a.MontagesEditable.Add(other);

            // Only the (MontageInfo, wanted id) pair is requested, and the second list is empty,
            // so "other" must stay behind.
            new ConfigSynchronizer(a, b).Synchronize(
                new[] { Tuple.Create(InfoTypes.MontageInfo, (Guid?)wanted.MontageId) },
                new Tuple<Guid, Guid?>[0]);

            var copied = b.MontagesEditable.Single();
            Assert.Equal(wanted.MontageId, copied.MontageId);
            // The target cache gets its own copy, not the source instance, and is marked as
            // changed.
            Assert.NotSame(wanted, copied);
            Assert.True(b.IsChanged);
        }

        [Fact]
        public void ImportingASettingThatIsAlreadyCachedReplacesItInsteadOfAddingASecond()
        {
            var cache = _NewCache();
            var montage = new Montage("M", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage);
            Assert.True(cache.ImportSetting(montage));
            // The clone keeps the montage's id, so the second import hits the entry that is
            // already cached.
            var renamed = montage.Clone();
            renamed.Name = "Renamed";

            Assert.True(cache.ImportSetting(renamed));

            // Single also proves that the cache did not gain a second entry.
            Assert.Equal("Renamed", cache.MontagesEditable.Single().Name);
        }

        [Fact]
        public void PruneInfosCoverOnlyPruneEventsWidenedByTheirKeepSeconds()
        {
            // Worked case: a prune event at 10:00:00 that lasts 5 s is widened by 2 s before and 3
            // s after, which gives 09:59:58 to 10:00:08.
            var pruneType = new EventType(Guid.NewGuid(), "Keep", "Keep", true, 0) { IsPrune = true, KeepSecondsBefore = 2, KeepSecondsAfter = 3 };
            var otherType = new EventType(Guid.NewGuid(), "Note", "Note", false, 0);
            var start = new DateTime(2020, 1, 1, 10, 0, 0);
            var events = new EventCollection(new[]
            {
                new EventMarker(start.AddMinutes(1), TimeSpan.Zero, otherType.EventTypeId) { EventType = otherType },
                new EventMarker(start, TimeSpan.FromSeconds(5), pruneType.EventTypeId) { EventType = pruneType },
            }, false);

            // Single confirms that the non-prune "Note" event yields no range.
            var prune = events.GetPruneInfos2().Single();

            Assert.Equal(start.AddSeconds(-2), prune.Start);
            Assert.Equal(start.AddSeconds(8), prune.End);
        }

        [Fact]
        public void AddingEventsReplacesThoseWithTheSameIdInPlace()
        {
            var typeId = Guid.NewGuid();
            var first = new EventMarker(new DateTime(2020, 1, 1), TimeSpan.Zero, typeId, "first");
            var second = new EventMarker(new DateTime(2020, 1, 2), TimeSpan.Zero, typeId, "second");
            var events = new EventCollection(new[] { first, second }, false);
            // The clone keeps first's id, so Reset2 should overwrite first in its place, while
            // "added" has a new id and goes at the end.
            var edited = (EventMarker)first.Clone();
            edited.Annotation = "edited";
            var added = new EventMarker(new DateTime(2020, 1, 3), TimeSpan.Zero, typeId, "added");

            events.Reset2(new[] { edited, added });

            Assert.Equal(new[] { "edited", "second", "added" }, events.Select(e => e.Annotation));
        }
    }
}
