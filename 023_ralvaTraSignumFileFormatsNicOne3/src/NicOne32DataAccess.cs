/*
 * Public data-access entry point for this file format; it passes nearly every operation to an
 * internal proxy-backed reader. Data operations go through the IDataAccess view of that reader,
 * and exam metadata (patient, visit, exam, duration, file list, video) goes through its
 * IExamInfoProvider view. Segments are refreshed on the reader when read and cached here for later
 * lookups. The video subfolder is derived from the file name, and video sync info is read as a
 * stored info record.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using System;
using System.IO;

namespace ralvaTra.Signum.FileFormats.NicOne32
{
    public class NicOne32DataAccess : ADataAccessBase, IExamInfoProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(NicOne32DataAccess));

        /// <summary>
        /// File extension reported by _GetFileExtension, and also by the inner reader.
        /// </summary>
        public const string NicOneFileExtension = ".e";
        public const string NervusFileExtension = ".fenveza";

        /// <summary>
        /// The inner reader is created once in the constructor and never replaced, so Close does
        /// not null it.
        /// </summary>
        private IDataAccess _dataAccess;
        /// <summary>
        /// The same object as _dataAccess, cast to IExamInfoProvider. The internal reader
        /// implements both interfaces, so the cast is not null.
        /// </summary>
        private IExamInfoProvider _provider;
        /// <summary>
        /// Filled only by _ReadSegments, so _GetSegments returns null until segments have been read
        /// at least once.
        /// </summary>
        private Segments _segments = null;

        public NicOne32DataAccess()
        {
            _logger.Info("Creating NicOne32DataAccess in 64 bit mode: NicOne32");
            _dataAccess = new NicOne32();
            _provider = _dataAccess as IExamInfoProvider;
        }

        /// <summary>
        /// Uses the recording's file name without directory or extension. For example,
        /// C:\data\rec01.e gives rec01.
        /// </summary>
        protected override string _GetVideoSubfolderName(string fenvezaFilePath)
        {
            return Path.GetFileNameWithoutExtension(fenvezaFilePath);
        }

        public override int ChannelCount => _dataAccess.ChannelCount;

        /// <summary>
        /// Refreshes the inner reader's segments from the proxy before copying them, so the cached
        /// value reflects the file as it is now.
        /// </summary>
        protected override Segments _ReadSegments()
        {
            _dataAccess.Refresh(RefreshTypes.Segments);
            _segments = _dataAccess.Segments;
            return _segments; 
        }

        /// <summary>
        /// Labels are refreshed on every read and are not cached here.
        /// </summary>
        protected override LabelCollection _ReadLabels()
        {
            _dataAccess.Refresh(RefreshTypes.Labels);
            return _dataAccess.Labels;
        }

        public override string FilePath => _dataAccess.FilePath;

        protected override bool _Open(Guid examId, string path, bool readOnly, FileOptions? fileOptions = null)
        {
            return _dataAccess.Open(examId, path, readOnly);
        }

        public override bool IsReadOnly => _dataAccess.IsReadOnly;

        public override void Close()
        {
            if (_dataAccess != null)
            {
                _dataAccess.Close();
            }
        }

        public PatientInfo Patient => _provider.Patient;

        public VisitInfo Visit => _provider.Visit;

        public ExamInfo Exam => _provider.Exam;

        protected override string _GetFileExtension()
        {
            return NicOneFileExtension;
        }

        /// <summary>
        /// These write and append calls reach the inner reader, whose own write path throws
        /// NotSupportedException.
        /// </summary>
        protected override void _OnWrite(IPacket packet)
        {
            _dataAccess.Write(packet);
        }
        
        public override void Append(IPacket packet)
        {
            _dataAccess.Append(packet);
        }

        protected override void _Read(DateTime dateTime, double duration, Label[] labels, out IPacket packet)
        {
            _dataAccess.Read(dateTime, duration, labels, out packet);
        }

        public override IPacket ReadMatrix(DateTime timestamp, Guid seriesDescriptionId)
        {
            return _dataAccess.ReadMatrix(timestamp, seriesDescriptionId);
        }

        public override void WriteInfo(DateTime createDateTime, IInfoBase settings)
        {
            _dataAccess.WriteInfo(createDateTime, settings);
        }

        public override void DeleteInfo(IInfoBase settings)
        {
            _dataAccess.DeleteInfo(settings);
        }

        public override IInfoBase ReadInfo(Guid infoType, Guid uniqueId)
        {
            return _dataAccess.ReadInfo(infoType, uniqueId);
        }

        public override AsRecordedMontageCollection GetAsRecordedMontageCollection(Guid displayId)
        {
            return _dataAccess.GetAsRecordedMontageCollection(displayId);
        }

        public override bool SupportsPacket(Guid packetTypeId, out bool canAppend)
        {
            return _dataAccess.SupportsPacket(packetTypeId, out canAppend);
        }

        protected override TimeSpan _GetDataFrameDuration()
        {
            throw new NotSupportedException();
        }

        protected override void _OnDequeueBuffer()
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Opens through the provider path, which opens read-only and loads patient, visit, exam
        /// and duration. Calling _Open instead would skip that metadata load.
        /// </summary>
        public bool Open(string path)
        {
            return _provider.Open(path);
        }

        public string FileName => _provider.FileName;

        public string[] FileList => _provider.FileList;

        public TimeSpan Duration => _provider.Duration;

        public bool HasVideo => _provider.HasVideo;

        /// <summary>
        /// Returns the cache without contacting the proxy.
        /// </summary>
        protected override Segments _GetSegments()
        {
            return _segments;
        }

        protected override void _OnWriteSynchronusly(IPacket packet)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The stream type is not used: the same VideoSyncInfo record, with an empty unique id, is
        /// returned for every stream.
        /// </summary>
        protected override VideoSyncInfo _ReadVideoSyncInfo(VideoStreamType streamType)
        {
            return _dataAccess.ReadInfo(InfoTypes.VideoSyncInfo, Guid.Empty) as VideoSyncInfo;
        }
    }
}
