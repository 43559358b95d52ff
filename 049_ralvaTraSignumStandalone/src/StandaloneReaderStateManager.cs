/*
 * Manages the state of one standalone reader window. It parses the launch string into an exam path
 * and an optional config connection, creates a StandaloneReader for the file, and fills the
 * current patient and exam from the reader's own data. Compression is off, the session is always a
 * preview, config cannot be saved to the database, and file conversion runs on a separate thread
 * that reports failures through Error. When the launch string supplies a server version, that
 * version is used.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;
using System;
using System.Linq;
using System.Threading;
using Toolbox.Utils;

namespace ralvaTra.Signum.Standalone
{
    public class StandaloneReaderStateManager : ReaderStateManager
    {
        /// <summary>
        /// Set only when the launch string carries config connection details; otherwise it stays
        /// null.
        /// </summary>
        private Version _configServerVersion;
        private static ILog _logger = LogManager.GetLogger(typeof(StandaloneReaderStateManager));

        public string ExamFilePath
        {
            get;
            set;
        }

        public bool ImportEnabled { get; set; }
        public StandaloneReaderStateManager(IPatientData patientData, StandalonePatientStateManager proxy, Guid instanceId) : base(patientData, proxy, instanceId, null)
        {
        }

        public override bool IsPreview
        {
            get
            {
                return true;
            }
        }

        protected override void _SetCompression()
        {
            Compression = PacketCompression.None;
        }

        /// <summary>
        /// The proxy receives the reader cast to StandaloneReader, which is the type
        /// ConnectToReaderService stores in _Reader.
        /// </summary>
        protected override ReadServiceProxy _CreateReadServiceProxy()
        {
            return new StandaloneReadServiceProxy(_Reader as StandaloneReader, this);
        }

        /// <summary>
        /// Uses the version from the launch string if there is one, and otherwise the local build
        /// number. So a plain file open reports this build as the server version.
        /// </summary>
        public override Version ServerVersion
        {
            get
            {
                if (_configServerVersion != null)
                    return _configServerVersion;
                return new Version(Tools.BuildNumber);
            }
        }

        /// <summary>
        /// A plain path opens the file on its own. A string containing '|' must hold at least five
        /// fields: exam path, config url, config pipe name, config server version and access code.
        /// Five fields create a config reader and enable import. Four fields throw
        /// IndexOutOfRangeException, which is logged and returns false before any reader is
        /// created.
        /// </summary>
        public override bool ConnectToReaderService(string url, Guid accessCode)
        {
            try
            {                
                var examFilePath = url;
                IReader configReader = null;

                // Switch url ....
                if (url.Contains('|'))
                {
                    var urls = url.Split('|');
                    examFilePath = urls[0];
                    var configUrl = urls[1];
                    var configNamedPipe = urls[2];
                    _configServerVersion = new Version(urls[3]);
                    _AccessCode = new Guid(urls[4]);

                    configReader = _CreateReaderChannel(configUrl, configNamedPipe);
                    ImportEnabled = true;
                }
                                
                ExamFilePath = examFilePath;
                // For a plain path, both the server version and the config reader passed here are
                // null.
                var record = new StandaloneReader(examFilePath, _configServerVersion, configReader);
                _Reader = record;

                return true;
            }
            catch (ConfigSettingsNotFoundException)
            {
                // Missing config settings set Error and then end the process with exit code 0.
                Error = new Exception("Config Database has not been configured. Launch Signum.Server.Config.exe and configure Config Database.");
                Environment.Exit(0);
            }
            catch (Exception x)
            {
                _logger.Error("### Exception in StandaloneReaderStateManager.ConnectToReaderServce: ", x);
            }
            return false;
        }

        /// <summary>
        /// No server access was granted, so there is nothing to release.
        /// </summary>
        protected override void _ReleaseAccess(Guid accessCode)
        {
        }
        /// <summary>
        /// Reads the patient record stored in the exam. If it deserializes to null, a blank patient
        /// is used, so CurrentPatient is set to an object either way.
        /// </summary>
        protected override void _RefreshPatientInfo()
        {
            var patientInfo = Tools.DataContractDeserialize<PatientInfo>(_Reader.GetExamData(ExtensionInfoTypes.PatientInfo));
            if (patientInfo != null)
                CurrentPatient = new Patient.Data.Patient(patientInfo);
            else
                CurrentPatient = new Patient.Data.Patient();
        }
        /// <summary>
        /// The pushed buffer is ignored. Patient info is read from the file only while
        /// CurrentPatient is still null, and the same rule applies to the exam below.
        /// </summary>
        protected override void _HandlePatientInfoRefresh(byte[] buffer)
        {
            if (CurrentPatient == null)
            {
                _RefreshPatientInfo();
            }
        }
        protected override void _HandleExamInfoRefresh(byte[] buffer)
        {
            if (CurrentExam == null)
            {
                _RefreshExamInfo();
            }
        }
        protected override void _RefreshExamInfo()
        {
            var examInfo = Tools.DataContractDeserialize<ExamInfo>(_Reader.GetExamData(ExtensionInfoTypes.ExamInfo));
            if (examInfo != null)
                CurrentExam = new Patient.Data.Exam(examInfo);
            else
                CurrentExam = new Patient.Data.Exam();

            // The exam type's default perspective is the first editable Review perspective. When
            // there is none, a new random id is used.
            var review = ConfigCache.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveTypeId == PerspectiveTypes.Review);

            CurrentExam.ExamType = new ExamType() { DefaultPerspectiveId = review == null ? Guid.NewGuid() : review.PerspectiveId };
        }

        /// <summary>
        /// There is no video host to set up in process, so this reports success.
        /// </summary>
        protected override bool _SetVideoHost(VideoSyncInfo videoSyncInfo)
        {
            return true;
        }

        public override void ConvertCurrentFileAsync(string targetFilePath, ExamInfo exam, PatientInfo patient)
        {
            // Starts a new foreground thread and returns at once. Any exception is stored in
            // Error, and no completion callback is raised.
            new Thread(()=> 
            {
                try
                {
                    (_Reader as StandaloneReader).ConvertFile(targetFilePath, exam, patient);
                }
                catch(Exception x)
                {
                    Error = x;
                }
            }).Start();
        }

        protected override ReaderViewModels _CreateViewModels()
        {
            return new StandaloneReaderViewModels(this, _PatientData, _Proxy as PatientStateManagerProxy);
        }

        public override bool CanSaveConfigDB
        {
            get
            {
                return false;
            }
        }

        protected override void _LoadUserConfiguration()
        {
            // Loads a default user setting instead of a stored per-user configuration.
            UserConfiguration.CurrentConfiguration.LoadUserSetting(UserSetting.CreateDefaultUserSetting());
        }
    }
}
