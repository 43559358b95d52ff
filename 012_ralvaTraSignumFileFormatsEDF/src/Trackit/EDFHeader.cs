using System;
using System.Text;

namespace ralvaTra.Signum.FileFormats.EDF.Trackit
{
    /// <summary>
    /// EDF general header fields kept as trimmed ASCII strings; they can be parsed from a device
    /// packet or set through the properties.
    /// </summary>
    public class EDFHeader : EventArgs
    {
        /// <summary>
        /// Two nulls are equal and one null is unequal. Without includeRecordingInfo, only the
        /// layout fields are compared, not patient, id, start time or record count.
        /// </summary>
        internal static bool AreEqual( EDFHeader a, EDFHeader b, bool includeRecordingInfo = false )
        {
            if( ( null == a ) && ( null == b ) )
                return true;

            if( ( ( null != a ) && ( null != b ) ) )
            {
                if( a.Duration == b.Duration &&
                 a.HeaderSize == b.HeaderSize &&
                 a.Reserved == b.Reserved &&
                 a.SignalCount == b.SignalCount &&
                 a.Version == b.Version )
                {
                    if( !includeRecordingInfo )
                        return true;

                    return a.DataRecords == b.DataRecords && a.Id == b.Id &&
                     a.Patient == b.Patient && a.StartDate == b.StartDate && a.StartTime == b.StartTime;
                }
            }
            return false;
        }

        /// <summary>
        /// Field widths in bytes of the EDF general header, in the order they appear on the wire.
        /// </summary>
        protected const int EDF_HEADER_VERSION_SIZE = 8;
        protected const int EDF_HEADER_PATIENT_SIZE = 80;
        protected const int EDF_HEADER_ID_SIZE = 80;
        protected const int EDF_HEADER_STARTDATE_SIZE = 8;
        protected const int EDF_HEADER_STARTTIME_SIZE = 8;
        protected const int EDF_HEADER_HEADERSIZE_SIZE = 8;
        protected const int EDF_HEADER_RESERVED_SIZE = 44;
        protected const int EDF_HEADER_DATARECORDS_SIZE = 8;
        protected const int EDF_HEADER_DURATION_SIZE = 8;
        protected const int EDF_HEADER_SIGNALCOUNT_SIZE = 4;

        protected const int EDF_FILENAME_SIZE = 8;

        public int ChannelCount { get; private set; }

        //////////////////////////////////////////////////////////////////////////////////////////
        // FIELDS
        //////////////////////////////////////////////////////////////////////////////////////////

        protected string _version = string.Empty;//ASCII(8 bytes)     This header's version, always '0', and as such not matching UTF-8 for right now
        protected string _patient = string.Empty; //ASCII(80 bytes)   Local patient identification, consisting of patientcode sex(FM):birthdate:name, each separated by space as given by Trackit
        protected string _id = string.Empty; //ASCII(80 bytes)       Local recording identification, consisting of startdate device test equipmentcode startingtech investigator, each separated by space, HW being the front panel HW and SW being the front panel SW
        protected string _startdate = string.Empty; //ASCII(8 bytes)  Startdate of recording (dd.MM.yy), e.g. 02.08.51
        protected string _starttime = string.Empty; //ASCII(8 bytes)  Starttime of recording (HH.mm.ss), e.g. 15.59.59
        protected string _headersize = string.Empty; //ASCII(8 bytes) Total amount of bytes for this EDF header. May be zero padded in case that it is less then 9999999 - according to standard, see http://www.edfplus.info/specs/edfplus.html
        protected string _reserved = string.Empty; //ASCII(44 bytes)  Reserved, value from appconfig
        protected string _datarecords = string.Empty; //ASCII(8 bytes), Number of data records, as given by Trackit
        protected string _duration = string.Empty;  //ASCII(8 bytes), Duration of one record, always one second
        protected string _signalcount = string.Empty;//ASCII(4 bytes)  Number of signals in this record

        /// <summary>
        /// Holds the raw packet only for parsing in the constructor.
        /// </summary>
        private byte[] _buffer;
        public EDFHeader( byte[] data )
        {
            _buffer = data;
            _SetHeader();
        }

        public EDFHeader()
        {
        }

        /// <summary>
        /// Reads the fields one after another at fixed widths, so the buffer must hold at least 3
        /// plus 256 bytes or GetString throws.
        /// </summary>
        private void _SetHeader()
        {
            // Offset 3 due to EDFSend Packet starting with SOP, ENC 
            int offset = 3;

            _version = Encoding.ASCII.GetString( _buffer, offset, EDF_HEADER_VERSION_SIZE ).Trim();
            offset += EDF_HEADER_VERSION_SIZE;
            _patient = Encoding.ASCII.GetString( _buffer, offset, EDF_HEADER_PATIENT_SIZE ).Trim();
            offset += EDF_HEADER_PATIENT_SIZE;
            _id = Encoding.ASCII.GetString( _buffer, offset, EDF_HEADER_ID_SIZE ).Trim();
            offset += EDF_HEADER_ID_SIZE;
            _startdate = Encoding.ASCII.GetString( _buffer, offset, EDF_HEADER_STARTDATE_SIZE ).Trim();
            offset += EDF_HEADER_STARTDATE_SIZE;
            _starttime = Encoding.ASCII.GetString( _buffer, offset, EDF_HEADER_STARTTIME_SIZE ).Trim();
            offset += EDF_HEADER_STARTTIME_SIZE;
            _headersize = Encoding.ASCII.GetString( _buffer, offset, EDF_HEADER_HEADERSIZE_SIZE ).Trim();
            offset += EDF_HEADER_HEADERSIZE_SIZE;
            _reserved = Encoding.ASCII.GetString( _buffer, offset, EDF_HEADER_RESERVED_SIZE ).Trim();
            offset += EDF_HEADER_RESERVED_SIZE;
            _datarecords = Encoding.ASCII.GetString( _buffer, offset, EDF_HEADER_DATARECORDS_SIZE ).Trim();
            offset += EDF_HEADER_DATARECORDS_SIZE;
            _duration = Encoding.ASCII.GetString( _buffer, offset, EDF_HEADER_DURATION_SIZE ).Trim();
            offset += EDF_HEADER_DURATION_SIZE;
            _signalcount = Encoding.ASCII.GetString( _buffer, offset, EDF_HEADER_SIGNALCOUNT_SIZE ).Trim();
            // The whole trimmed field is parsed, so "128" reads as 128; Trim drops any line ending.
            ChannelCount = Int32.Parse(_signalcount);
        }

        /// <summary>
        /// Copies into the given header; ChannelCount is not copied.
        /// </summary>
        public void Copy( EDFHeader header )
        {
            header.Version = _version;
            header.Patient = _patient;
            header.Id = _id;
            header.StartDate = _startdate;
            header.StartTime = _starttime;
            header.HeaderSize = _headersize;
            header.Reserved = _reserved;
            header.DataRecords = _datarecords;
            header.Duration = _duration;
            header.SignalCount = _signalcount;
        }

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        public string Patient
        {
            get
            {
                return _patient;
            }
            set
            {
                _patient = value;
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string StartDate
        {
            get
            {
                return _startdate;
            }
            set
            {
                _startdate = value;
            }
        }

        public string StartTime
        {
            get
            {
                return _starttime;
            }
            set
            {
                _starttime = value;
            }
        }

        public string HeaderSize
        {
            get
            {
                return _headersize;
            }
            set
            {
                _headersize = value;
            }
        }

        public string Reserved
        {
            get
            {
                return _reserved;
            }
            set
            {
                _reserved = value;
            }
        }

        public string DataRecords
        {
            get
            {
                return _datarecords;
            }
            set
            {
                _datarecords = value;
            }
        }

        public string Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }

        public string SignalCount
        {
            get
            {
                return _signalcount;
            }
            set
            {
                _signalcount = value;
            }
        }

        public override string ToString()
        {
            return "Version: " + Version + "\nPatient: " + Patient + "\nId: " + Id + "\nStartDate: " + StartDate +
             "\nStartTime: " + StartTime + "\nHeaderSize: " + HeaderSize + "\nReserved: " + Reserved + "\nDataRecords: "
             + DataRecords + "\nDuration: " + Duration + "\nSignalCount: " + SignalCount + "\n";
        }


    }
}
