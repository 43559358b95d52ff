/*
 * Reads a linked set of recorder files that starts at a ".FENVEZA" file, and exposes patient,
 * event, exam, segment and video-sync data from them. Init follows the chain by reading each
 * file's device block to get the next file's name, going FENVEZA to PNT to LOG to CND to an
 * optional CMT, and records each path found in Files. Open runs Init and then the Read methods,
 * which parse each file into its typed file object. The ".FENVEZA" stream stays open for the
 * object's lifetime, while the other files are closed once read. Segments, ChannelsCount,
 * VideoSyncInfo and GetBlockStarTime walk the FENVEZA control and data blocks, so they need
 * ReadFenvezaFile to have run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock;
using ralvaTra.Signum.FileFormats.FENVEZA.DataBlock;
using ralvaTra.Signum.FileFormats.FENVEZA.Files;
using log4net;

namespace ralvaTra.Signum.FileFormats.FENVEZA
{
    /// <summary>
    /// Read files from Nihon Koden FENVEZA-2100 or FENVEZA-1100
    /// https://www.nihonkohden.com/aboutus/ninshou/pdf/9Z2006012-0(D1C).pdf
    /// </summary>
    public class NihonFenvezaFile : IDisposable
    {
        /// <summary>
        /// Full path of the ".FENVEZA" file that heads the linked file chain; every other file path is
        /// found by following the chain from here.
        /// </summary>
        private readonly string _fenvezaFilePath;

        private ILog _logger;
        /// <summary>
        /// Chain paths filled in by Init through CheckFile, each taken from the previous file's
        /// next-file name. A path stays null when the chain ends before it, and the matching Read
        /// method then skips that file.
        /// </summary>
        private string _patientFilePath;
        private string _logFilePath;
        private string _cndFilePath;
        private string _cmtFilePath;
        private string _21FilePath;

        /// <summary>
        /// Start as empty instances from the constructor and are replaced by the Read methods, so
        /// the public properties are never null even before Open.
        /// </summary>
        private FenvezaFile _fenvezaFile;
        private PatientFile _patientFile;
        private LogFile _logFile;
        private CndFile _cndFile;
        private CmtFile _cmtFile;
        private e21File _21eFile;

        private VideoInfoFile _videoInfoFile;

        /// <summary>
        /// Kept open from ReadFenvezaFile until Dispose, unlike the other files, which are closed as
        /// soon as they are read.
        /// </summary>
        private FileStream _stream;
        private Segments _segments;

        /// <summary>
        /// Matched as case-insensitive prefixes by CheckSupportedFileType, so a device type such as
        /// "FENVEZA-2100A" is also accepted.
        /// </summary>
        private readonly string[] _supportedDeviceTypes = new[] { "FENVEZA-2100", "FENVEZA-1100" };
        /// <summary>
        /// Set by CheckFile to the folder of the first file in the chain that names a next file.
        /// All later next-file names and the video lookup in ReadVideoFile resolve against this one
        /// folder.
        /// </summary>
        private string _fileDirectory = "";

        #region Public properties

        public string FilePath { get { return _fenvezaFilePath; } }

        public FenvezaFile FenvezaFile => _fenvezaFile;
        public PatientFile PatientFile => _patientFile;
        public LogFile LogFile => _logFile;
        public CndFile CndFile => _cndFile;
        public CmtFile CmtFile => _cmtFile;
        public VideoInfoFile VideoInfoFile => _videoInfoFile;

        /// <summary>
        /// Marker start time that GetBlockStarTime replaces with the recording start from the
        /// FENVEZA device block.
        /// </summary>
        public static readonly DateTime MinDateTime = new DateTime(1900, 1, 1);
        public PatientInfo Patient
        {
            get
            {
                // When ReadPatientFile has not filled a data block, an empty PatientInfo is
                // returned instead of throwing.
                var patient = new PatientInfo();
                if (PatientFile.PatientDataBlock != null)
                {
                    patient.Id = PatientFile.PatientDataBlock.Id;
                    patient.FirstName = PatientFile.PatientDataBlock.Name;
                    patient.GenderMale = PatientFile.PatientDataBlock.Sex;
                    patient.DateOfBirth = PatientFile.PatientDataBlock.DateOfBirth;
                    patient.Height = FenvezaHelper.ConvertToDouble(PatientFile.PatientDataBlock.Height);
                    patient.Weight = FenvezaHelper.ConvertToDouble(PatientFile.PatientDataBlock.Weight);
                }
                return patient;
            }
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// Built once and cached, with one segment per FENVEZA data block in file order. Example: a
        /// block starting 10:00:00 and lasting 00:30:00 gives a segment from 10:00:00 to 10:30:00.
        /// </summary>
        internal Segments Segments
        {
            get
            {
                // The cache is never cleared, so blocks read after the first access do not show up
                // here.
                if (_segments != null)
                {
                    return _segments;
                }

                _segments = new Segments();
                foreach (Fenveza2mControlBlock fenveza2MControlBlock in FenvezaFile.Fenveza2mControlBlocks)
                {
                    foreach (FenvezaDataBlock fenvezaDataBlock in fenveza2MControlBlock.FenvezaDataBlocks)
                    {
                        var startTime = fenvezaDataBlock.StartTime;
                        var endTime = fenvezaDataBlock.StartTime.Add(fenvezaDataBlock.BlockDuration);

                        _segments.Add(new Segment(startTime, endTime));
                    }
                }

                return _segments;
            }
        }

        public VideoSyncInfo VideoSyncInfo
        {
            get
            {
                var videoSyncInfo = new VideoSyncInfo();
                // If any video entry lacks a full path, no sync data is produced for any video and
                // an empty VideoSyncInfo is returned.
                if (_videoInfoFile.VideoFiles.Any(item => string.IsNullOrEmpty(item.FullPath)))
                {
                    return videoSyncInfo;
                }

                var videoFile = _videoInfoFile.VideoFiles.FirstOrDefault();
                if (videoFile != null)
                {
                    // The folder comes from the first entry's FilePath, not its FullPath.
                    videoSyncInfo.VideoPath = Path.GetDirectoryName(videoFile.FilePath);
                }

                foreach (var nihonVideoFile in _videoInfoFile.VideoFiles)
                {
                    // Finds the FENVEZA data block that holds the video start; if none does, the whole
                    // exam span is used instead.
                    Tuple<DateTime, DateTime> intersectionRange = GetBlockStarTime(nihonVideoFile.StartTime);
                    var blockStartTime = intersectionRange.Item1;
                    var blockEndTime = intersectionRange.Item2;

                    TimeSpan video1OffSet, video2OffSet;
                    DateTime fenvezaFileStartTime, differnce;
                    // Video starts inside the block, so the FENVEZA side starts at the video start and
                    // the first offset is zero.
                    if ((nihonVideoFile.StartTime - blockStartTime).Ticks > 0)
                    {
                        // This equals the video start time. Example: block 10:00–10:30 and video
                        // 10:05–10:40 give a first point of 10:05 with a zero offset.
                        fenvezaFileStartTime = blockStartTime.Add(nihonVideoFile.StartTime - blockStartTime);
                        video1OffSet = TimeSpan.Zero;
                    }
                    else
                    {
                        var zerotime = TimeSpan.Zero;
                        // The video starts before the block, so the first point is moved to the
                        // block start and the offset is how far the video had already run.
                        // Example: block 10:00–10:30 and video 09:55 give 5 minutes.
                        video1OffSet = zerotime.Subtract(nihonVideoFile.StartTime - blockStartTime);
                        fenvezaFileStartTime = blockStartTime;
                    }

                    // Video runs past the block, so the second point is clamped to the block end
                    // and its offset is the span from the first FENVEZA point to the block end.
                    if ((nihonVideoFile.EndTime - blockEndTime).Ticks > 0)
                    {
                        // This equals the block end. Continuing the 10:05–10:40 example, the
                        // second point is 10:30 with an offset of 10:30 minus 10:05, which is 25
                        // minutes.
                        var fenvezaFileEndTime = nihonVideoFile.EndTime.Subtract(nihonVideoFile.EndTime - blockEndTime);
                        video2OffSet = TimeSpan.FromTicks(fenvezaFileEndTime.Subtract(fenvezaFileStartTime).Ticks);
                        differnce = blockEndTime;
                    }
                    else
                    {
                        // Video ends inside the block, so the second point is the video end and
                        // its offset is measured from the first FENVEZA point.
                        video2OffSet = nihonVideoFile.EndTime.Subtract(fenvezaFileStartTime);
                        // This equals the video end. Example: block 10:00–10:30 and video
                        // 09:55–10:20 give a second point at 10:20 with an offset of 10:20 minus
                        // 10:00, which is 20 minutes.
                        differnce = blockEndTime.Add(nihonVideoFile.EndTime - blockEndTime);
                    }

                    var syncPointSourceFile = nihonVideoFile.FileName;
                    ushort syncPointFrameNo = 0;
                    var syncPoint = new VideoFENVEZASyncPoint(fenvezaFileStartTime, true, DateTime.MinValue, video1OffSet, syncPointSourceFile, syncPointFrameNo);
                    var syncPoint2 = new VideoFENVEZASyncPoint(differnce, true, DateTime.MinValue, video2OffSet, syncPointSourceFile, syncPointFrameNo);
                    // Each video gets exactly two sync points, both tied to frame 0 of its own
                    // file name.
                    var videoInfo = new VideoFile(nihonVideoFile.FileName, new[] { syncPoint, syncPoint2 });
                    videoSyncInfo.Add(videoInfo);
                }

                return videoSyncInfo;

            }
        }

        /// <summary>
        /// Taken from the patient file's storage time, not from the FENVEZA blocks, so it can
        /// differ from the sum that ExamOriginalDuration computes.
        /// </summary>
        internal TimeSpan ExamDuration => PatientFile.PatientDataBlock.StorageTime;

        internal int ChannelsCount
        {
            get
            {
                var examChannels = 0;
                foreach (var fenveza2MControlBlock in FenvezaFile.Fenveza2mControlBlocks)
                {
                    foreach (var fenvezaDataBlock in fenveza2MControlBlock.FenvezaDataBlocks)
                    {
                        // The first data block in file order that has at least one channel decides
                        // the count. The result is 0 only when no block has any channel.
                        if (fenvezaDataBlock.Channels.FirstOrDefault() != null)
                        {
                            return fenvezaDataBlock.ChannelNumber;
                        }
                    }
                }
                return examChannels;
            }
        }

        /// <summary>
        /// Total length of the recorded blocks in seconds. Example: blocks of 30 and 15 minutes
        /// give 2700.
        /// </summary>
        private double ExamOriginalDuration
        {
            get
            {
                double total = 0;
                foreach (Fenveza2mControlBlock fenveza2MControlBlock in FenvezaFile.Fenveza2mControlBlocks)
                {
                    foreach (FenvezaDataBlock fenvezaDataBlock in fenveza2MControlBlock.FenvezaDataBlocks)
                    {
                        total += fenvezaDataBlock.BlockDuration.TotalSeconds;
                    }
                }
                return total;
            }
        }

        /// <summary>
        /// Every file path found while checking and reading, in the order it was found, starting
        /// with the ".FENVEZA" file.
        /// </summary>
        internal List<string> Files { get; } = new List<string>();
        #endregion

        #region Constructors

        public NihonFenvezaFile(string fenvezaFilePath = "")
        {
            _logger = LogManager.GetLogger(GetType());
            _fenvezaFilePath = fenvezaFilePath;
            _fenvezaFile = new FenvezaFile();
            _patientFile = new PatientFile();
            _logFile = new LogFile();
            _cndFile = new CndFile();
            _21eFile = new e21File();
            _cmtFile = new CmtFile();
            _videoInfoFile = new VideoInfoFile();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Checks availability and the correctness of all multiple FENVEZA-2100/FENVEZA-1100 files.
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            // Checking ".FENVEZA" file
            if (!File.Exists(_fenvezaFilePath))
            {
                return false;
            }

            // Only the ".FENVEZA" file has its device type checked; the files after it are only
            // followed through their next-file names.
            if (!CheckFile(_fenvezaFilePath, ref _patientFilePath, true))
            {
                return false;
            }

            // Checking ".PNT" file
            if (!CheckFile(_patientFilePath, ref _logFilePath))
            {
                return false;
            }

            // Checking ".LOG" file
            if (!CheckFile(_logFilePath, ref _cndFilePath))
            {
                return false;
            }

            //Check if there is ".CMT" extension file exist.
            if (!CheckFile(_cndFilePath, ref _cmtFilePath) && !File.Exists(_cmtFilePath))
            {
                _cmtFilePath = "";
            }

            return true;
        }

        public bool Open(bool readOnly = true)
        {
            // Init fills the chain paths and _fileDirectory that the Read methods below depend on,
            // so it has to run first.
            var isValidFile = Init();
            if (isValidFile)
            {
                // ReadFenvezaFile has to come before ReadVideoFile and ReadExamInfo, because those
                // use the FENVEZA file name, the device block and the data blocks.
                ReadFenvezaFile();
                ReadPatientFile();
                ReadEventsFile();
                ReadCndFile();
                ReadCmtFile();
                // Video conversion is requested only when the file is opened for writing.
                ReadVideoFile(!readOnly);
                ReadExamInfo();
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read all FENVEZA Data,
        /// ".FENVEZA" extension file
        /// </summary>
        public void ReadFenvezaFile()
        {
            // An empty path leaves the empty FenvezaFile from the constructor in place and opens
            // no stream.
            if (!string.IsNullOrEmpty(_fenvezaFilePath))
            {
                // This stream stays open so the FENVEZA blocks can be read later, and Dispose closes
                // it.
                _stream = new FileStream(_fenvezaFilePath, FileMode.Open, FileAccess.Read);

                _fenvezaFile = new FenvezaFile(_stream);
                _fenvezaFile.ReadDeviceBlock();
                _fenvezaFile.ReadFenveza1ControlBlock();
                // The device, control and data block reads are called in this order on the same
                // stream.
                _fenvezaFile.ReadFenveza2mControlBlocks();
            }
        }

        /// <summary>
        /// Read Patients Information,
        /// ".PNT" extension file
        /// </summary>
        public void ReadPatientFile()
        {
            // Skipped when Init found no patient file in the chain.
            if (!string.IsNullOrEmpty(_patientFilePath))
            {
                using (FileStream patFile = new FileStream(_patientFilePath, FileMode.Open, FileAccess.Read))
                {
                    _patientFile = new PatientFile(patFile);
                    _patientFile.ReadDeviceBlock();
                    _patientFile.ReadControlBlock();
                    _patientFile.ReadPatientInfoBlock();
                }
            }
        }

        /// <summary>
        /// Read Events
        /// ".LOG" extension file
        /// </summary>
        public void ReadEventsFile()
        {
            if (!string.IsNullOrEmpty(_logFilePath))
            {
                using (FileStream logFile = new FileStream(_logFilePath, FileMode.Open, FileAccess.Read))
                {
                    _logFile = new LogFile(logFile);
                    _logFile.ReadDeviceBlock();
                    _logFile.ReadControlBlock();
                    _logFile.ReadEventsBlock();
                }
            }
        }

        /// <summary>
        /// Read Cnd
        /// ".CND" extension file
        /// </summary>
        public void ReadCndFile()
        {
            if (!string.IsNullOrEmpty(_cndFilePath))
            {
                using (FileStream cndFile = new FileStream(_cndFilePath, FileMode.Open, FileAccess.Read))
                {
                    _cndFile = new CndFile(cndFile);
                    _cndFile.ReadDeviceBlock();
                    _cndFile.ReadCnd1ControlBlock();
                    _cndFile.ReadCnd2ControlBlocks();
                }
            }
        }

        public void ReadCmtFile()
        {
            // Empty whenever Init found no CMT file or cleared its path, in which case the CMT
            // data stays empty.
            if (!string.IsNullOrEmpty(_cmtFilePath))
            {
                using (FileStream cmtFile = new FileStream(_cmtFilePath, FileMode.Open, FileAccess.Read))
                {
                    _cmtFile = new CmtFile(cmtFile);
                    _cmtFile.ReadDeviceBlock();
                    _cmtFile.ReadControlBlock();
                    _cmtFile.ReadDataBlock();
                }
            }
        }

        public void ReadVideoFile(bool convertVideo)
        {
            // Looks for videos in the folder found by CheckFile and matches them by the ".FENVEZA"
            // file's base name.
            _videoInfoFile = new VideoInfoFile(_fileDirectory);
            _videoInfoFile.ReadVideoFile(convertVideo, Path.GetFileNameWithoutExtension(_fenvezaFilePath));
            foreach (var videoFile in _videoInfoFile.VideoFiles)
            {
                if (!string.IsNullOrEmpty(videoFile.FullPath))
                {
                    // Only videos with a resolved full path and the config file, if one exists,
                    // are added to Files.
                    Files.Add(videoFile.FullPath);
                }
            }
            if (!string.IsNullOrEmpty(_videoInfoFile.ConfigFile))
            {
                Files.Add(_videoInfoFile.ConfigFile);
            }
        }

        #endregion

        #region Internal methods

        internal Tuple<DateTime, DateTime> GetBlockStarTime(DateTime videoStartTime)
        {
            // A video with no real start time is treated as starting at the recording start.
            if (DateTime.Equals(videoStartTime, MinDateTime))
            {
                videoStartTime = FenvezaFile.DeviceBlock.DateTime;
            }

            foreach (Fenveza2mControlBlock fenveza2MControlBlock in FenvezaFile.Fenveza2mControlBlocks)
            {
                foreach (FenvezaDataBlock fenvezaDataBlock in fenveza2MControlBlock.FenvezaDataBlocks)
                {
                    // Both ends are inclusive, and the first matching block in file order wins.
                    // Example: a block from 10:00 to 10:30 matches a video starting at exactly
                    // 10:30.
                    if (fenvezaDataBlock.StartTime <= videoStartTime
                        && fenvezaDataBlock.StartTime.AddSeconds(fenvezaDataBlock.BlockDuration.TotalSeconds) >= videoStartTime)
                    {
                        return new Tuple<DateTime, DateTime>(fenvezaDataBlock.StartTime, fenvezaDataBlock.StartTime.AddSeconds(fenvezaDataBlock.BlockDuration.TotalSeconds));
                    }
                }
            }

            // No block holds the start, so the whole recording span is returned: the device start
            // plus the summed block lengths. Example: a 10:00 start and 2700 seconds give 10:45.
            var endDateTime = FenvezaFile.DeviceBlock.DateTime.Add(TimeSpan.FromSeconds(ExamOriginalDuration));

            return new Tuple<DateTime, DateTime>(FenvezaFile.DeviceBlock.DateTime, endDateTime);
        }

        internal ExamInfo ReadExamInfo()
        {
            return new ExamInfo
            {
                Id = _patientFile.PatientDataBlock.Id,
                Duration = ExamOriginalDuration,
                OriginalDuration = ExamDuration.TotalSeconds,
                ChannelCount = ChannelsCount,
                RecordedDate = _fenvezaFile.DeviceBlock.DateTime,
                RequestedBy = _patientFile.PatientDataBlock.Physician,
                HasVideo = _videoInfoFile != null && _videoInfoFile.HasVideo
            };
        }

        internal EventCollection ReadEvents()
        {
            var eventMarkers = new List<EventMarker>();
            // Every event of every LOG events block becomes an annotation marker at its clock
            // time, in file order.
            foreach (var logDataBlock in LogFile.EventsDataBlocks)
            {
                foreach (var logEvent in logDataBlock.Events)
                {
                    var time = logEvent.ElapsedTime.Duration().Seconds != 0 ? TimeSpan.FromSeconds(0) : logEvent.ElapsedTime.Duration();
                    var eventMarker = new EventMarker(logEvent.ClockTime, time, EventTypes.Annotation, logEvent.EventName);
                    eventMarkers.Add(eventMarker);
                }
            }

            if (CmtFile != null)
            {
                // Comment text from the CMT file replaces the label of a LOG marker with the same
                // clock time to the second that is labelled "P_COMMENT" in any case. Example:
                // 10:00:05.3 and 10:00:05.9 match. A comment with no such marker is not added.
                foreach (var cmtEvent in CmtFile.CmtDataBlock.Events)
                {
                    var existingEvent = eventMarkers.FirstOrDefault(x =>
                        string.Equals(x.StartTime.ToString(DateTimePatterns.yyyyMMddHHmmss), cmtEvent.ClockTime.ToString(DateTimePatterns.yyyyMMddHHmmss), StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(x.Annotation, "P_COMMENT", StringComparison.InvariantCultureIgnoreCase));
                    // Only the first matching marker is renamed. Once renamed, that marker no
                    // longer matches later comments with the same second.
                    if (existingEvent != null)
                    {
                        existingEvent.Annotation = cmtEvent.EventName;
                    }
                }
            }

            return new EventCollection(eventMarkers, false);
        }

        #endregion

        #region Private methods

        private bool CheckSupportedFileType(string deviceType)
        {
            foreach (var supportedDeviceType in _supportedDeviceTypes)
            {
                // A prefix match, so extra characters after a supported name still pass. An empty
                // device type never matches.
                if (deviceType.StartsWith(supportedDeviceType, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private bool CheckFile(string currentFile, ref string nextFile, bool checkSupportedFileType = false)
        {
            // An empty path counts as success, so the chain may stop early without making Init
            // fail.
            if (string.IsNullOrEmpty(currentFile))
            {
                return true;
            }

            using (FileStream fileStream = new FileStream(currentFile, FileMode.Open, FileAccess.Read))
            {
                DeviceBlock.DeviceBlock currentDeviceBlock = new DeviceBlock.DeviceBlock(fileStream);
                // Only the device block is read here, to get the device type and the next-file
                // name.
                currentDeviceBlock.ReadBlockData();

                if (checkSupportedFileType)
                {
                    if (!CheckSupportedFileType(currentDeviceBlock.DeviceType))
                    {
                        return false;
                    }

                    // The ".FENVEZA" path is added to Files only after its device type has passed
                    // the check.
                    Files.Add(_fenvezaFilePath);
                }

                // With no next-file name, nextFile is left unchanged. Init then passes the empty
                // path on, and the next check returns true.
                if (currentDeviceBlock.NextFile.Length > 0)
                {
                    if (string.IsNullOrEmpty(_fileDirectory))
                    {
                        _fileDirectory = Path.GetDirectoryName(currentFile);
                    }

                    var candidateFile = Path.Combine(_fileDirectory, currentDeviceBlock.NextFile);
                    // A next-file name that resolves outside the chain folder, for example one
                    // containing "..", fails the check.
                    if (!IsInsideDirectory(_fileDirectory, candidateFile))
                    {
                        return false;
                    }

                    // Assigned before the existence check, so a missing file still leaves its path
                    // set. This is why Init also checks the CMT path with File.Exists.
                    nextFile = candidateFile;
                    if (!File.Exists(nextFile))
                    {
                        return false;
                    }

                    Files.Add(nextFile);
                }
            }

            return true;
        }

        private static bool IsInsideDirectory(string directory, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            // The trailing separator keeps a folder such as "C:\data" from matching a path under
            // "C:\data2".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(path);
            // Both paths are made absolute before the comparison, which ignores case.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
            // Closes only the ".FENVEZA" stream. It does nothing if ReadFenvezaFile never opened
            // one.
            _stream?.Close();
        }
        #endregion
    }
}
