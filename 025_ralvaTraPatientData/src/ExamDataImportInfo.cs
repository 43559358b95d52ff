/*
 * Describes one exam import job: which files to send, how to treat them, and which files are still
 * pending. The constructor filters the given files by ImportBehavior and stores them through the
 * Files setter, which also keeps a snapshot of them as the original list. Cleanup removes finished
 * files from Files while that snapshot stays as it is, and AddFiles works only before the first
 * removal. Save, Load and Delete keep the object as a data-contract file named after AccessCode
 * inside ExamPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    [KnownType(typeof(PruneInfo3))]
    public class ExamDataImportInfo
    {
        public const string FileExtension = ".importinfo";
        /// <summary>
        /// Nullable backing fields let an absent or null value fall back to the default chosen in
        /// the matching property getter.
        /// </summary>
        [DataMember]
        private Guid? _initiatingUserId;

        [DataMember]
        private ImportBehavior? _importBehavior;

        [DataMember(IsRequired = false)]
        public int PostProcessType = 0;

        /// <summary>
        /// Neither field is serialized. Deserialization fills Files through its private setter,
        /// which rebuilds _originalFiles from the same data, so after Load the snapshot equals what
        /// Files held when it was saved.
        /// </summary>
        private ImportFileInfo[] _originalFiles;
        private ImportFileInfo[] _files;

        [DataMember]
        private bool? _compress;

        [DataMember]
        private bool? _waitForRecorder;

        [DataMember]
        public Guid ExamId { get; set; }

        public string ExamPath { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ExamDisplayName { get; set; }

        [DataMember]
        public Guid AccessCode { get; set; }

        [DataMember]
        public bool DoThreadedStreaming { get; set; }

        public Guid InitiatingUserId {
            get {
                if (_initiatingUserId == null)
                    return Guid.Empty;

                return _initiatingUserId.Value;
            }
            set { _initiatingUserId = value; }
        }
        public Guid ConvertFileFormatTaskId { get; set; }

        /// <summary>
        /// Used to determine target session
        /// </summary>
        [DataMember]
        public Guid ConnectionId { get; set; }

        [DataMember]
        public bool AllowCancel { get; set; }

        [DataMember]
        public IPruneInfo[] PruneInfos { get; set; }

        /// <summary>
        /// Defaults to FENVEZAAndVideo when nothing was set.
        /// </summary>
        public ImportBehavior ImportBehavior {
            set { _importBehavior = value; }
            get { return _importBehavior.GetValueOrDefault(ImportBehavior.FENVEZAAndVideo); }
        }


        /// <summary>
        /// ORIGINAL files !
        /// </summary>
        public IEnumerable<ImportFileInfo> OriginalFiles { get{return _originalFiles;} }

        [DataMember]
        public ImportFileInfo[] Files {
            get {
                return _files;
            }
            private set
            {
                _files = value;
                // ToArray makes a separate array, so Cleanup replacing _files leaves the snapshot
                // unchanged; both arrays share the same ImportFileInfo objects.
                _originalFiles = value.ToArray();
            }
        }

        /// <summary>
        /// Compress the Dataimport, meaning put all of its files in a zip file
        /// </summary>
        public bool Compress {
            get { return _compress.GetValueOrDefault(false); }
            set {
                _compress = value;
                if( value ) {
                    // Each time Compress is set to true, a new random temp path with a .zip
                    // extension and a new FileId are created; with no supported extensions passed,
                    // ImportFileInfo classifies the file as ZipArchive.
                    var filePath = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
                    filePath = Path.ChangeExtension( filePath, "zip" );
                    ZipFile = new ImportFileInfo( filePath, new string[0]);
                }
                else {
                    ZipFile = null;
                }
            }
        }

        [DataMember]
        public bool PerformSpikeAndSeizure { get; set; }

        public bool WaitForRecorder {
            get { return _waitForRecorder.GetValueOrDefault(false); }
            set { _waitForRecorder = value; }
        }

        [DataMember]
        public string ServerCertificateThumbprint { get; set; }

        /// <summary>
        /// Serialized on its own, because the Compress setter does not run on deserialization.
        /// </summary>
        [DataMember]
        public ImportFileInfo ZipFile { get; private set; }

        public Guid ZipFileId {
            get {
                if( ZipFile == null )
                    return Guid.Empty;
                return ZipFile.FileId;
            }
        }

        public bool DeleteSourceFilesOnSuccess
        {
            get
            {

                return _deleteSourceFilesOnSuccess.GetValueOrDefault(false);
            }
            set
            {
                _deleteSourceFilesOnSuccess = value;
            }
        }

        [DataMember]
        private bool? _deleteSourceFilesOnSuccess;

        public IEnumerable<ImportFileInfo> VideoFiles {
            get { return Files.Where( f => f.FileType == ExamDataFileType.Video ); }
        }

        public IEnumerable<ImportFileInfo> FilesExceptExamDataFile {
            get { return Files.Where(f => f.FileType != ExamDataFileType.ExamData); }
        }

        /// <summary>
        /// -1 means the file list was never set, which is distinct from 0 files left.
        /// </summary>
        public int NoFilesLeft { 
            get {
                if( _files == null )
                    return -1;

                return _files.Count();
            }
        }
        public long TotalSize { 
            get {
                if( _files == null )
                    return 0;

                // Reads each pending file's size from disk on every call; FileInfo.Length throws
                // when a file no longer exists.
                return _files.Sum(f => new FileInfo(f.FilePath).Length);
            }
        }

        [DataMember]
        public FileTransferJobType TransferType { get; set; }

        /// <summary>
        /// Removes a finished file and reports whether nothing is left. When the id equals
        /// ZipFileId, the whole archive is done and the list is emptied; with no ZipFile, ZipFileId
        /// is Guid.Empty, so Guid.Empty also takes that branch. An unknown id removes nothing.
        /// Example: with three files, cleaning up one returns false and leaves two.
        /// </summary>
        public bool Cleanup(Guid fileId) {
            if( fileId == ZipFileId ) {
                _files = new ImportFileInfo[0];
                return true;
            }

            var temp = _files.ToList();
            temp.Remove( temp.SingleOrDefault( f => f.FileId == fileId ) );
            _files = temp.ToArray();
            return temp.Count == 0;
        }

        public bool HasVideo { 
            get {
                // Reads the original snapshot, so it stays true after the video files have been
                // cleaned up.
                return _originalFiles.Count( f => f.FileType == ExamDataFileType.Video ) > 0;
            } 
        }

        /// <summary>
        /// The file's own extension is passed as the supported exam data extension, so the file is
        /// typed as exam data unless the .erd or .ovsetup rules in ImportFileInfo apply.
        /// </summary>
        public ExamDataImportInfo(string serverCertificateThumbprint, Guid examId, string fenvezaFilePath,
            bool allowCancel = true, ImportBehavior? importBehavior = null)
            : this(serverCertificateThumbprint, examId, new[] {
                new ImportFileInfo(fenvezaFilePath,
                    new[] {Path.GetExtension(fenvezaFilePath)})
            }, allowCancel, importBehavior, FileTransferJobType.ImportExam) {}

        public ExamDataImportInfo(string serverCertificateThumbprint, Guid examId, ImportFileInfo[] files, bool allowCancel = true, ImportBehavior? importBehavior = null,
                                  FileTransferJobType type=FileTransferJobType.ImportExam)
        {
            ServerCertificateThumbprint = serverCertificateThumbprint;
            ExamId = examId;
            AllowCancel = allowCancel;
            // Assigned before ImportBehavior is read below, so a null argument resolves to
            // FENVEZAAndVideo.
            _importBehavior = importBehavior;

            // The Video flag keeps every file. FENVEZA alone drops video and sync files. With neither
            // flag, Files is never assigned and stays null.
            if (ImportBehavior.HasFlag(ImportBehavior.Video))
                Files = files;
            else if (ImportBehavior.HasFlag(ImportBehavior.FENVEZA))
                Files = files.Where(f => f.FileType != ExamDataFileType.Video && f.FileType != ExamDataFileType.SyncInfo).ToArray();
            TransferType = type;
        }

        public string ExamDataFileLocalPath
        {
            // First throws InvalidOperationException when no original file has type 0 or OvSetup.
            get { return _originalFiles.First(f => f.FileType == 0 || f.FileType == ExamDataFileType.OvSetup).FilePath; }
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Version ServerVersion { get; set; }

        public void Save()
        {
            // ExamPath and AccessCode must already be set, because together they form the target
            // path.
            File.WriteAllBytes(_GetPath(ExamPath, AccessCode), Tools.DataContractSerialize(this));
        }

        public void Delete()
        {
            var p = _GetPath(ExamPath, AccessCode);
            if (File.Exists(p))
            {
                Tools.PerformIOActionWithRetry(() => File.Delete(p), TimeSpan.FromSeconds(10));
            }
        }

        public static ExamDataImportInfo Load(string examPath, Guid accessCode)
        {
            var p = _GetPath(examPath, accessCode);

            if (!File.Exists(p))
                return null;

            var importInfo = Tools.DataContractDeserialize<ExamDataImportInfo>(File.ReadAllBytes(p));
            importInfo.ExamPath = examPath;
            return importInfo;
        }

        private static string _GetPath(string examPath, Guid accessCode)
        {
            // For example, ExamPath C:\Exams\E1 gives C:\Exams\E1\<AccessCode in hyphenated
            // form>.importinfo.
            return Path.Combine(examPath, accessCode + FileExtension);
        }

        public void AddFiles(IEnumerable<string> newFiles) {
            // Compares each element using ImportFileInfo.Equals; once Cleanup has removed any
            // file, the sequences differ and adding files is refused.
            if (!Files.SequenceEqual(_originalFiles))
                throw new InvalidOperationException("can't update files after import has begun");
            var temp = Files.ToList();
            foreach (var file in newFiles) {
                // Paths are checked case-insensitively against the growing list, so a path that is
                // already present, or repeated in newFiles, is added only once.
                if (temp.Count(f => f.FilePath.Equals(file, StringComparison.OrdinalIgnoreCase)) == 0) {
                    // New files get the exam data file's extension as their supported extension,
                    // so those that share it are typed as exam data.
                    temp.Add(new ImportFileInfo(file, new[] {Path.GetExtension(ExamDataFileLocalPath)}));
                }
            }
            // The setter also resets the original snapshot so that it includes the added files.
            Files = temp.ToArray();
        }
    }
}
