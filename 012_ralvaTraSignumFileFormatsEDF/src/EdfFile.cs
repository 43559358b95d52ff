/*
 * Reads and writes EDF recordings through one FileStream and turns their contents into the
 * application's patient, exam, event and segment objects. Open parses the fixed header and the
 * per-signal header under _headerLock, then limits the record count to what the file length can
 * hold. LoadInfo then walks the EDF Annotations signal record by record to build Events and the
 * recording Segments. Read copies raw 16-bit samples of whole data records into per-channel arrays
 * and skips the annotation signal, while New, WriteHeader and AppendFrame build a file from
 * scratch. Segments must be loaded before BlockToTime, TimeToBlock and the time-window filtering
 * of the video and tvs files found next to the EDF file.
 */
using Signum.Utilities.ExtensionMethods;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Signum.Common;

namespace ralvaTra.Signum.FileFormats.EDF
{
    public class EdfFile : IFileFormat, INotifyPropertyChanged
    {
        protected static ILog _logger = LogManager.GetLogger(typeof(EdfFile));


        public const string EdfFileExtension = ".edf";
        /// <summary>
        /// Pattern of the time stamp that companion file names carry after their last underscore;
        /// _FilterStringsByTimeStamps parses it.
        /// </summary>
        public const string FileNameTimeStampFormat = "yyMMddHHmmss";
        /// <summary>
        /// Shared by every read and write; each access sets Position itself, and most
        /// header-dependent accesses do so under _headerLock.
        /// </summary>
        protected FileStream _stream;


        private bool _isValid;
        private double _progress;
        private double _bitrate;
        private int _minPacketSize;
        private Exam _exam;
        private readonly Stopwatch _bitRateClock;
        private Guid _recordedExamId;
        private FileImportStatus _Status;
        /// <summary>
        /// Onset of the first TAL in the most recently parsed annotation record.
        /// </summary>
        private double _lastTimestampOffset;
        private TimeSpan _transmissionTime;
        /// <summary>
        /// Cache for FileList; it is filled on first access and never rebuilt.
        /// </summary>
        private string[] _fileList;


        public IRecorder Recorder { get; set; }

        #region IFileFormat Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Setting Status always raises PropertyChanged, even when the value does not change,
        /// unlike TransmissionTime.
        /// </summary>
        public FileImportStatus Status
        {
            get
            {
                return _Status;
            }

            set
            {
                _Status = value;
                _PropertyChanged("Status");
            }
        }
        /// <summary>
        /// Guards Header and the stream position for header-dependent work; methods that hold it
        /// also call each other, which works because a C# lock is re-entrant on the same thread.
        /// </summary>
        protected readonly object _headerLock = new object();


        public EdfFile()
        {
            // -1 marks that no annotation record has been parsed yet.
            _lastTimestampOffset = -1;
            _progress = 0;
            _bitrate = 0;
            _minPacketSize = 0;
            _recordedExamId = Guid.Empty;

            _bitRateClock = new Stopwatch();

        }
        public EdfHeader Header { get; private set; }
        public EdfAnnotation[] Events { get; private set; }
        public Segments Segments { get; private set; }

        enum WriteStatus
        {
            Starting,
            Continue,
            SegmentBreak
        }


        bool IExamInfoProvider.Open(string path)
        {
            // Sharing ReadWrite lets the file be opened while another stream is still writing to
            // it; the stream is kept in _stream and closed by Close.
            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return Open(stream);
        }


        /// <summary>
        /// Opens an EDF file. If config is supplied, the Adapters Amplifier config will be used for Calibration / Sensitivity settings.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool Open(FileStream stream)
        {
            return Open(stream, null);
        }

        public virtual bool Open(FileStream stream, ralvaTra.Signum.Data.IConfigCache config)
        {
            // A null stream keeps the current _stream, so the header can be parsed again from the
            // stream already open; the result is also kept in _isValid.
            if (stream != null)
                _stream = stream;

            _isValid = _ReadHeader(config);
            return _isValid;

        }

        public void New(string path, bool overwrite, FileOptions? fileOptions)
        {
            // A path without an extension gets .edf. With overwrite false, FileMode.CreateNew
            // makes the constructor throw IOException if the file exists. The branch with explicit
            // options uses an 8192-byte buffer and lets others only read.
            if (string.IsNullOrEmpty(Path.GetExtension(path)))
                path += EdfFileExtension;

            FileMode writeMode = overwrite ? FileMode.Create : FileMode.CreateNew;

            if (fileOptions != null)
                _stream = new FileStream(path, writeMode, FileAccess.ReadWrite, FileShare.Read, 4096 * 2, (FileOptions)fileOptions);
            else
                _stream = new FileStream(path, writeMode);
        }


        public void Close()
        {
            if (_stream != null)
                _stream.Close();
        }

        public void Dispose()
        {
            Close();
        }

        public void WriteHeader(EdfHeader header)
        {
            lock (_headerLock)
            {
                // Truncating to zero discards every existing data record; OverwriteHeader keeps
                // them.
                _stream.SetLength(0);
                OverwriteHeader(header);
            }
        }

        public void OverwriteHeader(EdfHeader header)
        {
            lock (_headerLock)
            {
                // Writing starts at position 0 without truncation, so the serialized header must
                // be exactly as long as the header record on disk. A longer one overwrites the
                // start of the first data record, and a shorter one leaves old header bytes
                // behind. The exam cached by the Exam property is not rebuilt.
                Header = header;
                byte[] buf = header.Serialize();

                _stream.Position = 0;
                _stream.Write(buf, 0, buf.Length);
            }
        }

        #region READ/WRITE

        private bool _ReadHeader(ralvaTra.Signum.Data.IConfigCache config)
        {
            // Reads the fixed-size general header, then uses its NumberOfBytesInHeaderRecord to
            // read the per-signal part. A short read gives false. So does a header record size
            // below the fixed size or beyond the file length, and so does any exception, which is
            // logged. Otherwise Header.IsValid decides.
            try
            {

                _stream.Position = 0;
                byte[] headerBuf = new byte[EdfHeader.EdfHeaderSize];
                if (_stream.Read(headerBuf, 0, EdfHeader.EdfHeaderSize) < EdfHeader.EdfHeaderSize)
                    return false;
                lock (_headerLock)
                {
                    Header = new EdfHeader(headerBuf);
                    if (Header.NumberOfBytesInHeaderRecord < EdfHeader.EdfHeaderSize || Header.NumberOfBytesInHeaderRecord > _stream.Length)
                        return false;
                    headerBuf = new byte[Header.NumberOfBytesInHeaderRecord - EdfHeader.EdfHeaderSize];
                    _stream.Position = EdfHeader.EdfHeaderSize;
                    if (_stream.Read(headerBuf, 0, Header.NumberOfBytesInHeaderRecord - EdfHeader.EdfHeaderSize) < Header.NumberOfBytesInHeaderRecord - EdfHeader.EdfHeaderSize)
                        return false;
                    Header.ParseHeaderRecord(headerBuf, config);

                    // The record count is checked against the file length, and integer division
                    // drops a trailing partial record. Example: a 768-byte header record,
                    // 1000-byte data records and a file length of 5768 give 5. A header claiming 7
                    // is cut to 5, and a header value of 0 or below is replaced by 5.
                    if (Header.NumberOfBytesInDataRecord > 0)
                    {
                        long numberOfDataRecords = (_stream.Length - Header.NumberOfBytesInHeaderRecord) / Header.NumberOfBytesInDataRecord;

                        if (Header.NumberOfDataRecords > 0)
                            Header.NumberOfDataRecords = Math.Min(Header.NumberOfDataRecords, numberOfDataRecords);
                        else
                            Header.NumberOfDataRecords = numberOfDataRecords;

                    }

                    // Patient and Exam are derived from Header, so listeners are told to read them
                    // again.
                    _PropertyChanged("Patient");
                    _PropertyChanged("Exam");

                }
                return Header.IsValid;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        public DateTime BlockToTime(int block)
        {
            // The recorded time of the block start is mapped to wall-clock time through Segments,
            // which accounts for the gaps between segments; LoadInfo must have set Segments.
            lock (_headerLock)
            {
                TimeSpan t = Tools.FromSeconds(block * Header.DurationOfDataRecord);
                return Segments.RecordedSeconds2DateTime(t);
            }
        }

        public int TimeToBlock(DateTime dt)
        {
            // Throws when dt falls outside every segment. The recorded seconds are divided by the
            // record duration and truncated, e.g. 12.3 s with 0.5 s records gives block 24.
            int index;
            bool valid = false;
            Segments.GetLastSegment(dt, out index, out valid);
            if (!valid)
                throw new Exception("Out of file boundary!");
            TimeSpan t = Segments.DateTime2RecordedSeconds(dt);
            lock (_headerLock)
                return (int)(t.TotalSeconds / Header.DurationOfDataRecord);
        }

        public virtual Int32 ReadBdf(ref Int32[][] data, Int32 dataRecord, Int32 dataRecords)
        {
            throw new NotImplementedException();
        }

        public virtual Int32 Read(ref Int16[][] data, Int32 dataRecord, Int32 dataRecords)
        {
            // Reads dataRecords records, starting at record dataRecord, into data. There is one
            // array per signal except the annotation signal, in signal order. Each target array
            // must hold at least dataRecords times that signal's SampleCount 16-bit samples.
            // Returns the number of records actually copied.
            long offset = 0L;
            lock (_headerLock)
            {
                offset += Header.NumberOfBytesInHeaderRecord;
                offset += (long)Header.NumberOfBytesInDataRecord * dataRecord;

                byte[] buf = new byte[Header.NumberOfBytesInDataRecord * dataRecords];
                _stream.Position = offset;
                Int32 bytesRead = _stream.Read(buf, 0, buf.Length);
                // adjust data records if the file is incomplete
                if (bytesRead < buf.Length)
                    dataRecords = (int)(bytesRead / Header.NumberOfBytesInDataRecord);

                // Byte offset of each signal inside one data record, at two bytes per sample.
                // Example: SampleCount 256, 256 and 60 gives offsets 0, 512 and 1024.
                Int32[] serieOffsets = new Int32[Header.NumberOfSignalsInDataRecord];
                serieOffsets[0] = 0;
                int serieCounter = 0;
                int annotationIndex = GetIndexOfAnnotations();
                for (int signal = 0; signal < Header.NumberOfSignalsInDataRecord; signal++)
                {
                    // calculate offset of the following serie
                    if (signal + 1 < Header.NumberOfSignalsInDataRecord)
                        serieOffsets[signal + 1] = serieOffsets[signal] + Header.SampleCount[signal] * 2;

                    // The annotation signal is skipped and serieCounter does not advance, so
                    // output indexes after it are one lower than signal indexes.
                    if (signal != annotationIndex)
                    {

                        for (int i = 0; i < dataRecords; i++)
                        {
                            // copy in bytebuffer
                            int bufferOffset = (int)(i * Header.NumberOfBytesInDataRecord + serieOffsets[signal]);
                            int packetOffset = i * Header.SampleCount[signal] * 2;
                            // Within an output array each record follows the previous one, so
                            // record i starts at i times the signal's byte length.
                            Buffer.BlockCopy(buf, bufferOffset, data[serieCounter], packetOffset, Header.SampleCount[signal] * 2);
                        }
                        serieCounter++;

                    }
                }
                return dataRecords;
            }
        }



        /// <summary>
        /// Returns index of annotations in signal array
        /// </summary>
        /// <returns></returns>
        internal virtual int GetIndexOfAnnotations()
        {
            // Looks up the exact label in FullLabelNames; -1 means there is no annotation signal,
            // which callers treat as plain EDF.
            lock (_headerLock)
            {
                return Header.FullLabelNames.ToList().IndexOf("EDF Annotations");
            }
        }

        private bool _HasAnnotations()
        {
            return GetIndexOfAnnotations() >= 0;
        }



        public void LoadInfo()
        {
            // Reads every annotation record from disk and replaces Events and Segments; call it
            // after Open. Status becomes InProgress at the start. A failure is logged and
            // rethrown, leaving the previous Events and Segments in place.
            try
            {
                Status = FileImportStatus.InProgress;
                List<EdfAnnotation> edfAnnotations = new List<EdfAnnotation>();
                EdfAnnotation[] annotations;
                Segment[] segs;

                _ReadInfo(out annotations, out segs);
                edfAnnotations.AddRange(annotations);

                Events = edfAnnotations.ToArray();
                Segments = new Segments(segs.ToArray(), false);

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }




        private EdfAnnotation[] _ProcessEdfAnnotations(byte[] buffer, out TimeSpan dataRecordOffset)
        {
            try
            {
                // The whole block, zero padding included, is decoded; the string overload removes
                // the zeros.
                string edfAnnotation = System.Text.Encoding.UTF8.GetString(buffer);
                return _ProcessEdfAnnotations(edfAnnotation, out dataRecordOffset);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        private EdfAnnotation[] _ProcessEdfAnnotations(string annotation, out TimeSpan dataRecordOffset)
        {
            // Parses one record's annotation signal as a list of TALs, each ending with byte 20
            // followed by byte 0. The first TAL's onset is the record's own start time and is
            // returned as dataRecordOffset. If it does not parse, InvalidDataException is thrown,
            // which _ReadInfo uses to fall back to one segment. Example: a first TAL with onset
            // +12.5 and no text, then one with onset +13, duration 10 and text Arousal, gives 12.5
            // s and one annotation (Arousal, 13, 10).
            List<EdfAnnotation> ret = new List<EdfAnnotation>();
            char[] splitChar = { (char)20, (char)0 };
            string[] timeDurationAnnotation = annotation.Split(new string[] { new string(splitChar) }, StringSplitOptions.RemoveEmptyEntries);
            // en-US makes the period the decimal separator whatever the machine culture.
            CultureInfo converterInfo = new CultureInfo("en-US");
            double dataRecordDuration = 0;
            for (var i = 0; i < timeDurationAnnotation.Length; i++)
            {
                if (i == 0)
                {
                    if (!double.TryParse(timeDurationAnnotation[i].Split((char)20)[0],
                        NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, converterInfo, out dataRecordDuration))
                        throw new InvalidDataException("EDF Annotations not in correct format!");
                    _lastTimestampOffset = dataRecordDuration;
                }


                // Zero padding is removed. Component 0 holds onset and duration; the remaining
                // components are annotation texts separated by byte 20.
                string[] annotationComps = timeDurationAnnotation[i].Replace("\0", "").Split((char)20);
                double onset;
                double duration;
                // A TAL whose onset does not parse is skipped instead of failing the whole record.
                if (!_GetTimeCompsFromTAL(annotationComps[0], converterInfo, out onset, out duration))
                    continue;

                bool hasTexts = false;
                if (annotationComps.Length > 1)
                {
                    for (var j = 1; j < annotationComps.Length; j++)
                    {
                        string[] annotations = annotationComps[j].Split(new char[] { (char)20 }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string t in annotations)
                        {
                            if (t.Trim().Length > 0)
                            {
                                hasTexts = true;
                                ret.Add(new EdfAnnotation(t, onset, duration));
                            }
                        }
                    }
                }
                // A later TAL without text still becomes an empty annotation, unless its onset
                // equals the record start within 1 ms. The first, time-keeping TAL never produces
                // one when it has no text.
                if (!hasTexts && i > 0 && Math.Abs(onset - dataRecordDuration) > 0.001)
                    ret.Add(new EdfAnnotation(string.Empty, onset, duration));
            }

            dataRecordOffset = Toolbox.Utils.Tools.FromSeconds(dataRecordDuration);
            return ret.ToArray();
        }

        private bool _GetTimeCompsFromTAL(string timecomp, CultureInfo converterInfo, out double onset, out double duration)
        {
            onset = duration = 0;
            // Byte 21 separates the onset from the optional duration; without it the duration
            // stays 0.
            string[] timeAndDuration = timecomp.Split(new char[] { (char)21 }, StringSplitOptions.RemoveEmptyEntries);
            if (timeAndDuration.Length == 0)
                return false;
            if (!double.TryParse(timeAndDuration[0],
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, converterInfo, out onset))
                return false;
            if (timeAndDuration.Length == 2)
            {
                // The plus sign is removed before parsing, and an unparsable duration throws
                // FormatException to the caller. Durations at or above TimeSpan.MaxValue in
                // seconds become 0, so later TimeSpan conversions cannot overflow.
                duration = double.Parse(timeAndDuration[1].Replace("+", ""), converterInfo);
                if (duration >= TimeSpan.MaxValue.TotalSeconds)
                    duration = 0;
            }
            return true;
        }

        public EventMarker[] GetEvents()
        {
            return _GetEvents();
        }

        protected EventMarker[] _GetEvents()
        {
            // Maps annotations to markers timed from RecordingStart. A zero-duration Patient
            // Button becomes a patient event and a zero-duration HW-ON is dropped. Other
            // zero-duration texts are plain annotations, and any non-zero duration gives a
            // duration annotation. Before LoadInfo has set Events the result is empty.
            List<EventMarker> eventMarkers = new List<EventMarker>();
            if (Events != null)
            {
                lock (_headerLock)
                {
                    foreach (EdfAnnotation a in Events)
                    {
                        DateTime t = Header.RecordingStart.AddSeconds(a.SecondsFromStart);
                        EventMarker e;
                        if (a.Duration == 0)
                        {
                            if (a.Annotation == "Patient Button")
                                e = new EventMarker(t, TimeSpan.FromSeconds(0), EventTypes.PatientEvent, a.Annotation);
                            else if (a.Annotation == "HW-ON")
                                continue;
                            else
                                e = new EventMarker(t, TimeSpan.FromSeconds(0), EventTypes.Annotation, a.Annotation);
                        }
                        else
                            e = new EventMarker(t, TimeSpan.FromSeconds(a.Duration), EventTypes.AnnotationDuration, a.Annotation);
                        eventMarkers.Add(e);
                    }
                }
            }
            return eventMarkers.ToArray();
        }

        public void Import()
        {
            throw new NotSupportedException("this method should not be used!");
        }

        private void _AddSerieDataToPacket(ref StoragePacket packet, Int16[][] data, DateTime packetTime)
        {
            // The packet is created on first use, with one serie per non-annotation index and the
            // given time stamp. After that, each non-annotation row of data is appended to
            // packet[y] for the same index.
            if (packet == null)
            {
                packet = new StoragePacket();
                _PrepareSeries(ref packet, (short)data.Count());
                packet.Timestamp = packetTime;
            }

            for (int y = 0; y < data.Length; y++)
            {
                if (GetIndexOfAnnotations() != y)
                {
                    Int16[] serieData = data[y];
                    packet[y].Add(serieData);
                }
            }
        }


        private void _PrepareSeries(ref StoragePacket packet, Int16 serieCount)
        {
            // Builds serie metadata from the header for every index below serieCount except the
            // annotation signal. The sampling rate is stored as an integer over 1, so a fractional
            // rate from GetSamplingRate is truncated; Offset is cast to int the same way.
            lock (_headerLock)
            {
                for (Int16 i = 0; i < serieCount; i++)
                {
                    if (GetIndexOfAnnotations() != i)
                    {
                        StorageSerieShort serie = new StorageSerieShort();

                        serie.Index = i;
                        serie.Name = Header.ActiveLabelNames[i];
                        SamplingRate sr = new SamplingRate();
                        sr.Denominator = 1;
                        sr.Numerator = (int)Header.GetSamplingRate(i);
                        serie.SamplingRate = sr;
                        serie.Resolution = (Header.Resolution[i]);
                        serie.Offset = (int)Header.Offset[i];
                        serie.SeriesDescriptionId = EdfHelper.SeriesDescriptionFromString(Header.LabelTypes[i]);
                        packet.Add(serie);
                    }
                }
            }
        }

        private void _UpdateBitRate(TimeSpan elapsed, int numberOfBytes)
        {
            // Bytes per second over the elapsed span, e.g. 4000 bytes in 2 s gives 2000. A zero
            // span leaves the rate unchanged and raises no notification.
            if (elapsed.TotalSeconds != 0)
            {
                _bitrate = (1d * numberOfBytes) / elapsed.TotalSeconds;
                _PropertyChanged("BitRate");
            }
        }

        private void _ReadInfo(out EdfAnnotation[] edfAnnotations, out Segment[] edfSegments)
        {

            // Builds annotations and segments from the annotation signal. Three cases give no
            // annotations and one segment from RecordingStart over the recorded length, floored to
            // whole seconds: no annotation signal, an annotation block that does not fit in a data
            // record, or a record whose first TAL does not parse.
            int idxAnnotation = GetIndexOfAnnotations();
            lock (_headerLock)
            {
                if (idxAnnotation < 0)
                {
                    // create 1 single segment from start to end of EDF file
                    edfAnnotations = new EdfAnnotation[0];
                    // Example: 3600 records of 1 s give RecordingStart plus 3600 s; 7 records of
                    // 0.5 s give 3 s after flooring.
                    Segment s = new Segment(Header.RecordingStart, Header.RecordingStart + Tools.FromSeconds(Math.Floor(Header.NumberOfDataRecords * Header.DurationOfDataRecord)));
                    edfSegments = new Segment[] { s };
                    return;
                }

                _stream.Position = Header.NumberOfBytesInHeaderRecord;


                // Sums the byte sizes of the signals to find where the annotation signal starts
                // inside each record. Example: sample counts 256, 256 and 30 with 2-byte samples
                // and annotation index 2 give offset 1024 and length 60.
                int offset = 0;
                int idxOffsetAnnotation = 0;
                int annotationLength = Header.NumberOfSamplesInDataRecord[idxAnnotation] * SampleSize;
                for (int i = 0; i < Header.NumberOfSignalsInDataRecord; i++)
                {
                    if (idxAnnotation == i)
                        idxOffsetAnnotation = offset;
                    offset += Header.NumberOfSamplesInDataRecord[i] * SampleSize;
                }

                if (annotationLength < 0 || idxOffsetAnnotation < 0
                    || (long)idxOffsetAnnotation + annotationLength > (long)Header.NumberOfBytesInDataRecord)
                {
                    edfAnnotations = new EdfAnnotation[0];
                    Segment s = new Segment(Header.RecordingStart, Header.RecordingStart + Tools.FromSeconds(Math.Floor(Header.NumberOfDataRecords * Header.DurationOfDataRecord)));
                    edfSegments = new Segment[] { s };
                    return;
                }

                byte[] annoBuffer = new byte[annotationLength];
                var segList = new List<Segment>();
                var edfAnno = new List<EdfAnnotation>();

                // t0 and t1 are the start and end of the previous record, and segT1 is the start
                // of the segment being built. segT0 is the start of the current record as its
                // first TAL reports it.
                TimeSpan offsetTotal = new TimeSpan();
                var t0 = Header.RecordingStart;
                var t1 = Header.RecordingStart + Tools.FromSeconds(Header.DurationOfDataRecord);
                var segT0 = t0;
                var segT1 = t0;
                for (int i = 0; i < Header.NumberOfDataRecords; i++)
                {
                    // Each record's annotation block is read from its own position: header length,
                    // plus i whole records, plus the annotation offset.
                    _stream.Position = Header.NumberOfBytesInHeaderRecord + (Header.NumberOfBytesInDataRecord * i) + idxOffsetAnnotation;
                    int c1 = _stream.Read(annoBuffer, 0, annoBuffer.Length);
                    int c2 = annoBuffer.Length;

                    EdfAnnotation[] ret = new EdfAnnotation[0];
                    try
                    {
                        ret = _ProcessEdfAnnotations(annoBuffer, out offsetTotal);
                    }
                    catch (InvalidDataException)
                    {
                        edfAnnotations = new EdfAnnotation[0];
                        Segment s = new Segment(Header.RecordingStart, Header.RecordingStart + Tools.FromSeconds(Math.Floor(Header.NumberOfDataRecords * Header.DurationOfDataRecord)));
                        edfSegments = new Segment[] { s };
                        return;
                    }



                    edfAnno.AddRange(ret);

                    segT0 = Header.RecordingStart + offsetTotal;
                    // A record that starts neither where the previous one started nor where it
                    // ended marks a gap. The open segment is closed at the previous record's end,
                    // rounded to seconds, and a new one starts here. Example: 1 s records
                    // reporting 0, 1, 2, 10 and 11 s give segments 0 to 3 s and 10 to 12 s.
                    if (t0 != segT0 && t1 != segT0)
                    {

                        DateTime start = segT1.RoundToSecond();
                        DateTime end = t1.RoundToSecond();
                        if (start < end)
                            segList.Add(new Segment(start, end));
                        segT1 = segT0;
                    }
                    t0 = segT0;
                    t1 = t0 + Tools.FromSeconds(Header.DurationOfDataRecord);

                }

                // Closes the last open segment at the end of the final record.
                DateTime lastStart = segT1.RoundToSecond();
                DateTime lastEnd = t1.RoundToSecond();
                if (lastStart < lastEnd)
                    segList.Add(new Segment(lastStart, lastEnd));
                edfSegments = segList.ToArray();
                edfAnnotations = edfAnno.ToArray();
            }
        }

        #endregion

        #region IFileFormat Members



        public PatientInfo Patient
        {
            get
            {
                // A new PatientInfo is built from Header on every read.
                return new PatientInfo(_ConvertPatient());
            }
        }

        public ExamInfo Exam
        {
            get
            {
                // The converted exam is cached on first read, so later header changes are not
                // reflected; each read still wraps it in a new ExamInfo.
                if (_exam == null)
                    _exam = _ConvertExam();
                return new ExamInfo(_exam);
            }
        }


        private Exam _ConvertExam()
        {
            lock (_headerLock)
            {
                // Duration is the record count times the record duration, truncated to a whole
                // number. When the header has no ExamId, Id is replaced by the hospital admin code
                // instead of the header Id.
                EdfExam examHeader = Header.Exam;
                Exam exam = new Exam();
                exam.Id = examHeader.Id;
                exam.Duration = (long)(Header.DurationOfDataRecord * Header.NumberOfDataRecords);
                exam.OriginalDuration = exam.Duration;
                exam.RecordedDate = Header.RecordingStart;
                exam.Archived = false;
                exam.Deleted = false;
                exam.WorkflowStateId = ralvaTra.Patient.Data.FixedWorkflowStates.Recorded;
                if (examHeader.ExamId != Guid.Empty)
                    exam.ExamId = examHeader.ExamId;
                else
                    exam.Id = examHeader.HospitalAdminCode;
                return exam;
            }
        }

        private ralvaTra.Patient.Data.Patient _ConvertPatient()
        {
            lock (_headerLock)
            {
                // The header name is split on underscores into last, first and middle names, as in
                // Last_First_Middle. A fourth part or beyond is ignored, and a null name leaves
                // all three unset.
                EdfPatient patientHeader = Header.Patient;
                var patient = new ralvaTra.Patient.Data.Patient();
                if (patientHeader.Name != null)
                {
                    string[] split = patientHeader.Name.Split(new char[] { '_' });
                    if (split.Length > 0)
                    {
                        patient.LastName = split[0];
                    }
                    if (split.Length > 1)
                    {
                        patient.FirstName = split[1];
                    }
                    if (split.Length > 2)
                    {
                        patient.MiddleNames = split[2];
                    }
                }
                patient.Id = patientHeader.Id;
                patient.DateOfBirth = patientHeader.DateofBirth;
                patient.GenderMale = patientHeader.Male;
                return patient;
            }
        }


        public double Progress
        {
            get { return _progress; }
        }

        public double BitRate
        {
            get { return _bitrate; }
        }

        private void _PropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public int MinPacketSize
        {
            get { return _minPacketSize; }
            set { _minPacketSize = value; }
        }

        public Guid RecordedExamId
        {
            get { throw new NotImplementedException(); }
        }

        public VisitInfo Visit { get; set; }

        public TimeSpan TransmissionTime
        {
            get { return _transmissionTime; }
            private set
            {
                // Notifies only when the value actually changes.
                if (_transmissionTime.TotalSeconds == value.TotalSeconds)
                    return;

                _transmissionTime = value;
                _PropertyChanged("TransmissionTime");
            }
        }

        #endregion


        #region IExamInfoProvider Members

        string IExamInfoProvider.FileName
        {
            get
            {
                // This name includes the extension; the public FileName below drops it and serves
                // as the prefix when looking for companion files.
                return Path.GetFileName(_stream.Name);
            }
        }

        public string FileName
        {
            get
            {
                return Path.GetFileNameWithoutExtension(_stream.Name);
            }
        }

        public string FilePath
        {
            get
            {
                return _stream.Name;
            }
        }

        public string[] FileList
        {
            get
            {
                // Read Segments-dependent data only after LoadInfo. The time filter uses Segments,
                // and a list built while Segments is null stays unfiltered in the cache.
                if (_fileList == null)
                    _fileList = _GetFileList();
                return _fileList;
            }
        }

        /// <summary>
        /// Retrieve the TVS file corresponding to the open EDF file's time window.
        /// This goes back by 1 min worth of file names, since the TVS files are created
        /// containing the elapsed minute. In any case it ensures that during pagination
        /// we'll always have TVS files of the exam, this may change in the future.
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        internal string[] _GetTvsFiles(DateTime? startTime, DateTime? endTime)
        {
            // Finds files with the search prefix and the .tvs extension in the EDF file's folder.
            // Filtering by time happens only when the header has at least one data record.
            var searchString = _GetSearchString();
            var tvsFiles = Directory.GetFiles(Path.GetDirectoryName(FilePath), $"{searchString}*.tvs");
            if (Header.NumberOfDataRecords > 0)
                tvsFiles = _FilterStringsByTimeStamps(tvsFiles, startTime, endTime)
                    .ToArray();
            return tvsFiles;

        }

        internal string[] _GetVideoFiles(DateTime? startTime, DateTime? endTime)
        {
            // Collects avi, wmv, mkv and mp4 files with the search prefix, in that extension
            // order, and filters them by time like the tvs files.
            var searchString = _GetSearchString();
            List<string> videoFiles = new List<string>();
            videoFiles.AddRange(Directory.GetFiles(Path.GetDirectoryName(FilePath), $"{searchString}*.avi"));
            videoFiles.AddRange(Directory.GetFiles(Path.GetDirectoryName(FilePath), $"{searchString}*.wmv"));
            videoFiles.AddRange(Directory.GetFiles(Path.GetDirectoryName(FilePath), $"{searchString}*.mkv"));
            videoFiles.AddRange(Directory.GetFiles(Path.GetDirectoryName(FilePath), $"{searchString}*.mp4"));
            if (Header.NumberOfDataRecords > 0)
                videoFiles = _FilterStringsByTimeStamps(videoFiles, startTime, endTime)
                    .ToList();
            return videoFiles.ToArray();
        }

        protected virtual string _GetSearchString()
        {
            // Prefix for the video and tvs lookups; subclasses can change it, while the tev and
            // tvx lookups always use FileName.
            return FileName;
        }

        private IEnumerable<string> _FilterStringsByTimeStamps(IEnumerable<string> source, DateTime? startTime, DateTime? endTime)
        {
            // With no start time every file passes. Otherwise the text after the last underscore,
            // without extension, must parse as yyMMddHHmmss, or the file is dropped. A file is
            // kept when its stamp plus one minute reaches startTime and the stamp is before
            // endTime. Example: with a 10:00:30 start, a file stamped 09:59:45 is kept and one
            // stamped 09:59:00 is dropped. A null endTime drops every file, since comparisons with
            // a null DateTime? are false.
            if (startTime == null)
                return source;
            var filteredFiles = new List<string>();
            foreach (string s in source)
            {
                DateTime fileNameTimeStamp;
                if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(s.Substring(s.LastIndexOf('_') + 1)), FileNameTimeStampFormat,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out fileNameTimeStamp))
                {
                    if (fileNameTimeStamp + new TimeSpan(0, 1, 0) >= startTime 
                        && fileNameTimeStamp < endTime)
                    {
                        filteredFiles.Add(s);
                    }
                }
            }
            return filteredFiles;
        }

        protected virtual string[] _GetFileList(bool matchVideo=true)
        {
            // Returns, in order, the event dictionary file, the tev and tvx index files, the tvs
            // files, the EDF file itself and the video files. With matchVideo, only tvs files that
            // share a base name with a video file are kept.
            List<string> retList = new List<string>();

            

            // The pattern is the file name EventIdDictionary.GetPath derives from this path, so at
            // most that one file is found.
            string[] eventFiles = Directory.GetFiles(Path.GetDirectoryName(FilePath), Path.GetFileName(EventIdDictionary.GetPath(FilePath)));
            string[] tevIndexFiles = Directory.GetFiles(Path.GetDirectoryName(FilePath), FileName + "*.tev");
            string[] tvsIndexFiles = Directory.GetFiles(Path.GetDirectoryName(FilePath), FileName + "*.tvx");
            string[] videoFiles = _GetVideoFiles(Segments?.ExamStartTime, Segments?.ExamEndTime);
            string[] tvsFiles = _GetTvsFiles(Segments?.ExamStartTime, Segments?.ExamEndTime);
            var aviFileNames = videoFiles.Select(a => Path.GetFileNameWithoutExtension(a));
            if (matchVideo)
                tvsFiles = tvsFiles.Where(t =>
                    aviFileNames.Contains(Path.GetFileNameWithoutExtension(t)))
                    .ToArray();

            retList.AddRange(eventFiles);
            retList.AddRange(tevIndexFiles);
            retList.AddRange(tvsIndexFiles);
            retList.AddRange(tvsFiles);
            retList.Add(FilePath);
            retList.AddRange(videoFiles);
            return retList.ToArray();
        }
        #endregion

        public void OverWriteRecordingStart(DateTime recordingStart)
        {
            // Rewrites only the start-time field, whose position is the sum of the sizes of the
            // version, patient, recording and start-date fields. The value is written as HH.mm.ss,
            // padded to the field size by EdfHelper.Convert. The date field and the in-memory
            // Header stay unchanged.
            int pos = 0;
            pos += EdfHeader.EdfVersionSize;
            pos += EdfHeader.EdfPatientIdSize;
            pos += EdfHeader.EdfRecordingIdSize;
            pos += EdfHeader.EdfRecordingStartDateSize;
            byte[] time = EdfHelper.Convert(recordingStart.ToString(@"HH\.mm\.ss"), EdfHeader.EdfRecordingStartTimeSize);
            _stream.Position = pos;
            _stream.Write(time, 0, time.Length);
        }


        /// <summary>
        /// Appends a Serie to a .edf File
        /// </summary>
        /// <param name="data"></param>
        internal void AppendFrame(short[][] data)
        {
            // Appends one data record at the end of the file; the record count in the header on
            // disk is not updated here.
            lock (_headerLock)
            {
                _stream.Position = _stream.Length;

                byte[] buffer = _SerializeDataRecord(data);
                _stream.Write(buffer, 0, buffer.Length);
            }
        }

        private byte[] _SerializeDataRecord(short[][] dataRecord)
        {
            // Concatenates the series in the given order, each taking its sample count times
            // SampleSize bytes. Example: series of 256 and 30 samples at 2 bytes give a 572-byte
            // record, with the second series at byte 512. For Read to find them, the series must
            // follow the header's signal order and sample counts.
            int serieSize = 0;
            for (int i = 0; i < dataRecord.Length; i++)
            {
                serieSize += dataRecord[i].Length * SampleSize;
            }
            byte[] newDataRecordBlock = new byte[serieSize];
            int byteOffset = 0;
            foreach (short[] serie in dataRecord)
            {
                Buffer.BlockCopy(serie, 0, newDataRecordBlock, byteOffset, serie.Length * SampleSize);
                byteOffset += (serie.Length * SampleSize);
            }
            return newDataRecordBlock;
        }

        public int SampleSize
        {
            // Bytes per sample as the header defines them.
            get { return Header.DataSampleSizeInBytes; }
        }

        public TimeSpan DataFrameDuration
        {
            get
            {
                lock (_headerLock)
                    return Tools.FromSeconds(Header.DurationOfDataRecord);
            }
        }

        public int ChannelCount
        {
            get
            {
                lock (_headerLock)
                    return Header.NumberOfSignalsInDataRecordExcludingAnnotations;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // Uses the record count that _ReadHeader limited to the file length.
                lock (_headerLock)
                    return Tools.FromSeconds(Header.NumberOfDataRecords * Header.DurationOfDataRecord);
            }
        }

        public bool HasVideo
        {
            get
            {
                // Searches the folder on every read and returns true at the first video file in
                // the exam window that exists with a non-zero length.
                foreach (var f in _GetVideoFiles(Segments?.ExamStartTime, Segments?.ExamEndTime))
                    if (_FileExistsAndNotEmpty(f))
                        return true;
                return false;
            }
        }

        private static bool _FileExistsAndNotEmpty(string path)
        {
            try
            {
                return File.Exists(path) && new FileInfo(path).Length > 0;
            }
            catch (Exception ex)
            {
                _logger.Error("Error calling _FileExistsAndNotEmpty for file " + path, ex);
                return false;
            }
        }

        internal IEnumerable<EventMarker> RefreshEvents()
        {
            // Reads all annotation records from disk again, replacing Events and Segments, and
            // returns the fresh markers.
            LoadInfo();
            return _GetEvents();
        }

    }
}
