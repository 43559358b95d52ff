/*
 * Reads and writes the fixed 256-byte part of an EDF or BDF header and exposes the per-signal
 * fields through an EdfHeaderRecord it owns. Parsing takes two steps. The byte-array constructor
 * parses the fixed fields, including the signal count and whether the file is BDF.
 * ParseHeaderRecord must then be called with the per-signal bytes, because that record is sized by
 * the signal count and its byte count uses the 2- or 3-byte sample size. Most signal properties
 * read straight from the record and throw NullReferenceException until it is set. Serialize writes
 * the fixed fields back and appends the record's own bytes.
 */
using ralvaTra.Signum.FileFormats.EDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ralvaTra.Signum.LittleHelper.Helpers;
using System.Globalization;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.FileFormats.EDF
{
    public class EdfHeader
    {
        /// <summary>
        /// Returns the record's NumberOfSamplesInEachDataRecord array: one sample count per signal,
        /// in label order.
        /// </summary>
        public int[] SampleCount {
            get {
                return _headerRecord.NumberOfSamplesInEachDataRecord;
            }

        }
        private long _version;
        private string _patientId;
        private string _recordingId;
        /// <summary>
        /// The start date and start time are parsed separately into this one value, and each parser
        /// keeps the components the other one sets.
        /// </summary>
        private DateTime _recordingStart;
        private EdfExam _edfExam;
        private EdfPatient _edfPatient;
        private EdfHeaderRecord _headerRecord;

        /// <summary>
        /// The field sizes below follow the fixed header layout in order. Version through signal
        /// count add up to 8+80+80+8+8+8+44+8+8+4 = 256 bytes, which is EdfHeaderSize.
        /// </summary>
        public static int EdfVersionSize => 8;
        public static int EdfHeaderSize => 256;
        public static int EdfPatientIdSize => 80;
        public static int EdfRecordingIdSize => 80;

        /// <summary>
        /// Written as 'dd.mm.yy'. This is a limitation of the EDF format.
        /// </summary>
        public static int EdfRecordingStartDateSize => 8;

        /// <summary>
        /// Written as 'hh.mm.ss'. This is a limitation of the EDF format.
        /// </summary>
        public static int EdfRecordingStartTimeSize => 8;
        public static int EdfNumberOfBytesInHeaderRecordSize => 8;
        public static int EdfReservedSize => 44;
        public static int EdfNumberOfDataRecordsSize => 8;

        /// <summary>
        /// Is written as a number of seconds.
        /// </summary>
        public static int EdfDurationOfDataRecordsSize => 8;
        public static int EdfNumberOfSignalsInDataRecordSize => 4;

        /// <summary>
        /// 8 ascii : version of this data format (0)
        /// </summary>
        public static byte[] BDFVersion = new byte[] {
        0xFF, //(0xFF == 255)
        0x42, //('B')
        0x49, //('I')
        0x4F, //('O')
        0x53, //('S')
        0x45, //('E')
        0x4D, //('M')
        0x49, //('I')
    };




        /// <summary>
        /// Reflects only the fixed header. A per-signal record that failed to parse shows up in
        /// IsReady, and changes this value only when ParseHeaderRecord threw.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return this._valid;
            }
        }

        /// <summary>
        /// Stored as read or as given; Serialize writes it back without recomputing it from the
        /// actual header length.
        /// </summary>
        public int NumberOfBytesInHeaderRecord { get; private set; }

        /// <summary>
        /// True only after the fixed header has parsed without error or been given as values, and
        /// the per-signal record has parsed without error.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return this._valid && this._headerRecord != null && this._headerRecord.IsValid;
            }
        }

        public int NumberOfSignalsInDataRecord { get; private set; }

        /// <summary>
        /// Counts one signal fewer when an active label name is exactly "Annotations". For example,
        /// the label "EDF Annotations" becomes type "EDF" and active name "Annotations" in
        /// _ParseLabels.
        /// </summary>
        public int NumberOfSignalsInDataRecordExcludingAnnotations
        {
            get
            {
                return (this.ActiveLabelNames.Contains("Annotations")) ? this.NumberOfSignalsInDataRecord - 1 : this.NumberOfSignalsInDataRecord;
            }
        }

        public int[] NumberOfSamplesInDataRecord
        {
            get
            {
                return this._headerRecord.NumberOfSamplesInDataRecord;
            }
        }



        /// <summary>
        /// Divides samples per record by the record duration in seconds. 256 samples in 1-second
        /// records give 256 Hz, and 256 samples in 0.5-second records give 512 Hz. The 1.0 factor
        /// forces floating-point division, so a duration of 0 yields infinity instead of an
        /// exception.
        /// </summary>
        public double GetSamplingRate(int signalIndex)
        {
            return 1.0 * this._headerRecord.NumberOfSamplesInEachDataRecord[signalIndex] / DurationOfDataRecord;
        }

        /// <summary>
        /// Seconds per data record, parsed with the invariant culture, so a '.' decimal point is
        /// expected.
        /// </summary>
        public double DurationOfDataRecord { get; private set; }

        /// <summary>
        /// reserved 44 ASCII : reserved
        /// </summary>
        public string Reserved { get; private set; }

        /// <summary>
        /// Splits Reserved at commas, trims each part and returns the second one, so "A, B" gives
        /// "B". An empty Reserved, or fewer than two parts, gives null.
        /// </summary>
        public string Amplifier
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Reserved))
                {
                    try
                    {
                        List<string> reservedFields = (from p in this.Reserved.Split(new char[]
                        {
                        ','
                        }) select p.Trim()).ToList<string>();
                        if (reservedFields.Count > 1)
                        {
                            return reservedFields[1];
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return null;
            }
        }
        public bool IsBdf { get; private set; }
        /// <summary>
        /// Bytes per stored sample: 2 for EDF and 3 for BDF. IsBdf is only set by _ParseHeader, so
        /// a header built from values counts as EDF.
        /// </summary>
        public int DataSampleSizeInBytes
        {
            get
            {
                if (!this.IsBdf)
                {
                    return 2;
                }
                else
                {
                    return 3;
                }
            }
        }
        /// <summary>
        /// A negative count makes RecordedSeconds throw.
        /// </summary>
        public long NumberOfDataRecords { get; internal set; }
        public long NumberOfBytesInDataRecord
        {
            get
            {
                return this._headerRecord.NumberOfBytesInDataRecord;
            }
        }
        public DateTime RecordingStart
        {
            get
            {
                return this._recordingStart;
            }
            set
            {
                this._recordingStart = value;
            }
        }

        public string[] FullLabelNames
        {
            get
            {
                return this._headerRecord.LabelNames;
            }
        }

        public string[] LabelTypes
        {
            get
            {
                return this._headerRecord.LabelTypes;
            }
        }

        public string[] TraceName
        {
            get
            {
                return this._headerRecord.TraceName;
            }
        }

        public string[] ActiveLabelNames
        {
            get
            {
                return this._headerRecord.ActiveLabelName;
            }
        }

        public string[] ReferenceLabelNames
        {
            get
            {
                return this._headerRecord.ReferenceLabelName;
            }
        }

        /// <summary>
        /// Except also drops repeated names and keeps first-seen order. Repeats are rare here
        /// because _ParseLabels appends '*' to duplicate active names.
        /// </summary>
        public string[] LabelNamesExcludingAnnotations
        {
            get
            {
                return this.ActiveLabelNames.Except(new string[]
                {
                "Annotations"
                }).ToArray<string>();
            }
        }

        public string[] Transducers
        {
            get
            {
                return this._headerRecord.Transducers;
            }
        }

        public string[] PhysicalDimensions
        {
            get
            {
                return this._headerRecord.PhysicalDimensions;
            }
        }

        public double[] Resolution
        {
            get
            {
                return this._headerRecord.Resolution;
            }
        }

        public virtual double[] Offset
        {
            get
            {
                return this._headerRecord.Offset;
            }
        }

        public TimeSpan RecordedSeconds
        {
            get
            {
                // Multiplies record count by record duration, so 3600 records of 1 s give one
                // hour. The sign check comes after the multiplication but before the result is
                // used.
                var durationInSeconds = NumberOfDataRecords * DurationOfDataRecord;
                if (NumberOfDataRecords < 0)
                    throw new InvalidOperationException("The recorded seconds is unknown");

                return Tools.FromSeconds(durationInSeconds);
            }
        }
        /// <summary>
        /// Set by both constructors and cleared when ParseHeaderRecord throws; protected so derived
        /// headers can update it.
        /// </summary>
        protected bool _valid;

        /// <summary>
        /// Create a new EDF File header by parsing a header buffer
        /// </summary>
        /// <param name="headerBuffer">The raw bytes of the fixed header</param>
        public EdfHeader(byte[] headerBuffer)
        {
            _valid = false;
            // Buffers shorter than the 256 fixed bytes are rejected outright. Longer ones are
            // accepted, and only their first 256 bytes are read.
            if (headerBuffer.Length < EdfHeaderSize)
            {
                _valid = false;
                throw new InvalidOperationException("EdfHeader must be at least 256 bytes long!");
            }
            // Parse failures do not throw from here: _ParseHeader returns false and IsValid
            // reports it.
            _valid = _ParseHeader(headerBuffer);
        }



        /// <summary>
        /// Creates a new header from the given values.
        /// </summary>
        public EdfHeader(long version, string patientId, string recordingId, DateTime recordingStart,
        int numberOfBytesInHeaderRecord, long numberOfDataRecords, long durationOfDataRecord, int numberOfSignalsInDataRecord,
        string reserved, EdfHeaderRecord headerRecord)
        {
            // Marks the header valid without checking the values. numberOfSignalsInDataRecord must
            // match the array lengths in headerRecord, because MaxSamplingRate loops over it and
            // indexes those arrays.
            this._version = version;
            this._patientId = patientId;
            this._recordingId = recordingId;
            this._recordingStart = recordingStart;
            this.NumberOfBytesInHeaderRecord = numberOfBytesInHeaderRecord;
            this.NumberOfDataRecords = numberOfDataRecords;
            this.DurationOfDataRecord = durationOfDataRecord;
            this.NumberOfSignalsInDataRecord = numberOfSignalsInDataRecord;
            this.Reserved = reserved;
            this._headerRecord = headerRecord;
            this._valid = true;
        }

        /// <summary>
        /// Parse the header record which is read from the file.
        /// </summary>
        /// <param name="headerRecordBuffer"></param>
        public virtual void ParseHeaderRecord(byte[] headerRecordBuffer, IConfigCache config)
        {
            try
            {
                // Needs NumberOfSignalsInDataRecord and IsBdf from the fixed header, so it only
                // works after the byte-array constructor. Parse errors inside the record are
                // caught there and show as its IsValid being false. Only exceptions escaping the
                // record constructor clear _valid here before being rethrown.
                this._headerRecord = new EdfHeaderRecord(this.NumberOfSignalsInDataRecord, headerRecordBuffer, config, DataSampleSizeInBytes);
            }
            catch (Exception)
            {
                this._valid = false;
                throw;
            }
        }
        private void _CheckValid()
        {
            if (!this._valid)
            {
                throw new NotSupportedException("This is not a valid EDF File");
            }
        }

        protected bool _ParseHeader(byte[] headerBuffer)
        {
            // Each field is cut at a running offset. Any exception from GetRange, from number
            // parsing or from the date and time parsers ends the parse and returns false, leaving
            // the fields already set in place.
            List<byte> list = headerBuffer.ToList<byte>();
            try
            {
                int startIndex = 0;
                var tmpArray = list.GetRange(startIndex, EdfVersionSize).ToArray();
                // The header counts as BDF only when all eight leading bytes equal BDFVersion. Any
                // mismatch treats it as EDF and parses the version bytes as an ASCII number.
                if (BDFVersion.Where((t, index) => tmpArray[index] != t).Any())
                {
                    IsBdf = false;
                    _version = 0;

                    _version = long.Parse(EdfHelper.Convert(tmpArray));

                }
                else
                {
                    IsBdf = true;
                }

                startIndex += EdfVersionSize;

                var buffer = list.GetRange(startIndex, EdfPatientIdSize).ToArray();
                this._patientId = buffer.Convert();
                startIndex += EdfPatientIdSize;

                buffer = list.GetRange(startIndex, EdfRecordingIdSize).ToArray();
                this._recordingId = buffer.Convert();
                startIndex += EdfRecordingIdSize;


                buffer = list.GetRange(startIndex, EdfRecordingStartDateSize).ToArray();
                // Date is applied before time. Each parser copies the other's components from
                // _recordingStart, so swapping the order would give the same result.
                this._ParseStartDate(buffer);
                startIndex += EdfRecordingStartDateSize;

                buffer = list.GetRange(startIndex, EdfRecordingStartTimeSize).ToArray();
                this._ParseStartTime(buffer);
                startIndex += EdfRecordingStartTimeSize;

                buffer = list.GetRange(startIndex, EdfNumberOfBytesInHeaderRecordSize).ToArray();
                this.NumberOfBytesInHeaderRecord = Int32.Parse(buffer.Convert());
                startIndex += EdfNumberOfBytesInHeaderRecordSize;

                buffer = list.GetRange(startIndex, EdfReservedSize).ToArray();
                this.Reserved = buffer.Convert();
                startIndex += EdfReservedSize;


                buffer = list.GetRange(startIndex, EdfNumberOfDataRecordsSize).ToArray();
                this.NumberOfDataRecords = Int64.Parse(buffer.Convert());
                startIndex += EdfNumberOfDataRecordsSize;

                buffer = list.GetRange(startIndex, EdfDurationOfDataRecordsSize).ToArray();
                string durationOfDataRecordString = buffer.Convert();
                this.DurationOfDataRecord = Double.Parse(durationOfDataRecordString, CultureInfo.InvariantCulture);

                startIndex += EdfDurationOfDataRecordsSize;

                buffer = list.GetRange(startIndex, EdfNumberOfSignalsInDataRecordSize).ToArray();
                this.NumberOfSignalsInDataRecord = Int32.Parse(buffer.Convert());
                startIndex += EdfNumberOfSignalsInDataRecordSize;
            }
            catch
            {
                return false;
            }
            return true;
        }

        public double MaxSamplingRate
        {
            get
            {
                // Starts at -1, so a header with no signals reports -1. It needs the record to be
                // set, because GetSamplingRate reads it.
                double max = -1;
                for (int i = 0; i < NumberOfSignalsInDataRecord; i++)
                {
                    var rate = GetSamplingRate(i);
                    if (max < rate)
                    {
                        max = rate;
                    }
                }
                return max;
            }
        }

        /// <summary>
        /// Parse and use the StartDate from the continuous stream of the file.
        /// </summary>
        /// <param name="startDateBuffer"></param>
        protected virtual void _ParseStartDate(byte[] startDateBuffer)
        {
            try
            {
                // Splits 'dd.mm.yy' at the dots. Two-digit years 85 to 99 become 1985 to 1999, and
                // 00 to 84 become 2000 to 2084, so "03.07.19" gives 3 July 2019. The time of day
                // already in _recordingStart is kept.
                string[] startDateComponents = startDateBuffer.Convert().Split('.');
                int day = int.Parse(startDateComponents[0]);
                int month = int.Parse(startDateComponents[1]);
                int year = int.Parse(startDateComponents[2]);
                if (year >= 85) //Year 2085 problem :)
                {
                    year += 1900;
                }
                else
                {
                    year += 2000;
                }
                this._recordingStart = new DateTime(year, month, day, _recordingStart.Hour, _recordingStart.Minute, _recordingStart.Second);
            }
            catch (Exception)
            {
                // On failure the date is replaced by a fixed one that keeps the current time. The
                // exception is rethrown to _ParseHeader, which turns it into a false result.
                this._recordingStart = new DateTime(2018, 1, 1, _recordingStart.Hour, _recordingStart.Minute, _recordingStart.Second);
                throw;
            }

        }

        /// <summary>
        /// Parse and use the StartTime from the continuous stream of the file.
        /// </summary>
        /// <param name="startTimeBuffer"></param>
        protected virtual void _ParseStartTime(byte[] startTimeBuffer)
        {
            try
            {
                // Splits 'hh.mm.ss' at the dots and keeps the date already in _recordingStart, so
                // "22.15.03" gives 22:15:03. Out-of-range parts make the DateTime constructor
                // throw.
                string[] startTimeComponents = startTimeBuffer.Convert().Split('.');
                int hour = int.Parse(startTimeComponents[0]);
                int minute = int.Parse(startTimeComponents[1]);
                int second = int.Parse(startTimeComponents[2]);
                this._recordingStart = new DateTime(_recordingStart.Year, _recordingStart.Month, _recordingStart.Day, hour, minute, second, 0);

            }
            catch (Exception)
            {
                // Same fallback as the date parser: the date is replaced by a fixed one, the old
                // time is kept, and the exception is rethrown.
                this._recordingStart = new DateTime(2018, 1, 1, _recordingStart.Hour, _recordingStart.Minute, _recordingStart.Second);
                throw;
            }
        }

        public EdfPatient Patient
        {
            get
            {
                // Built once, on first access, from the patient id read or given at construction,
                // then cached.
                if (_edfPatient == null)
                {
                    _edfPatient = new EdfPatient();
                    _edfPatient.EdfString = _patientId;
                }
                return _edfPatient;
            }
        }
        public EdfExam Exam
        {
            get
            {
                // Cached the same way as Patient, but built from the recording id.
                if (_edfExam == null)
                {
                    _edfExam = new EdfExam();
                    _edfExam.EdfString = _recordingId;
                }
                return _edfExam;
            }
        }

        public byte[] Serialize()
        {
            // Room for the 256 fixed bytes plus 256 bytes per signal, the size
            // EdfHeaderRecord.Serialize produces. With 3 signals that is 256 + 768 = 1024 bytes.
            var ret = new byte[EdfHeaderSize + NumberOfSignalsInDataRecord * EdfHeaderSize];

            /// 8 ascii : version of this data format (0)
            int currentOffset = 0;
            byte[] tmp;
            // EdfHelper.Convert turns each field into a fixed-width byte block. Each block is
            // copied at a running offset, in the same order _ParseHeader reads the fields.
            tmp = EdfHelper.Convert(_version.ToString(), EdfVersionSize);
            Buffer.BlockCopy(tmp, 0, ret, currentOffset, EdfVersionSize);
            currentOffset += EdfVersionSize;

            /// 80 ascii : local patient identification
            tmp = EdfHelper.Convert(_patientId, EdfPatientIdSize);
            System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, EdfPatientIdSize);
            currentOffset += EdfPatientIdSize;

            /// 80 ascii : local recording identification
            tmp = EdfHelper.Convert(_recordingId, EdfRecordingIdSize);
            System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, EdfRecordingIdSize);
            currentOffset += EdfRecordingIdSize;

            /// 8 ascii : startdate of recording (dd.mm.yy)
            tmp = EdfHelper.Convert(_recordingStart.ToString("dd.MM.yy"), EdfRecordingStartDateSize);
            // The two-digit year with dot separators is what _ParseStartDate reads back with its
            // 85 pivot. 'HH' in the next field writes 24-hour time.
            System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, EdfRecordingStartDateSize);
            currentOffset += EdfRecordingStartDateSize;

            /// 8 ascii : starttime of recording (hh.mm.ss)
            tmp = EdfHelper.Convert(_recordingStart.ToString("HH.mm.ss"), EdfRecordingStartTimeSize);
            System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, EdfRecordingStartTimeSize);
            currentOffset += EdfRecordingStartTimeSize;

            /// 8 ascii : number of bytes in header record
            tmp = EdfHelper.Convert(NumberOfBytesInHeaderRecord.ToString(), EdfNumberOfBytesInHeaderRecordSize);
            System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, EdfNumberOfBytesInHeaderRecordSize);
            currentOffset += EdfNumberOfBytesInHeaderRecordSize;

            /// 44 ascii : reserved
            tmp = EdfHelper.Convert(Reserved, EdfReservedSize);
            System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, EdfReservedSize);
            currentOffset += EdfReservedSize;

            /// 8 ascii : number of data records (-1 if unknown, obey rule in 2.1)
            tmp = EdfHelper.Convert(this.NumberOfDataRecords.ToString(), EdfNumberOfDataRecordsSize);
            System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, EdfNumberOfDataRecordsSize);
            currentOffset += EdfNumberOfDataRecordsSize;

            /// 8 ascii : duration of a data record, in seconds
            tmp = EdfHelper.Convert(this.DurationOfDataRecord.ToString(CultureInfo.InvariantCulture), EdfDurationOfDataRecordsSize);
            // The invariant culture writes a '.' decimal point, matching the invariant parse in
            // _ParseHeader.
            System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, EdfDurationOfDataRecordsSize);
            currentOffset += EdfDurationOfDataRecordsSize;

            /// 4 ascii : number of signals (ns) in data record
            tmp = EdfHelper.Convert(this.NumberOfSignalsInDataRecord.ToString(), EdfNumberOfSignalsInDataRecordSize);
            System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, EdfNumberOfSignalsInDataRecordSize);
            currentOffset += EdfNumberOfSignalsInDataRecordSize;

            // The record bytes start right after the 256 fixed bytes, and a missing record makes
            // this line throw.
            tmp = _headerRecord.Serialize();
            System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length); 
            currentOffset += tmp.Length;
          

            return ret;
        }
    }
}
