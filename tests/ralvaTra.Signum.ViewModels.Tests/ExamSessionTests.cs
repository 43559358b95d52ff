using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ralvaTra.Patient.Extensions;
using System.IO;
using System.Linq;
using ralvaTra.Branding;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.FileFormats.Tests;
using ralvaTra.Signum.Standalone;
using ralvaTra.Signum.ViewModels.Logics;
using Xunit;

namespace ralvaTra.Signum.ViewModels.Tests
{
    /// <summary>
    /// ReadServiceProxy as the state opens it, minus the UI dispatcher lookup (Application.Current
    /// can't load under Mono).
    /// </summary>
    internal class SessionReadServiceProxy : ReadServiceProxy
    {
        public SessionReadServiceProxy(IReader reader, SignumStateManager state) : base(reader, state) { }
        protected override void _InitilizeDispatcher() { }
    }

    /// <summary>
    /// A reader state joined to a reader as SignumStateManager._Open joins them (_Reader, its
    /// packet compression as _SetCompression sets it, then Reader = a ReadServiceProxy on it).
    /// </summary>
    internal class SessionState : ReaderStateManager
    {
        public void Join(IReader reader)
        {
            _Reader = reader;
            reader.SetPacketCompression((byte)PacketCompression.Snappy);
            Reader = new SessionReadServiceProxy(reader, this);
        }

        /// <summary>
        /// As 007 HomeRecorderStateManager.Open2 on the proxy 007 MainViewModel._OpenState built
        /// before it: the reader opened, then the shipped packet compression set (_SetCompression).
        /// </summary>
        public override bool Open2(ReadServiceProxy proxy, Guid accessCode, ConfigCacheProxy cache)
        {
            Reader = proxy;
            _Reader = proxy.Reader;
            ConfigCache = cache;
            if (!_Reader.Open2(accessCode))
                return false;
            _SetCompression();
            return true;
        }

        public void RefreshImpedance()
        {
            _RefreshImpedance();
        }

        /// <summary>Into events as the state's full constructor makes them.</summary>
        public System.Threading.Tasks.Task RefreshEvents()
        {
            Events = Events ?? new EventCollection(true);
            return _RefreshEvents();
        }

        /// <summary>The config cache, whose event types these take, is not initialized here.</summary>
        protected override void _PopulateEventTypes(System.Collections.Generic.IEnumerable<EventMarker> markers) { }
    }

    /// <summary>
    /// Stands in for the patient service behind the reader server: grants read access to the exam
    /// file registered for an access code; every other call is answered with its default.
    /// </summary>
    internal class PatientServiceStandIn : RealProxy
    {
        public static readonly ConcurrentDictionary<Guid, Tuple<Guid, string>> Exams = new ConcurrentDictionary<Guid, Tuple<Guid, string>>();

        public PatientServiceStandIn() : base(typeof(IPatientServiceInfo)) { }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var returnType = ((MethodInfo)call.MethodBase).ReturnType;
            object result = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            if (call.MethodName == nameof(IPatientServiceInfo.ServiceRequestExamInfo))
            {
                var exam = Exams[(Guid)call.InArgs[0]];
                result = new ServiceAccessInfo(null, new ExamInfo { ExamId = exam.Item1 }, null, null, exam.Item2, null,
                    typeof(SignumDataAccess).Assembly.FullName, typeof(SignumDataAccess).FullName, 0, null, null, null, null);
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>The reader server's Reader with the built-in (standalone) configuration.</summary>
    internal class ExamFileReader : Server.Reader.Reader
    {
        public ExamFileReader(Guid accessCode) : base(accessCode) { }
        protected override IPatientServiceInfo _GetPatientServiceInfo() { return (IPatientServiceInfo)new PatientServiceStandIn().GetTransparentProxy(); }
        protected override IConfigCache _GetConfigCache() { return new StandaloneConfigCache(null, null); }
    }

    /// <summary>
    /// An exam session on an exam file the test wrote, opened as SignumStateManager._Open opens it
    /// on the reader server's Reader (in process): reader.Open, a ReadServiceProxy on the state,
    /// the state's config cache; then suppliers as the displays and
    /// FrequencyMeasurementViewModel.SetInfo open them. Under Mono the state can't run _Open itself
    /// (ConfigCacheProxy.Initialize and _PostExamOpened use System.Windows.Application) nor be built
    /// on a patient state (PatientStateManagerProxy._ClearStaticData loads Patient.Data.Bed, whose
    /// colour field is a WPF type); the displays and the spectrum window hold WPF types too.
    /// </summary>
    public class ExamSessionTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "034session_" + Guid.NewGuid().ToString("N"));
        private readonly SessionState _state = new SessionState();

        public ExamSessionTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { _state.Reader.Dispose(); } catch { }
            try { Directory.Delete(_dir, true); } catch { }
        }

        private void _Open(Guid examId, string path)
        {
            var accessCode = Guid.NewGuid();
            PatientServiceStandIn.Exams[accessCode] = Tuple.Create(examId, path);
            var reader = new ExamFileReader(accessCode);
            Assert.True(reader.Open(accessCode));
            _state.Join(reader);
            _state.ConfigCache = new ConfigCacheProxy(() => Enumerable.Empty<ralvaTra.Patient.Data.UserGroup>(), (a, b, c) => false);
            _state.RefreshSegments();
        }

        private IReviewDataSupplier _Supplier(Guid type, params MontageTrace[] traces)
        {
            var supplier = _state.Reader.NewDataSupplier(type, ExamFixture.DisplayId);
            var display = DisplayInfo.CreateWithDefaults();
            display.SetDuration(TimeSpan.FromSeconds(1));
            supplier.InfoManager.SetInfo(display);
            supplier.InfoManager.SetInfo(new Segments(_state.Segments, true));
            supplier.InfoManager.SetInfo(new Montage("test", Guid.NewGuid(), ExamFixture.DisplayId, traces, 0));
            supplier.InfoManager.SetInfo(new AllChannelControl(100, 100));
            return supplier;
        }

        private static DataPacket _Page(IReviewDataSupplier supplier, DateTime start)
        {
            return Assert.Single(supplier.Read(start, TimeSpan.FromSeconds(1)).OfType<DataPacket>());
        }

        [Fact]
        public void OpenedSessionPagesThroughTheExamData()
        {
            var examId = Guid.NewGuid();
            _Open(examId, ExamFixture.Write(_dir, examId));
            Assert.Equal(new[] { ExamFixture.Start, ExamFixture.SecondSegment }, _state.Segments.Select(s => s.StartTime));
            var supplier = _Supplier(DataSupplierTypes.RawDataSupplier, new MontageTrace("Fp1"), new MontageTrace("Fp2"));

            // the pages of the first segment (at the start of the second one, 013's FilterProcessor
            // chain gives 32 zero samples: reported to the lead)
            foreach (var page in new[] { Tuple.Create(ExamFixture.Start, 0), Tuple.Create(ExamFixture.Start.AddSeconds(1), 1) })
            {
                var packet = _Page(supplier, page.Item1);
                Assert.Equal(new[] { "Fp1", "Fp2" }, packet.Select(s => s.Name));
                Assert.Equal(0.1 * ExamFixture.Sample(1, page.Item2 * ExamFixture.Rate + 5), packet[1].Samples[5], 6);
            }
        }

        /// <summary>007's order: the proxy takes the packet mode of the unopened reader, the mode is set after Open2.</summary>
        [Fact]
        public void ProxyBuiltBeforeOpenReadsKnownSamples()
        {
            var examId = Guid.NewGuid();
            var accessCode = Guid.NewGuid();
            PatientServiceStandIn.Exams[accessCode] = Tuple.Create(examId, ExamFixture.Write(_dir, examId));
            var proxy = new SessionReadServiceProxy(new ExamFileReader(accessCode), _state);
            Assert.True(_state.Open2(proxy, accessCode, new ConfigCacheProxy(() => Enumerable.Empty<ralvaTra.Patient.Data.UserGroup>(), (a, b, c) => false)));
            Assert.Equal(PacketCompression.Snappy, _state.Compression);
            _state.RefreshSegments();

            var packet = _Page(_Supplier(DataSupplierTypes.RawDataSupplier, new MontageTrace("Fp1"), new MontageTrace("Fp2")), ExamFixture.Start);
            Assert.Equal(0.1 * ExamFixture.Sample(1, 5), packet[1].Samples[5], 6);
        }

        [Fact]
        public void ImpedanceRefreshedTwiceHasNoRepeats()
        {
            var examId = Guid.NewGuid();
            var path = ExamFixture.Write(_dir, examId);
            var access = new SignumDataAccess();
            access.Open(examId, path, false);
            access.WriteInfo(DateTime.Now, new ContinuousImpedanceCollection(new[] { 0, 1 }.Select(s =>
            {
                var result = new ContinuousImpedanceResults(ExamFixture.Start.AddSeconds(s));
                result.AddorUpdate("Fp1", 5 + s);
                return result;
            })));
            access.Close();
            _Open(examId, path);

            _state.RefreshImpedance();
            _state.RefreshImpedance();
            Assert.Equal(new[] { ExamFixture.Start, ExamFixture.Start.AddSeconds(1) }, _state.ImpedanceCollection.Select(r => r.GetTime()));
        }

        [Fact]
        public void ChangingTheMontageGivesTheDerivedTraces()
        {
            var examId = Guid.NewGuid();
            _Open(examId, ExamFixture.Write(_dir, examId));
            var supplier = _Supplier(DataSupplierTypes.RawDataSupplier, new MontageTrace("Fp1"), new MontageTrace("Fp2"));
            _Page(supplier, ExamFixture.Start);

            supplier.InfoManager.SetInfo(new Montage("bipolar", Guid.NewGuid(), ExamFixture.DisplayId, new[] { new MontageTrace("Fp2", "Fp1") }, 0));
            var packet = _Page(supplier, ExamFixture.Start);

            // Fp2 - Fp1 = 1000 steps of 0.1 µV at every sample
            var trace = Assert.Single(packet);
            Assert.All(trace.Samples.Take(ExamFixture.Rate), v => Assert.Equal(100, v, 6));
        }

        /// <summary>
        /// The supplier ReviewDisplayViewModel._ExamOpened opens, whose setups the display's info
        /// manager takes (the display itself can't load under Mono: DisplayViewModelBase.OnMouseWheel
        /// names PresentationCore's MouseWheelEventArgs).
        /// </summary>
        [Fact]
        public void OpenedExamsSupplierHoldsTheRecordedAmplifierSetups()
        {
            var examId = Guid.NewGuid();
            _Open(examId, ExamFixture.Write(_dir, examId));
            var supplier = _state.Reader.NewDataSupplier(DataSupplierTypes.RawDataSupplier, ContextTypes.MontageTypeId.ReviewMontage);

            var setup = supplier.InfoManager.AmplifierSetupCollection.GetAmplifierSetup(DateTime.Now);
            Assert.Equal("test amplifier", setup.Amplifier.Name);
            Assert.Equal(ExamFixture.Channels, setup.Channels.Select(c => c.Name));
            // a refresh asks only for setups after the last one held
            supplier.Refresh(RefreshTypes.All, null);
            Assert.Single(supplier.InfoManager.AmplifierSetupCollection);
        }

        /// <summary>
        /// With Snappy set (Join), replies come in the form the client reads them: plain to
        /// GetExamData3 and GetInfo (the segments in _Open, later events, the display's as-recorded
        /// montages), always compressed to GetExamData2, GetEventsChunk and GetConfigInfo.
        /// </summary>
        [Fact]
        public void RefreshesReadTheRepliesInTheClientsForm()
        {
            var examId = Guid.NewGuid();
            _Open(examId, ExamFixture.Write(_dir, examId));
            var segments = Toolbox.Utils.Tools.DataContractDeserialize<Segments>(Assert.Single(_state.Reader.GetExamData2(new[] { InfoTypes.Segments })).Data);
            Assert.Equal(_state.Segments.Select(s => s.StartTime), segments.Select(s => s.StartTime));

            Assert.Contains(((IConfigCache)_state.Reader).GetConfigInfo(InfoTypes.EventTypeInfo).Cast<EventType>(), t => t.EventTypeId == EventTypes.Annotation);
            _state.RefreshEvents().Wait(); // all, in chunks
            Assert.Equal("eyes closed", Assert.Single(_state.Events).Annotation);
            _state.RefreshEvents().Wait(); // those changed since
            Assert.Single(_state.Events);

            var supplier = _state.Reader.NewDataSupplier(DataSupplierTypes.RawDataSupplier, ExamFixture.DisplayId);
            Assert.Equal(ExamFixture.Channels.Length, Assert.Single(supplier.InfoManager.AsRecordedMontage).Traces.Count);
        }

        [Fact]
        public void SpectrumSupplierGivesThePeakOfAKnownSine()
        {
            // Fp1 = 50 µV at 10 Hz, Fp2 = 20 µV at 3 Hz, four seconds
            const int rate = ExamFixture.Rate;
            Func<int, int, short> sine = (c, n) => (short)Math.Round(10 * (c == 0 ? 50 * Math.Sin(2 * Math.PI * 10 * n / rate) : 20 * Math.Sin(2 * Math.PI * 3 * n / rate)));
            Func<int, StoragePacket> second = s =>
            {
                var packet = new StoragePacket { Timestamp = ExamFixture.Start.AddSeconds(s), Duration = TimeSpan.FromSeconds(1), BaseSamplingRate = new SamplingRate(rate) };
                for (int c = 0; c < 2; c++)
                {
                    var serie = new StorageSerieShort(ExamFixture.Channels[c], (short)c, new SamplingRate(rate), 0, 0.1, SeriesDescriptions.FENVEZA);
                    serie.Add(Enumerable.Range(s * rate, rate).Select(n => sine(c, n)).ToArray());
                    packet.Add(serie);
                }
                return packet;
            };
            var path = Path.Combine(_dir, "sine" + BrandHelper.GetBrand().GetFENVEZAFileExtension());
            var access = new SignumDataAccess();
            var examId = Guid.NewGuid();
            access.Create(examId, "tester", path);
            access.WriteInfo(DateTime.Now, new LabelCollection(ExamFixture.Channels.Select(name => new Label(name, SeriesDescriptions.FENVEZA))));
            access.StartRecording2(ExamFixture.Setup(), second(0));
            for (int s = 1; s < 4; s++)
                access.Write(second(s));
            access.StopRecording();
            access.Close();
            _Open(examId, path);

            // as FrequencyMeasurementViewModel.SetInfo asks for one trace's spectrum
            foreach (var expected in new[] { Tuple.Create("Fp1", 10.0), Tuple.Create("Fp2", 3.0) })
            {
                var supplier = _state.Reader.NewDataSupplier(DataSupplierTypes.SpectrumDataSupplier, ContextTypes.MontageTypeId.ReviewMontage);
                var display = DisplayInfo.CreateWithDefaults();
                display.SetDuration(TimeSpan.FromSeconds(4));
                supplier.InfoManager.SetInfo(display);
                supplier.InfoManager.SetInfo(new Segments(_state.Segments, true));
                var montage = new Montage(null);
                montage.Traces.Add(new MontageTrace(expected.Item1));
                supplier.InfoManager.SetInfo(montage);
                supplier.InfoManager.SetInfo(new AllChannelControl(100, 100));
                supplier.InfoManager.SetInfo(new SpectrumInfo());

                var spectrum = supplier.Read(ExamFixture.Start, TimeSpan.FromSeconds(4)).OfType<SpectrumPacket>().First()[0];
                Assert.Equal(expected.Item1, spectrum.Name);
                Assert.Equal(expected.Item2, spectrum.PeakFrequency(), 6);
                Assert.Equal(rate / 2.0, spectrum.NyquistFrequency(), 6);
            }
        }
    }
}
