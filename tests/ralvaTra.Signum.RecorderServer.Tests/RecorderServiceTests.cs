using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Tests;
using ralvaTra.Signum.RecorderServer.Logics;
using ralvaTra.Signum.Server;
using Toolbox.Utils;
using Xunit;

namespace ralvaTra.Signum.RecorderServer.Tests
{
    /// <summary>
    /// The recorder's own classes without its config database (which RecorderWcfService and
    /// RecorderBuilder's receivers need; see the program test).
    /// </summary>
    public class RecorderServiceTests
    {
        /// <summary>
        /// Processor chain: a new all-channel control in the recorder's info manager makes the info
        /// processor re-send the montage carrying it, then the control; an event pushed into the
        /// chain follows them to the client's receiver queue.
        /// </summary>
        [Fact]
        public void InfoProcessorSendsMontageWithNewChannelControlAndEventsToTheReceiver()
        {
            var infoManager = new ExtendedInfoManager(ContextTypes.MontageTypeId.ReviewMontage);
            var processor = new InfoProcessor { InfoManager = infoManager };
            var receiver = new ServerDataReceiver();
            processor.AddPostProcessor(receiver, false);
            infoManager.SetInfo(new Montage("Bipolar", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage));

            infoManager.SetInfo(new AllChannelControl(70, 100));
            processor.Push(new InfoPacket(new EventMarker(DateTime.Now, TimeSpan.FromSeconds(1), Guid.NewGuid(), "eyes closed")));

            var infos = new List<IInfoBase>();
            for (int i = 0; i < 100 && infos.Count < 4; i++, System.Threading.Thread.Sleep(20))
                infos.AddRange(receiver.GetPacketsInQueue().OfType<InfoPacket>().Select(p => p.Info));
            Assert.Equal(4, infos.Count);
            var montage = Assert.IsType<Montage>(infos[1]);
            Assert.Equal("Bipolar", montage.Name);
            Assert.NotNull(montage.AllChannelControl);
            Assert.IsType<AllChannelControl>(infos[2]);
            Assert.Equal("eyes closed", Assert.IsType<EventMarker>(infos[3]).Annotation);
        }

        [Fact]
        public void AmplifierSetupWithChannelsOffTheCommonRateIsRefused()
        {
            var infoManager = new ExtendedInfoManager(ContextTypes.MontageTypeId.ReviewMontage);
            new InfoProcessor { InfoManager = infoManager };
            var setup = new AmplifierSetup
            {
                AmplifierSetupId = Guid.NewGuid(),
                CommonSamplingRate = new SamplingRate(256),
                Channels = new ChannelDescriptions(new[] { new ChannelDescription { Name = "Fp1", SamplingRate = new SamplingRate(512) } }),
            };

            Assert.Contains("Multiple sampling rates", Assert.Throws<NotSupportedException>(() => infoManager.SetInfo(setup)).Message);
        }

        /// <summary>
        /// A channel count mismatch reported by the amplifier sends the amplifier its setup again.
        /// </summary>
        [Fact]
        public void ChannelCountMismatchSendsTheSetupToTheAmplifierAgain()
        {
            var amp = new SetupCountingAmplifier();
            amp.Packets.Enqueue(new IssuePacket(new IssuePacketHeader(IssueStatus.CommunicationError, "ChannelCountMismatch", "size")));
            var processor = new AmplifierProcessor(null) { Amplifier = amp };
            try
            {
                for (int i = 0; i < 100 && amp.SetupCount == 0; i++)
                    System.Threading.Thread.Sleep(20);
                Assert.Equal(1, amp.SetupCount);
            }
            finally
            {
                processor.Dispose();
            }
        }

        private class SetupCountingAmplifier : IAmplifier
        {
            public readonly ConcurrentQueue<IPacket> Packets = new ConcurrentQueue<IPacket>();
            public volatile int SetupCount;
            public AmplifierSetup AmplifierSetup { get; } = new AmplifierSetup { AmplifierSetupId = Guid.NewGuid() };
            public AmplifierStatus AmplifierStatus { get; } = new AmplifierStatus();
            public bool IsConnected => true;
            public AmplifierConnection GetLastConnection => null;
            public RecordingCommand CurrentRecordingCommand => null;
            public IPacket GetNextPacket() => Packets.TryDequeue(out IPacket p) ? p : null;
            public void SetupAmplifier(AmplifierSetup info) { if (info == AmplifierSetup) SetupCount++; }
            public void SetConnection(AmplifierConnection connection) { }
            public void SetRecordingCommand(RecordingCommand info) { }
            public void Deblock() { }
            public void StopAll(bool continueAmbulatoryRecording = false) { }
            public void SetInfo(IInfoBase info) { }
            public void CheckAmplifierSetup() { }
        }

        /// <summary>
        /// Critically low disk space before any recording command: the status is flagged critical
        /// and passed on.
        /// </summary>
        [Fact]
        public void CriticalDiskStatusBeforeAnyRecordingCommandIsPassedOn()
        {
            var processor = new DiskStatusProcessor(2000, 1000, new DiskStatusSource());
            var receiver = new ServerDataReceiver();
            processor.AddPostProcessor(receiver, false);

            processor.Push(new DiskStatusPacket(500, false, false, 0));

            Assert.True(Assert.IsType<DiskStatusPacket>(Assert.Single(receiver.GetPacketsInQueue())).Critical);
            processor.Dispose();
        }

        /// <summary>
        /// A split exam gets the next number after the one in its id.
        /// </summary>
        [Fact]
        public void SplitExamIdCountsOnFromTheNumberInTheId()
        {
            var next = typeof(RecorderBuilder).GetMethod("_GetUniqueExamId", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Equal("EEG 12 (3)", next.Invoke(RecorderBuilder.GetInstance(), new object[] { "EEG 12 (2)" }));
        }

        /// <summary>
        /// The recorder's reader opens the file the recorder writes (RecordedPath of the exam info in
        /// the recorder's info manager) and serves its segments. An empty config cache (no database)
        /// stands under the reader's first access code, as 007's Config.Initialize makes one there
        /// before Open2; Open moves it to the new code.
        /// </summary>
        [Fact]
        public void RecorderReaderOpensTheFileTheRecorderWrites()
        {
            var dir = Path.Combine(Path.GetTempPath(), "recorder_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var examId = Guid.NewGuid();
            var infoManager = new ExtendedInfoManager(ContextTypes.MontageTypeId.ReviewMontage);
            infoManager.SetInfo(new ExamInfo { ExamId = examId, RecordedPath = ExamFixture.Write(dir, examId) });
            var infoManagerField = typeof(RecorderBuilder).GetField("_infoManager", BindingFlags.NonPublic | BindingFlags.Instance);
            infoManagerField.SetValue(RecorderBuilder.GetInstance(), infoManager);
            try
            {
                using (var reader = new RecorderReader())
                {
                    var code = (Guid)typeof(SessionOwnerBase).GetProperty("_AccessCode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);
                    var cache = (ConfigCache)Activator.CreateInstance(typeof(ConfigCache), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { code }, null);
                    var items = typeof(ConfigCache).GetField("_cacheItems", BindingFlags.NonPublic | BindingFlags.Instance);
                    items.SetValue(cache, Activator.CreateInstance(items.FieldType));
                    ((ConcurrentDictionary<Guid, ConfigCache>)typeof(ConfigCache).GetField("_instances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[code] = cache;

                    Assert.True(reader.Open(Guid.NewGuid()));
                    var segments = Tools.DataContractDeserialize<Segments>(reader.GetExamData(InfoTypes.Segments));
                    Assert.Equal(new[] { ExamFixture.Start, ExamFixture.SecondSegment }, segments.Select(s => s.StartTime));
                }
                // Mono's named-pipe listener still waits for a connection after the reader has closed its video host
                // (net.pipe://localhost/VideoSource/recorder/); one connection ends that wait, so no thread of this
                // domain is left blocked in it when the runner unloads the domain.
                using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", @"VideoSource\recorder\", System.IO.Pipes.PipeDirection.InOut))
                    pipe.Connect(1000);
            }
            finally
            {
                infoManagerField.SetValue(RecorderBuilder.GetInstance(), null);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A settings call for the amplifier on USB (StratusAmplifierUsbIp, this machine in App.config) is answered by
        /// SybeTix's MockAmplifier served at the observation port of the config connection.
        /// </summary>
        [Fact]
        public void AmplifierVersionFromTheSettingsServiceIsAnsweredByTheStratusPeer()
        {
            var p = SybeTix.StratusAmplifierTools.GetStratusAmplifierConnectionParams();
            var mock = new SelraLor.MockAmplifier();
            using (new SybeTix.Tests.StratusTestPeer(mock, new SelraLor.StratusCryptoHelper(p.IV, p.KEY), SelraLor.Misc.StratusAmplifier_ObservationPort))
            {
                try
                {
                    Assert.Equal("StatX24", new RecorderSerciveSettings().GetAmplifierVersion().amplifier_name);
                }
                finally
                {
                    mock.Dispose();
                }
            }
        }
    }
}
