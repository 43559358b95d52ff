/*
 * Covers four small behaviours. LabelCombination's UniqueId with no items, AProcessor.Process
 * running its own step on every packet a PreProcessor returns, PhoticHelper opening flashing
 * annotations only while recording, and MembershipInfoBase tracking groups added to a collection
 * assigned after construction. PassProcessor, PacketSink and FakePhotic are minimal
 * implementations of a processor, the packet receiver and the flash device. Each test can
 * therefore raise events by hand and read back what was sent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using log4net;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using Xunit;

namespace ralvaTra.Signum.Data.Tests
{
    public class PacketPhoticAndMembershipTests
    {
        [Fact]
        public void CombinationWithoutItemsHasAnEmptyUniqueId()
        {
            // A combination with no labels gives the empty string, not null.
            Assert.Equal("", new LabelCombination("Sum").UniqueId);
        }

        [Fact]
        public void ProcessHandlesEveryPacketThePreprocessorReturns()
        {
            var a = new NotifyInfoPacket(InfoTypes.NotifyRecordingFinished);
            var b = new NotifyInfoPacket(InfoTypes.NotifyRecordingFinished);
            // The outer step echoes each packet it gets, while the pre-processor turns any input
            // into a and b, so the output shows whether Process handled both pre-processed
            // packets.
            var processor = new PassProcessor(p => new[] { p }) { PreProcessor = new PassProcessor(p => new IPacket[] { a, b }) };

            IPacket[] output;
            // Process reports success and returns a then b in that order.
            Assert.True(processor.Process(a, out output));
            Assert.Equal(new IPacket[] { a, b }, output);

            // With a pre-processor yielding nothing, the output must be an empty array;
            // Assert.Empty would fail on null.
            processor.PreProcessor = new PassProcessor(p => new IPacket[0]);
            processor.Process(a, out output);
            Assert.Empty(output);
        }

        [Fact]
        public void PhoticProgramItemBeforeAnyRecordingCommandOpensNoAnnotation()
        {
            var device = new FakePhotic();
            var sent = new PacketSink();
            // The helper is given the device and the sink, but no RecordingCommandInfo is set
            // before the item starts.
            var helper = new PhoticHelper(device, sent);

            device.StartItem(new PhoticProgramItem(10, 5));

            Assert.Empty(sent.Markers());
        }

        [Fact]
        public void StoppingTheRecordingClosesTheOpenFlashingAnnotation()
        {
            var device = new FakePhotic();
            var sent = new PacketSink();
            var helper = new PhoticHelper(device, sent);
            // Recording mode PC starts recording, so the program item that follows opens a
            // flashing annotation.
            helper.SetInfo(new RecordingCommandInfo(RecordingModes.PC, AmplifierModes.Signal));
            device.StartItem(new PhoticProgramItem(10, 5));

            // Switching to RecordingModes.None ends recording and sends a second marker closing
            // the open annotation, which is no longer live.
            helper.SetInfo(new RecordingCommandInfo(RecordingModes.None, AmplifierModes.Signal));

            Assert.Equal(2, sent.Markers().Count);
            Assert.False(sent.Markers().Last().IsLive);
        }

        [Fact]
        public void GroupsAddedToAnAssignedCollectionArePermitted()
        {
            // Null goes to the constructor; the group collection is assigned afterwards.
            var info = new MembershipInfoBase(null);
            var group = new UserGroup { UserGroupId = Guid.NewGuid() };
            // After the collection is replaced, groups added to the new collection must still
            // reach PermittedUserGroupIds, so tracking has to follow the assignment.
            info.UserGroups = new ObservableCollection<UserGroup>(new[] { new UserGroup { UserGroupId = Guid.NewGuid() } });

            info.UserGroups.Add(group);

            Assert.Contains(group.UserGroupId, info.PermittedUserGroupIds);
        }

        /// <summary>
        /// AProcessor whose step returns whatever the given function makes and always reports
        /// success; Reset and info changes do nothing.
        /// </summary>
        private class PassProcessor : AProcessor
        {
            private readonly Func<IPacket, IPacket[]> _make;

            public PassProcessor(Func<IPacket, IPacket[]> make) { _make = make; }

            protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
            {
                packetsOut = _make(packetIn);
                return true;
            }

            protected override ILog _GetLogger() { return LogManager.GetLogger(typeof(PassProcessor)); }

            public override void Reset() { }

            protected override void _InfoChanged(object sender, InfoChangedEventArgs e) { }
        }

        private class PacketSink : IPhoticPacketCallBack
        {
            private readonly List<IPacket> _packets = new List<IPacket>();

            public void SendPacket(IPacket packet) { _packets.Add(packet); }

            /// <summary>
            /// Picks the EventMarker infos out of the sent InfoPackets, in send order; all other
            /// packets are ignored.
            /// </summary>
            public List<EventMarker> Markers()
            {
                return _packets.OfType<InfoPacket>().Select(p => p.Info).OfType<EventMarker>().ToList();
            }
        }

        /// <summary>
        /// IPhotic whose only working member is StartItem, which raises
        /// StartProcessingPhoticProgramItem directly; invoking an event with no subscriber throws,
        /// so a helper must be attached first.
        /// </summary>
        private class FakePhotic : IPhotic
        {
            public bool IsFlashing { get; set; }
            public bool IsConnected { get; set; } = true;
            public bool IsPlayingPhoticProgram { get; set; }
            public int CurrentPlayingPhoticProgramItem { get; set; }

            public void StartItem(PhoticProgramItem item) { StartProcessingPhoticProgramItem(item); }

            public void FlashOnce() { }
            public void FlashOnce(int intensity) { }
            public void StopNow() { }
            public void LoadPhoticProgram(PhoticProgram program) { }
            public void DisconnectPhotic() { }
            public void StartPauseLoadedPhoticProgram(bool isPlayingPhoticProgram, int currentPlayingPhoticProgramItem = 0) { }
            public void ResetLoadedPhoticProgram() { }
            public void StartFlashingAtFrequency(int frequency) { }
            public void StartFlashingAtFrequency(int frequency, int intensity) { }
            public void Dispose() { }

            public event Action PhoticProgramPlayStarted;
            public event Action PhoticProgramPlayFinished;
            public event Action ConnectionStatusChanged;
            public event Action<PhoticProgramItem> StartProcessingPhoticProgramItem;
            public event Action<PhoticProgramItem> FinishProcessingPhoticProgramItem;
        }
    }
}
