/*
 * Recorder-side state manager that attaches to an `IReader` service. It uses a named pipe when the
 * URL scheme is net.pipe, net.tcp for remote acquisition, and otherwise defers to
 * `ReaderStateManager`. Opening an exam stores the proxy, reader and config cache, opens with an
 * access code, then starts compression, post-open handling and timers. Exam and patient info are
 * parsed from pushed buffers once the patient proxy is ready and read directly from the reader
 * before that. Event editing through the reader is rejected here, and licensing is provided by an
 * `AcquireLicenseClient` built from the same proxy and patient data.
 */
using Task = System.Threading.Tasks.Task;
using System;
using System.ServiceModel;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using System.Threading.Tasks;
using System.Linq;
using ralvaTra.Acquire.ViewModels;
using ralvaTra.Acquire.ViewModels.Logics;

namespace ralvaTra.Signum.ViewModels
{
    public class HomeRecorderStateManager : ReaderStateManager
    {
        protected static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(HomeRecorderStateManager));

        protected AcquireLicenseClient _acquireLicenseClient;

        public HomeRecorderStateManager(IPatientData patientData, PatientStateManager proxy,
            Guid instanceId, PerspectiveSelector selector = null)
            : base(patientData, proxy, instanceId, selector)
        {
            _acquireLicenseClient = new AcquireLicenseClient(proxy, patientData);
        }

        protected override ReaderViewModels _CreateViewModels()
        {
            return new HomeRecorderViewModels(this, _PatientData, _Proxy);
        }

        /// <summary>
        /// Reports success without configuring any video host.
        /// </summary>
        protected override bool _SetVideoHost(VideoSyncInfo videoSyncInfo) { return true; }

        protected override void _OnPerspectiveChanged(PerspectiveUpdatedEventArgs e)
        {
            // Deadview updates are enabled only when the new perspective has an overview setup.
            // The flag is set before the base handler runs.
            this.UpdateDeadview = e.UpdatedPerspective.OverviewSetup != null;
            base._OnPerspectiveChanged(e);
        }

        protected override Guid _GetPerspectiveTypesForPerspectiveSelector() { return PerspectiveTypes.Acquire; }
        /// <summary>
        /// The reported server version is this process's own build number.
        /// </summary>
        public override Version ServerVersion { get { return new Version(Tools.BuildNumber); } }

        /// <summary>
        /// Event updates and refreshes throw here; `RoutineRecorderStateManager` overrides both to
        /// support them.
        /// </summary>
        protected override void _OnUpdateEvents(EventMarker[] eventMarkers, bool delete)
        {
            throw new NotSupportedException("Working with events via IReader is not supported in Acquire");
        }

        protected override Task _OnRefreshEvents()
        {
            throw new NotSupportedException("Working with events via IReader is not supported in Acquire");
        }

        /// <summary>
        /// Returns null when the base connect fails, otherwise the reader channel it stored.
        /// </summary>
        public override IReader ConnectToReaderService2(string url, Guid accessCode)
        {
            if (!ConnectToReaderService(url, accessCode))
                return null;
            return this._Reader;
        }

        /// <summary>
        /// The net.tcp channel authenticates with the access code in "d" format, which is
        /// hyphenated and has no braces. `Ping` runs before `_Reader` is assigned, so a failed ping
        /// throws and leaves the previous reader in place.
        /// </summary>
        public override IReader RemoteAcquireConnectToReaderService(EndpointAddress ep, Guid accessCode)
        {
            _logger.Info("Creating a Reader Acquire WCF net.tcp connection");
            var factory = new ChannelFactory<IReader>(
                RecorderBindings.CreateRemoteAcquireTcpBinding(true, "RANetTCP"), ep);
            RecorderBindings.UpdateRemoteAcquireCredentials(factory, accessCode.ToString("d"));
            var ret = factory.CreateChannel();
            if (ret != null)
                ret.Ping(); //This is to test connection!
            _Reader = ret;
            return this._Reader;
        }

        protected override bool _ConnectToReaderService(string url)
        { 
            
            // A connection is attempted only once a patient proxy with a login view model exists.
            // Non-pipe URLs go to the base implementation.
            if (!(this._Proxy != null && this._Proxy.LoginViewModel != null))
                return false;
            var uri = new Uri(url);
            if (uri.Scheme != "net.pipe")
                return base._ConnectToReaderService(url);

            using (new WaitCursor(false))
            {                
                // Returns true once the channel is created; any failure while creating or pinging
                // it propagates.
                this._Reader = _CreateReaderChannel(url, "Vendor Service");
                return true;
            }
        }
        /// <summary>
        /// Named-pipe channel with a one-hour receive timeout, a thirty-minute send timeout, and
        /// size and reader quotas set to 2147483646, one below `int.MaxValue`.
        /// </summary>
        protected override IReader _CreateReaderChannel(string url, string identity)
        {
            var uri = new Uri(url);
            if (uri.Scheme != "net.pipe")
                return base._CreateReaderChannel(url, identity);

            var factory = new ChannelFactory<IReader>(
                new NetNamedPipeBinding()
                {
                    ReceiveTimeout = TimeSpan.FromHours(1),
                    SendTimeout = TimeSpan.FromMinutes(30),
                    MaxReceivedMessageSize = 2147483646,
                    MaxBufferPoolSize = 2147483646,
                    MaxBufferSize = 2147483646,
                    ReaderQuotas =
                    {
                        MaxArrayLength = 2147483646,
                        MaxBytesPerRead = 2147483646,
                        MaxDepth = 2147483646,
                        MaxNameTableCharCount = 2147483646,
                        MaxStringContentLength = 2147483646
                    }
                }, url);
            var ret = factory.CreateChannel();

            var context = ret as IContextChannel;
            if (context != null)
            {
                // Headers added inside an `OperationContextScope` apply only to calls made within
                // that scope. Only this `Ping` carries the `ClientVersion` and `AccessCode`
                // headers.
                using (new OperationContextScope(context))
                {
                    var hdr = System.ServiceModel.Channels.MessageHeader.CreateHeader("ClientVersion",
                                                                                      "http://ieeg.fenmerio.com",
                                                                                      Tools.BuildNumber);
                    OperationContext.Current.OutgoingMessageHeaders.Add(hdr);
                    OperationContext.Current.OutgoingMessageHeaders.Add(
                        System.ServiceModel.Channels.MessageHeader.CreateHeader("AccessCode", "http://ieeg.fenmerio.com",
                                                                                this._AccessCode));
                    ret.Ping();
                }
            }
            return ret;
        }

        protected override void _OnUpdateDeadview()
        {            
            this._RefreshSegments();
        }

        public override bool Open2(ReadServiceProxy proxy, Guid accessCode, ConfigCacheProxy cache)
        {
            this.Reader = proxy;
            this._Reader = proxy.Reader;
            this.ConfigCache = cache;

            _logger.Debug("_Reader.Open2()");

            // If the reader refuses the access code, the access is released and `Reader` is
            // cleared, so no half-open state remains.
            if (!this._Reader.Open2(accessCode))
            {
                _ReleaseAccess(accessCode);
                this.Reader = null;
                return false;
            }
            _logger.Debug("_Reader.Open2() Finished");

            // The reader is told to use absolute video paths only when `_UseAbsoluteVideoPath`
            // asks for it.
            if (_UseAbsoluteVideoPath())
            {
                UseAbsoluteVideoPathInfo ret = new UseAbsoluteVideoPathInfo();
                this._Reader.SetInfo(
                    Tools.DataContractSerialize<UseAbsoluteVideoPathInfo>(ret),
                    InfoTypes.UseAbsoluteVideoPath,
                    Guid.Empty
                );
            }

            // Compression, `IsOpen`, post-open handling and both timers are started only after a
            // successful open, in this order.
            this._SetCompression();
            this.IsOpen = true;
            this._PostExamOpened();
            this._StartAutoSaveTimer();
            this._StartInfoUpdateTimer();
            return this.IsOpen;
        }

        /// <summary>
        /// Every failure is logged and reported as false, except `InvalidFileException`, which is
        /// rethrown to the caller.
        /// </summary>
        public override bool Open(Guid accessCode)
        {
            try
            {
                return this._Open(accessCode);
            }
            catch (System.ServiceModel.Security.MessageSecurityException exc)
            {
                _logger.Error(exc);                
            }
            catch (InvalidFileException)
            { throw; }
            catch (EndpointNotFoundException exc)
            {
                _logger.Error(exc);                
            }
            catch (Exception exc)
            {
                _logger.Error(exc);                
            }
            return false;
        }

        protected override void _HandleExamInfoRefresh(byte[] buffer)
        {
            // Before the proxy is ready, the buffer is ignored and exam info is read straight from
            // the reader.
            if (this._Proxy.IsReady)
                base._HandleExamInfoRefresh(buffer);
            else
                this._RefreshExamInfo();

            this._Proxy.PopulateExamTypeToExam(this.CurrentExam);
            // If no exam type could be attached, a placeholder exam type is created. It points at
            // the first editable Review perspective, or at a new random id if there is none.
            if (this.CurrentExam.ExamType == null)
            {
                var reviewProcedure = this.ConfigCache.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveTypeId == PerspectiveTypes.Review);
                this.CurrentExam.ExamType = new ExamType
                {
                    DefaultPerspectiveId =
                        (reviewProcedure != null) ? reviewProcedure.PerspectiveId : Guid.NewGuid()
                };
            }
        }

        protected override void _RefreshExamInfo()
        {
            // Does nothing without a reader or before the exam is open. A null deserialization
            // keeps the current exam.
            if (_Reader == null) return;
            if (!IsOpen) return;
            var examInfo = _Reader.GetExamData(ExtensionInfoTypes.ExamInfo).DataContractDeserialize<ExamInfo>();
            if (examInfo != null)
                CurrentExam = new Exam(examInfo);
        }

        protected override void _HandlePatientInfoRefresh(byte[] buffer)
        {
            if (this._Proxy.IsReady)
                base._HandlePatientInfoRefresh(buffer);
            else this._RefreshPatientInfo();
        }
        protected override void _RefreshPatientInfo()
        {
            // Unlike `_RefreshExamInfo`, this does not check for a reader or an open exam first.
            var patient = this._Reader.GetExamData(ExtensionInfoTypes.PatientInfo).DataContractDeserialize<PatientInfo>();
            if (patient != null)
                this.CurrentPatient = new ralvaTra.Patient.Data.Patient(patient);
        }

        public RecorderProxy RecorderProxy { get; set; }

        public override SamplingRate GetSamplingRate(string active)
        {
            ChannelDescription chInfo = null;
            try
            {
                // Labels are compared case-insensitively. Any error is logged, and the method
                // falls back to the amplifier's common sampling rate, as it does when no channel
                // matches.
                chInfo = Perspective.AmplifierSetup.Channels.FirstOrDefault(x => x.LabelName.ToLower() == active.ToLower());
            }
            catch (Exception exc)
            {
                _logger.Error(exc.ToString());
            }
            if (chInfo == null)
            {
                return Perspective.AmplifierSetup.CommonSamplingRate;
            }

            return chInfo.SamplingRate;
        }

        public override LicenseClient LicenseClient { get { return _acquireLicenseClient; } }
        public override bool IsRecorder { get { return true; } }
        /// <summary>
        /// Reads through `RecorderProxy`, which must be set before this property is used.
        /// </summary>
        public override bool ShouldBeRecordingToAmp { get { return RecorderProxy.ShouldBeRecordingToAmp; } }
    }
}
