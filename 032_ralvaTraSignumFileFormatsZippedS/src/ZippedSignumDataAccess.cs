/*
 * Reads and writes zipped exam archives that hold a serialized ZippedSignumStaticInfo entry, the
 * exam data file and optional videos, attachments, overview setups and verification files.
 * CreateFrom gathers those files from an ExportFENVEZAExam target and hands them to Zipper.Zip.
 * _Open reads the static info and extracts the archive. In preview mode it extracts into a random
 * temp folder and waits only for the exam file; otherwise it extracts synchronously beside the
 * archive. It then loads the data-access class named in the static info and forwards reads to it.
 * The write and append overrides throw NotSupportedException, and Close releases the inner data
 * access and deletes preview files.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Server;
using System.Threading;
using ralvaTra.Branding;

namespace ralvaTra.Signum.FileFormats.ZippedSignum
{
    /// <summary>
    /// Read/Write zipped fenveza files.
    /// </summary>
    public class ZippedSignumDataAccess : ADataAccessBase
    {
        #region Default constructor

        /// <summary>
        /// Initializes a new instance of the ZippedSignumDataAccess class.
        /// </summary>
        public ZippedSignumDataAccess()
        {
            // Archives are password protected unless a caller turns this off; level 1 becomes
            // CompressionLevel.Fastest when Zipper.Zip casts it.
            this.PasswordProtect = true;            
            _compressionLevel = 1;
        }

        /// <summary>
        /// Initializes a new instance of the ZippedSignumDataAccess class.
        /// </summary>
        public ZippedSignumDataAccess(int compressionLevel)
        {
            // Cast to System.IO.Compression.CompressionLevel in Zipper.Zip, where 0 is Optimal, 1
            // Fastest and 2 NoCompression.
            this._compressionLevel = compressionLevel;
            this.PasswordProtect = true;
        }


        #endregion
               
        /// <summary>
        /// Name of the exam data entry inside the archive; when null, CreateFrom uses the target's
        /// own file name.
        /// </summary>
        public string ExamFileNameInZip { get; set; }
        public bool PasswordProtect { get; set; }

        #region private fields

        private int             _channelCount;
        /// <summary>
        /// Inner data access that reads the extracted exam file; it is created by reflection in
        /// _Open and released and set to null in Close.
        /// </summary>
        private IDataAccess     _fenvezaDataAccess;
        private string          _filePath;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ZippedSignumDataAccess));
        private ZippedSignumStaticInfo  _staticInfo;
        /// <summary>
        /// Folder that holds extracted files: a random temp subfolder in preview mode, otherwise
        /// the archive's own folder.
        /// </summary>
        private string _tempDir;
        /// <summary>
        /// Null means not yet chosen; _Open sets it to false if it is still null, after which the
        /// setter throws.
        /// </summary>
        private bool? _preview = null;
        private CancellationTokenSource _cancellationTokenSource;
        private int _compressionLevel = 1;
        private string _password;

        #endregion

        #region Public properties

        /// <summary>
        /// Return a boolean that specifies whether or not preview should be performed in the current opened file.
        /// </summary>
        public bool Preview 
        {
            get { return _preview.GetValueOrDefault(false); }
            set
            {
                if (_preview.HasValue)
                    throw new NotSupportedException("The Preview property can only be set once!");

                _preview = value;
            }
        }

        /// <summary>
        /// Returns null when PasswordProtect is false. Otherwise it returns the explicitly set
        /// password or, if none was set, the default from ZippedExamInfoProvider.
        /// </summary>
        public string Password
        {
            get 
            {
                if (PasswordProtect == false)
                    return null;
                else 
                    return this._password ?? ZippedExamInfoProvider.Password;
            }
            set
            {
                this._password = value;
            }
        }
        #endregion

        #region Base class methods

        #region Key features

        /// <summary>
        /// </summary>
        public override int ChannelCount
        {
            get { return _channelCount; }
        }

        public override string FilePath
        {
            get { return _filePath; }
        }

        #endregion

        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        protected override bool _Open(Guid examId, string path, bool readOnly, FileOptions? fileOptions = default(FileOptions?))
        {
            if (!readOnly)
                throw new System.NotSupportedException("can't ieegz files must be opened as read-only");

            // Fixing the mode here makes any later attempt to set Preview throw, so the extraction
            // folder chosen below cannot change while the file is open.
            if (!_preview.HasValue)
                _preview = false;

            _examId = examId;

            //Read Info
            ZippedExamInfoProvider infoProvider = new ZippedExamInfoProvider();
            // Reads only the static info; its result is what _Open returns, but the extraction
            // below runs regardless of it.
            bool isOpen = infoProvider.Open(path);

            _staticInfo = infoProvider.Info;
            // The channel count comes from the static info, not from the inner data access opened
            // later.
            _channelCount = infoProvider.ChannelCount;

            // Unzip everthing
            if (Preview)
            {
                // A fresh random folder keeps concurrent previews apart and lets Close delete
                // everything in it.
                _tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            }
            else
            {
                // Non-preview extraction writes next to the archive, and Close does not delete
                // these files.
                _tempDir = Path.GetDirectoryName(path);
            }

            if (!Directory.Exists(_tempDir))
                Directory.CreateDirectory(_tempDir);
            
            // The inner data access opens this path. FENVEZAFileName must therefore equal the exam
            // entry's name in the archive, and CreateFrom ensures this by using the same
            // expression for both.
            _filePath = Path.Combine(_tempDir, _staticInfo.FENVEZAFileName);
           

            var viewModel = new CompressViewModel(path);

            if (Preview)
            {
                // Two participants: this thread and the progress handler that sees the exam file
                // finish. The phase ends when both have signalled, so this thread resumes as soon
                // as the exam file is on disk while the remaining entries keep extracting.
                var unZipCompleteBarrier = new Barrier(2);

                // Only the update reporting the exam file at 100 percent joins the barrier, and it
                // blocks the extraction until this thread has also signalled.
                viewModel.ProgressChanged += (object sender, CompressProgressEventArgs e) =>
                {
                    try
                    {
                        var compProgArgs = e;
                        if (compProgArgs.CurrentFileCompressionProgress >= 1
                            && compProgArgs.CurrentFileName.Equals(_staticInfo.FENVEZAFileName))
                            unZipCompleteBarrier.SignalAndWait();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                  
                };

                viewModel.CompressionCompleted += (object sender, EventArgs e) =>
                {
                    try
                    {
                        // Handles the case where no completion report for the exam file arrives.
                        // If only this thread has signalled (one participant left), this handler
                        // supplies the second signal with a zero timeout so _Open is released. If
                        // the phase already ended, the count is back to 2 and nothing is
                        // signalled.
                        if (unZipCompleteBarrier.ParticipantsRemaining == 1)
                            unZipCompleteBarrier.SignalAndWait(0);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                  
                };
                _logger.Info("UnZipAsync");
                viewModel.UnzipAsync(_tempDir, null);
                // Waits until the exam file is extracted or the whole extraction completes, and
                // only then checks for a stored extraction error.
                unZipCompleteBarrier.SignalAndWait();

                if (viewModel.CompressError != null)
                    throw viewModel.CompressError;
            }
            else
            {
                // Blocking extraction of every entry; CheckError then throws on an error or when
                // the status is not Completed.
                viewModel.Unzip(_tempDir, null);
                CheckError(viewModel);
            }

            //Open Physical data access
            Assembly physicalAssembly = AssemblyLoader.GetAssemblyByName(this._staticInfo.IDataAccessAssemblyName);
            _fenvezaDataAccess = physicalAssembly.CreateInstance(_staticInfo.IDataAccessClassName) as IDataAccess;

            _fenvezaDataAccess.Open(_examId, _filePath, readOnly: true);

            return isOpen;
        }

        /// <summary>
        /// Rethrows the extraction's stored exception when there is one, and otherwise throws a
        /// generic exception for any status other than Completed.
        /// </summary>
        private static void CheckError(CompressViewModel compress)
        {
            if (compress.CompressError != null || compress.Status != Toolbox.Utils.Interfaces.TaskStatus.Completed)
            {
                if (compress.CompressError != null)
                {
                    throw compress.CompressError;
                }

                throw new Exception("Failed to UnCompress Archive");
            }
        }

        /// <summary>
        /// Only prepares the output path and writes no archive. A null or empty path becomes the
        /// exam id string, and an existing file is deleted when overwrite is set. The result is
        /// just the file name, e.g. C:\out\exam.zip gives exam.zip.
        /// </summary>
        protected override string _Create(Guid examId, string createByUser, string path, FileOptions? fileOptions, bool overwrite)
        {
            this._examId = examId;

            if (string.IsNullOrEmpty(path))
            {
                // use examId string as file name in case none is given.
                path = examId.ToString();
            }

            // Delete file in case it exists
            if (overwrite && File.Exists(path))
                File.Delete(path);

            return Path.GetFileName(path);
            
        }
        /// <summary>
        /// Only ExportFENVEZAExam targets are accepted, because the export settings come from them:
        /// video inclusion, attachments, overview setups, verification folder and data-access type.
        /// The returned value is what base.Create gives for path.
        /// </summary>
        public override string CreateFrom(IDataAccess target,
            PatientInfo patientInfo,
            ExamInfo examInfo,
            VisitInfo visitInfo,
            string path,
            TaskProgress progressKeeper,
            ExamDataVerificationInfo verificationInfo = null,
            List<EventMarker> events = null,
            bool skipPrune = false)
        {
            ExportFENVEZAExam exportExam = target as ExportFENVEZAExam;
            if (exportExam == null)
                throw new ArgumentException("target must be of type ExportFENVEZAExam");

            var staticPath = base.Create(examInfo.ExamId, string.Empty, path);

            List<Zipper.ZipFileInfo> filesToBeIncluded = new List<Zipper.ZipFileInfo>();

            List<string> videoPaths = new List<string>();
            string fenvezaFileNameInZip;

            // Video sources are resolved against the exam file's folder, and only ready local
            // files are taken (IsOnWeb false, OnlyReady true). Distinct drops streams that share
            // one source file.
            if (exportExam.IncludeVideo)
            {
                var videoInfo = (VideoSyncInfo)target.ReadInfo(InfoTypes.VideoSyncInfo, Guid.Empty);
                videoInfo.IsOnWeb = false;
                videoInfo.OnlyReady = true;
                videoInfo.VideoPath = Path.GetDirectoryName(target.FilePath);
                videoPaths.AddRange(videoInfo.VideoFiles.Select(vf => videoInfo.GetVideoSource(vf)).Distinct());
                filesToBeIncluded.AddRange(videoPaths.Select(f => new Zipper.ZipFileInfo() { FileInfo = new FileInfo(f) }));
            }

            //Write static info

            _staticInfo = new ZippedSignumStaticInfo()
            {
                Patient = patientInfo,
                Exam = examInfo,
                Visit = visitInfo,
                Notch = new NotchFrequencyInfo()
                {
                    NotchFrequency = ((NotchFrequencyInfo)target.ReadInfo(ExtensionInfoTypes.NotchFrequencyInfo, Guid.Empty)).NotchFrequency
                },

                IDataAccessAssemblyName = exportExam.IDataAccessAssemblyName,
                IDataAccessClassName = exportExam.IDataAccessClassName,
                FENVEZAFileName = ExamFileNameInZip ?? Path.GetFileName(target.FilePath),
               
                VideoFiles = videoPaths.ToArray(),
                ExamDataVerificationInfo = verificationInfo


            };
            if (exportExam.Attachments != null)
            {
                // The static info records each attachment by file name only, paired with its
                // unchanged second value, while the files themselves are zipped from their full
                // paths.
                _staticInfo.Attachments = exportExam.Attachments.Select(t => new Tuple<string, string>(Path.GetFileName(t.Item1), t.Item2)).ToArray();
                filesToBeIncluded.AddRange(exportExam.Attachments.Select(f => new Zipper.ZipFileInfo() { FileInfo = new FileInfo(f.Item1) }));
            }

            // Overview setup entries that are empty or point to missing files are skipped without
            // error.
            foreach(var overviewSetup in exportExam.OverviewSetupFiles)
            {
                if(!string.IsNullOrEmpty(overviewSetup) && File.Exists(overviewSetup))
                {
                    filesToBeIncluded.Add(new Zipper.ZipFileInfo() { FileInfo = new FileInfo(overviewSetup) });
                }
            }

            // Same expression as FENVEZAFileName above, so _Open finds the extracted exam file
            // under the name recorded in the static info.
            fenvezaFileNameInZip = ExamFileNameInZip ?? Path.GetFileName(target.FilePath);

            if (!string.IsNullOrEmpty(exportExam.VerificationFilesDirectory) &&
                Directory.Exists(exportExam.VerificationFilesDirectory))
            {
                // Verification files go into a folder named after the exam entry, e.g. rec.e gives
                // rec.keegcrc/sig.dat, and subfolders of the source directory are not taken. For
                // .e and .fenveza exams, Zipper.Zip replaces this name with a path relative to the
                // exam file.
                var extensionFolderName = Path.GetFileNameWithoutExtension(fenvezaFileNameInZip) + ".keegcrc";
                var verficationFiles = Directory.GetFiles(exportExam.VerificationFilesDirectory, "*", SearchOption.TopDirectoryOnly);
                foreach (var verificationFile in verficationFiles)
                {
                    FileInfo fileInfo = new FileInfo(verificationFile);
                    filesToBeIncluded.Add(new Zipper.ZipFileInfo
                    {
                        FileInfo = new FileInfo(verificationFile),
                        FileNameInZip = Path.Combine(extensionFolderName, fileInfo.Name)
                    });
                }
            }

            // A marker file named onlineimportfile beside the exam file flags the export;
            // ZippedExamInfoProvider reports it as IsOnlineImportExam.
            if (File.Exists(Path.Combine(Path.GetDirectoryName(target.FilePath), "onlineimportfile")))
                _staticInfo.IsOnlineImportFile = true;

            _logger.Info("Adding files to Zip:" + target.FilePath);
            foreach(var file in filesToBeIncluded)
            {
                _logger.Info(file.FileInfo.FullName);
            }
            // Inserted after the logging loop, so the exam file becomes the first data entry
            // written after the static-info entry.
            filesToBeIncluded.Insert(0, new Zipper.ZipFileInfo() { FileInfo = new FileInfo(target.FilePath), FileNameInZip = fenvezaFileNameInZip});

            // The static info is serialized here and stored under StaticInfoEntryName, which
            // ZippedExamInfoProvider.Open reads back when the archive is opened.
            Zipper.Zip(path, target.FilePath, progressKeeper, filesToBeIncluded, Tools.DataContractSerialize<ZippedSignumStaticInfo>(_staticInfo), ZippedSignumStaticInfo.StaticInfoEntryName, this.Password, _compressionLevel);

            _logger.Info("Finished zipping files to Zip: "+ target.FilePath);   

            // Zipper.Zip reports progress only while copying bytes, so this marks completion even
            // when every file is empty.
            progressKeeper.Progress = 1;

            return staticPath;
        }

        protected override string _GetFileExtension()
        {
            return BrandHelper.GetBrand().GetFENVEZAZipFileExtension();
        }

        /// <summary>
        /// Closes the inner data access before deleting files, because handles still open on the
        /// extracted exam file would block deletion. Files are removed only in preview mode.
        /// </summary>
        public override void Close()
        {
            if (_cancellationTokenSource != null)
                _cancellationTokenSource.Cancel();

            if (_fenvezaDataAccess != null)
            {
                _fenvezaDataAccess.Close();
                _fenvezaDataAccess = null;
            }

            if(Preview)
            {
                if (Directory.Exists(_tempDir))
                {
                    var files = Directory.GetFiles(_tempDir, "*", System.IO.SearchOption.AllDirectories).ToArray();
                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (System.IO.IOException ex)
                        {
                            // A file that cannot be deleted now is scheduled for deletion at the
                            // next reboot via MoveFileEx with a null destination and
                            // DelayUntilReboot; the error is logged only if that also fails.
                            var ret = MoveFileEx(file, null, MoveFileFlags.DelayUntilReboot);
                            if (ret == false)
                                _logger.Error(ex);
                        }
                    }

                    try
                    {
                        // Recursive delete removes any leftover subfolders; on failure the folder
                        // itself is scheduled for deletion at reboot in the same way.
                        Directory.Delete(_tempDir, true);
                    }
                    catch (System.IO.IOException ex)
                    {
                        var ret = MoveFileEx(_tempDir, null, MoveFileFlags.DelayUntilReboot);

                        if (ret == false)
                            _logger.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// The read overrides forward to the inner data access, so they need a successful _Open;
        /// after Close that field is null and calls through it throw NullReferenceException.
        /// </summary>
        protected override Segments _ReadSegments()
        {
            return _fenvezaDataAccess.Segments;
        }

        

        protected override LabelCollection _ReadLabels()
        {
            return _fenvezaDataAccess.Labels;
        }

        protected override void _Read(DateTime dateTime, double duration, Label[] labels,
            out IPacket packet)
        {
            _fenvezaDataAccess.Read(dateTime, duration, labels, out packet);
        }

        /// <summary>
        /// Win32 MoveFileEx, used only by Close for deferred deletion.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// Values match the Win32 MOVEFILE_* flags; only DelayUntilReboot is used.
        /// </summary>
        [Flags]
        enum MoveFileFlags
        {
            None = 0,
            ReplaceExisting = 1,
            CopyAllowed = 2,
            DelayUntilReboot = 4,
            WriteThrough = 8,
            CreateHardlink = 16,
            FailIfNotTrackable = 32,
        }

        public override IInfoBase ReadInfo(Guid infoType, Guid uniqueId)
        {
            return _fenvezaDataAccess.ReadInfo(infoType, uniqueId);
        }
        

        public override AsRecordedMontageCollection GetAsRecordedMontageCollection(Guid displayId)
        {
            return _fenvezaDataAccess.GetAsRecordedMontageCollection(displayId);
        }


        public override bool SupportsPacket(Guid packetTypeId, out bool canAppend)
        {
            return this._fenvezaDataAccess.SupportsPacket(packetTypeId, out canAppend);
        }

        protected override TimeSpan _GetDataFrameDuration()
        {
            return _fenvezaDataAccess.DataRecordDuration;
        }

        protected override AsRecordedAmplifierSetupCollection _OnReadAmplifierSetups()
        {
            // Amplifier setups are read from the inner data access only when it implements
            // IDataAccess2; otherwise the base class result is returned.
            if (_fenvezaDataAccess is IDataAccess2)
                return (_fenvezaDataAccess as IDataAccess2).GetAsRecordedAmplifierSetupCollection();

            return base._OnReadAmplifierSetups();
        }

        public override IPacket ReadMatrix(DateTime timestamp, Guid seriesDescriptionId)
        {
            throw new NotSupportedException();
        }

        #region Changing methods
        //These methods will cause an exception no matter what input
        public override void WriteInfo(DateTime createDateTime, IInfoBase settings)
        {
            throw new NotSupportedException();
        }

        public override void DeleteInfo(IInfoBase settings)
        {
            throw new NotSupportedException();
        }

        protected override void _OnWrite(IPacket packet)
        {
            throw new NotSupportedException();
        }


        public override void Append(IPacket packet)
        {
            throw new NotSupportedException();
        }

        protected override void _OnDequeueBuffer()
        {
            throw new NotSupportedException();
        }
        #endregion
        protected override Segments _GetSegments()
        {
            return _fenvezaDataAccess.Segments;
        }

        protected override VideoSyncInfo _ReadVideoSyncInfo(VideoStreamType streamType)
        {
            // Video sync info likewise needs IDataAccess2 on the inner data access; otherwise null
            // is returned.
            if (_fenvezaDataAccess is IDataAccess2)
                return (_fenvezaDataAccess as IDataAccess2).ReadVideoSyncInfo((int)streamType);

            return null;
        }


        protected override void _OnWriteSynchronusly(IPacket packet)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Takes a folder, not an archive, and reads StaticInfo.xml from an already extracted
        /// archive. Returns its verification info, or null for a null path, a missing file or info
        /// without verification data.
        /// </summary>
        public static ExamDataVerificationInfo GetVerificationFromStaticInfo(string path)
        {
            if (path == null) return null;
            FileInfo staticInfoFile = new FileInfo(Path.Combine(path, "StaticInfo.xml"));
            if (staticInfoFile.Exists)
            {
                var staticInfo = Tools.DataContractDeserialize<ZippedSignumStaticInfo>(File.ReadAllBytes(staticInfoFile.FullName));
                if (staticInfo?.ExamDataVerificationInfo != null)
                    return staticInfo.ExamDataVerificationInfo;
            }
            return null;
        }
    }

    /// <summary>
    /// Serialized with DataContract into the StaticInfo.xml entry by CreateFrom, and read back by
    /// ZippedExamInfoProvider.Open and GetVerificationFromStaticInfo. Renaming a DataMember
    /// property changes its XML element name, so that value would no longer be read from existing
    /// archives.
    /// </summary>
    [DataContract]
    public class ZippedSignumStaticInfo
    {
        public const string StaticInfoEntryName = "StaticInfo.xml";

        [DataMember]
        public PatientInfo Patient { get; set; }
        [DataMember]
        public ExamInfo Exam { get; set; }
        [DataMember]
        public VisitInfo Visit { get; set; }

        [DataMember]
        public NotchFrequencyInfo Notch { get; set; }

        /// <summary>
        /// Name of the exam data entry inside the archive, and of the extracted file that _Open
        /// passes to the inner data access.
        /// </summary>
        [DataMember]
        public string FENVEZAFileName { get; set; }

        [DataMember]
        public string[] VideoFiles { get; set; }

        /// <summary>
        /// Item1 is the attachment's file name within the archive; Item2 is carried over unchanged
        /// from the export target.
        /// </summary>
        [DataMember]
        public Tuple<string, string>[] Attachments { get; set; }
        [DataMember]
        public string IDataAccessAssemblyName { get; set; }
        [DataMember]
        public string IDataAccessClassName { get; set; }
        [DataMember]
        public bool IsOnlineImportFile { get; set; }

        /// <summary>
        /// Signatures and verification states.
        /// </summary>
        [DataMember]
        public ExamDataVerificationInfo ExamDataVerificationInfo { get; set; }

    }
}
