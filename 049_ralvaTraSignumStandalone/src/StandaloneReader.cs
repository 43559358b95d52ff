/*
 * Opens a single exam file from disk as a reader session with no server behind it. The
 * constructors record the path and start a named-pipe video host. The overrides then build the
 * session state, config cache and patient service locally instead of fetching them. GetConfigInfos
 * merges the montages stored in the exam into those from the config, ConvertFile writes the open
 * exam in another format, and Dispose closes the video host and the config cache. Editing,
 * classification and config saving are turned off.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.FENVEZA;
using ralvaTra.Signum.Server;
using ralvaTra.Signum.Server.Reader;
using ralvaTra.Signum.Server.Video;
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Toolbox.Utils;

namespace ralvaTra.Signum.Standalone
{
    public class StandaloneReader : Server.Reader.Reader
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(StandaloneReader));
        protected string _path;
        protected string _examFileExtension;
        protected IReader _configReader;
        protected Version _serverVersion;
        /// <summary>
        /// Built on first use by _GetConfigCache and reused afterwards, so _SetConfigData and
        /// ConvertFile share one cache. Dispose releases it through _ConfigData.
        /// </summary>
        private StandaloneConfigCache _config;
        protected Guid _examId;
        protected VideoStreamHost _videoHost;
        protected VideoInstanceProviderLogics _videoInstanceProviderLogics;

        /// <summary>
        /// This constructor only opens the video host. It sets no path, config reader or server
        /// version, so _GetSessionState gets a null path and a config cache built later gets a null
        /// reader and version.
        /// </summary>
        public StandaloneReader(Guid examId) : base(examId)
        {
            _examId = examId;
            _OpenVideoStreamHost();
        }
        /// <summary>
        /// _examId is copied from _AccessCode, so the ExamInfo built in _GetSessionState and the
        /// access code passed alongside it carry the same id. Video files are looked for in the
        /// exam file's folder.
        /// </summary>
        public StandaloneReader(string path, Version serverVersion, IReader configReader = null): base(Guid.NewGuid())
        {
            _examId = _AccessCode;
            _path = path;
            _videoPath = Path.GetDirectoryName(_path);
            _InitState(_AccessCode);
            _configReader = configReader;
            _serverVersion = serverVersion;
            _OpenVideoStreamHost();
        }

        /// <summary>
        /// Hosts the video play service on a named-pipe endpoint with no base addresses. Any
        /// failure is logged and swallowed, so the reader still opens, just without video.
        /// VideoProviderLogics is assigned only after Open succeeds, whereas _videoHost may already
        /// be set at that point and is then closed in Dispose.
        /// </summary>
        protected virtual void _OpenVideoStreamHost()
        {
            try
            {
                _videoInstanceProviderLogics = new VideoInstanceProviderLogics();
                _videoHost = new VideoStreamHost(_videoInstanceProviderLogics, new Uri[] { });
                var bindingsFactory = new Patient.Data.BindingsFactory("net.pipe", false, false);
                var uri = bindingsFactory.CreateVideoSourceEndpointUri(0, null, true, false);
                _videoHost.AddServiceEndpoint(typeof(Toolbox.VideoService.IVideoPlayService), bindingsFactory.CreateVideoSourceBinding(), uri);
                _videoHost.Open();
                VideoProviderLogics = _videoInstanceProviderLogics;

            }
            catch (Exception x)
            {
                _logger.Error(x);
            }
        }

        /// <summary>
        /// The base is disposed first. Closing the video host is guarded, so a failure there is
        /// logged and does not stop the config cache from being disposed. The cache is disposed
        /// only when a session state exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            try
            {
                _logger.Info("Closing _videoHost");
                if (_videoHost != null)
                {
                    _videoHost.CleanupAndClose();
                }
            }
            catch (Exception)
            {
                _logger.Error("Closing _videoHost FAILED");
            }
            if (_State != null && _ConfigData != null)
                _ConfigData.Dispose();
        }

        #region overrides
        /// <summary>
        /// With no session state there is nothing to configure, so _ConfigData stays unset.
        /// </summary>
        protected override void _SetConfigData()
        {
            if (_State == null)
                return;
            _ConfigData = _GetConfigCache();
        }
        protected override IConfigCache _GetConfigCache()
        {
            if(_config == null)
            {
                _config = new StandaloneConfigCache(_configReader, _serverVersion);
            }
            return _config;
        }
        protected override IPatientServiceInfo _GetPatientServiceInfo()
        {
            return new StandalonePatientServiceInfo();
        }

        protected override SessionStateBase _State { get; set; }

        /// <summary>The exam of the standalone session is the reader's own file, not one the server grants.</summary>
        protected override SessionStateBase _GetSessionState()
        {
            // Only the exam id and the file path are filled in; the user and the other fields stay
            // null.
            var access = new ServiceAccessInfo(null, new ExamInfo { ExamId = _examId }, null, null, _path, null, null, null, 111, null, null, null, null);
            // The method group is passed as the provider, so each call through it yields a new
            // StandalonePatientServiceInfo.
            return new StandaloneReaderSessionState(access, _GetPatientServiceInfo, _AccessCode);
        }

        /// <summary>The in-process reader is opened with any code (the view models pass Guid.Empty); its own code applies.</summary>
        public override bool Open(Guid accessCode)
        {
            return base.Open(_AccessCode);
        }

        /// <summary>
        /// After the base sets the source, an empty or missing video folder falls back to the exam
        /// file's folder. For example, a VideoPath pointing at a deleted directory becomes the
        /// folder of the opened file. Video is always marked as not on the web.
        /// </summary>
        protected override void _SetVideoSource(VideoSyncInfo videoSyncInfo)
        {
            base._SetVideoSource(videoSyncInfo);

            if (String.IsNullOrEmpty(videoSyncInfo.VideoPath) || !Directory.Exists(videoSyncInfo.VideoPath))
            {
                _SetDefaultVideoHostAndPath(videoSyncInfo);
            }
            videoSyncInfo.IsOnWeb = false;
        }
        protected override void _SetDefaultVideoHostAndPath(VideoSyncInfo videoSyncInfo)
        {
            videoSyncInfo.VideoPath = Path.GetDirectoryName(_Exam.FilePath);
        }

        /// <summary>
        /// Video info is dropped when any command-line argument is exactly "DISABLEVIDEO". The
        /// match is case-sensitive, so "disablevideo" has no effect. The first argument, the
        /// program path, is checked as well.
        /// </summary>
        protected override void _PreProcessExamData(ref IInfoBase info)
        {
            base._PreProcessExamData(ref info);
            var commandLineArgs = System.Environment.GetCommandLineArgs();
            foreach (var arg in commandLineArgs)
            {
                if (arg == "DISABLEVIDEO")
                    info = null;
            }
        }

        /// <summary>
        /// The patient service is created locally instead of connecting to one.
        /// </summary>
        protected override void _Connect()
        {
            _PatientServiceInfo = new StandalonePatientServiceInfo();
        }

        #endregion overrides
                
        /// <summary>
        /// Makes the protected packet read available outside the reader hierarchy, for a start time
        /// and duration.
        /// </summary>
        public IPacket[] ReadPackets(DateTime start, TimeSpan duration, Guid dataSupplierInstanceId)
        {
            return _ReadPackets(start, duration, dataSupplierInstanceId);
        }
        
        /// <summary>
        /// When the extensions are equal (compared case-sensitively), the file is copied and
        /// File.Copy throws if the target exists. Otherwise only Fenmerio FENVEZA and .edf targets are
        /// supported; any other throws NotImplementedException.
        /// </summary>
        internal void ConvertFile(string targetFilePath, ExamInfo exam, PatientInfo patient)
        {
            string sourceExtension = Path.GetExtension(exam.Path);
            string targetExtension = Path.GetExtension(targetFilePath);
            if (sourceExtension == targetExtension)
            {
                File.Copy(exam.Path, targetFilePath);
                return;
            }

            // A case difference counts as a different extension. For example, source "a.edf" and
            // target "b.EDF" are not copied; the EDF branch below matches ignoring case, so the
            // file is converted with EdfDataAccess.
            string typeAssemblyName = string.Empty;
            string typeName = string.Empty;
            if (FixedFileformats.IsFenmerioFENVEZA(targetExtension))
            {
                typeAssemblyName = Assembly.GetAssembly(typeof(ralvaTra.Signum.FileFormats.Signum.SignumDataAccess)).FullName;
                typeName = typeof(ralvaTra.Signum.FileFormats.Signum.SignumDataAccess).FullName;
            }
            else if (targetExtension.Equals(".edf", StringComparison.OrdinalIgnoreCase))
            {
                typeAssemblyName = Assembly.GetAssembly(typeof(ralvaTra.Signum.FileFormats.EDF.EdfDataAccess)).FullName;
                typeName = typeof(ralvaTra.Signum.FileFormats.EDF.EdfDataAccess).FullName;
            }
            else
                throw new NotImplementedException();

            // The writer type is found through its assembly's full name via AssemblyLoader.
            Assembly a = AssemblyLoader.GetAssemblyByName(typeAssemblyName);

            // The writer is created by reflection and given the shared config cache. It builds the
            // target from the open exam with an empty visit and a fresh TaskProgress, and is
            // disposed when done.
            using (IDataAccess accessModule = Activator.CreateInstance(a.GetType(typeName)) as IDataAccess)
            {
                accessModule.Config = _GetConfigCache();
                accessModule.CreateFrom(_Exam, patient, exam, new VisitInfo(), targetFilePath, new TaskProgress(), null, null, false);
            }
        }

        /// <summary>
        /// Classification is not run here; the call returns with no effect.
        /// </summary>
        public override void Classify(Guid modelId, DateTime start, TimeSpan duration)
        {
        }

        /// <summary>
        /// Callers asking whether the exam may be modified always get false.
        /// </summary>
        public override bool CanModify()
        {
            return false;
        }
        /// <summary>
        /// Single throws unless the base results hold exactly one entry for each type that was
        /// requested and is handled below. Each entry is decompressed, rewritten and recompressed
        /// in place inside the returned array.
        /// </summary>
        public override ConfigInfo[] GetConfigInfos(Guid[] infoTypes)
        {
            var results = base.GetConfigInfos(infoTypes);

            Montage[] montages = null;

            if(infoTypes.Contains(InfoTypes.MontageInfo))
            {
                var montageInfo = results.Single(i => i.InfoType == InfoTypes.MontageInfo);

                var montagesFromConfig = Tools.DataContractDeserialize<Montage[]>(_Decompress(montageInfo.Info));

                // Run through the exam and get existing monatges
                var examMontages = _Exam.ReadInfo(InfoTypes.ConfigMontageCollection, Guid.Empty) as ConfigMontageCollection ?? new ConfigMontageCollection();

                // Config montages win when an id is shared. For example, config ids A and B with
                // exam ids B and C give A and B from the config, followed by C from the exam.
                var montageIdsFromConfig = montagesFromConfig.Select(m => m.MontageId).ToList();

                montages = montagesFromConfig.Union(examMontages.Where(m => !montageIdsFromConfig.Contains(m.MontageId))).ToArray();

                montageInfo.Info = _Compress(Tools.DataContractSerialize(montages));
            }

            if (infoTypes.Contains(InfoTypes.PerspectiveInfo))
            {
                var perspectivesInfo = results.Single(i => i.InfoType == InfoTypes.PerspectiveInfo);
                var perspectives = Tools.DataContractDeserialize<Perspective[]>(_Decompress(perspectivesInfo.Info));
                // Every perspective is pointed at the full merged montage list. montages is only
                // set when MontageInfo was requested too; otherwise the perspectives keep their
                // montage ids.
                if (montages != null)
                {
                    foreach (var perspective in perspectives)
                    {
                        perspective.MontageIds = montages.Select(m => m.MontageId).ToArray();
                    }
                }
                perspectivesInfo.Info = _Compress(Tools.DataContractSerialize(perspectives));
            }   
            
            return results;
        }
                
        /// <summary>
        /// Applying config does nothing in this reader, and neither does saving it below.
        /// </summary>
        protected override void _OnConfigApplying(ISettingsInfo infoBase)
        {
        }

        protected override void _OnConfigSaving()
        {
        }

        #region IEEG
        /// <summary>
        /// Returns false when the file does not initialise as that format or when the check throws.
        /// </summary>
        private bool IsNihonFile() 
        {
            bool result = false;
            try
            {
                result = new NihonFenvezaFile(_path).Init();
            }
            catch
            {
            }
            return result;
        }
        #endregion

    }
}
