/*
 * Reads a patient data block at BlockInfoHeader.Address: a header, a list of four-byte parameter
 * descriptors, then a fixed sequence of labelled fields and 100 report slots. Each field read
 * starts at the current stream position plus the width of its label and takes a fixed number of
 * bytes for the value. The fields must therefore be read in exactly the order written. Free-text
 * fields use the caller-supplied Encoding; dates, times and numbers are read as ASCII, and some
 * are parsed into DateTime or TimeSpan. Any exception is logged and leaves the remaining
 * properties unset.
 */
using ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

namespace ralvaTra.Signum.FileFormats.FENVEZA.DataBlock
{
    public class PatientDataBlock
    {
        #region Fields
        /// <summary>
        /// Number of report slots read after the storage time. Each takes a 32-wide label and a
        /// 14-wide value, so 100 × 46 = 4600 in all.
        /// </summary>
        private const int _reportsCount = 100;
        private const int _dataNameBytes = 16; // バイト fixed 16
        /// <summary>
        /// Fields come in label and value pairs. The label width is added to the position passed to
        /// the read, and the value width is the read length, so the Id pair covers 6 + 12 = 18.
        /// </summary>
        private const int _idNameBytes = 6; // バイト fixed 6
        private const int _idDataBytes = 12; // バイト fixed 12
        private const int _fenvezaNoNameBytes = 12; // バイト fixed 12
        private const int _fenvezaNoDataBytes = 12; // バイト fixed 12
        private const int _nameNameBytes = 6; // バイト fixed 6
        private const int _nameDataBytes = 22; // バイト fixed 22
        private const int _sexNameBytes = 6; // バイト fixed 6
        private const int _sexDataBytes = 8; // バイト fixed 8
        private const int _dobNameBytes = 14; // バイト fixed 14
        private const int _dobDataBytes = 12; // バイト fixed 12
        private const int _ageNameBytes = 6; // バイト fixed 6
        private const int _ageDataBytes = 6; // バイト fixed 6
        private const int _referDeptNameBytes = 14; // バイト fixed 14
        private const int _referDeptDataBytes = 22; // バイト fixed 22
        private const int _physicianNameBytes = 14; // バイト fixed 14
        private const int _physicianDataBytes = 22; // バイト fixed 22
        private const int _intOutPatientNameBytes = 14; // バイト fixed 14
        private const int _intOutPatientDataBytes = 6; // バイト fixed 6
        private const int _heightNameBytes = 8; // バイト fixed 8
        private const int _heihtDataBytes = 12; // バイト fixed 12
        private const int _weightNameBytes = 8; // バイト fixed 8
        private const int _weightDataBytes = 12; // バイト fixed 12
        /// <summary>
        /// The five clinical text fields each span 22 + 182 = 204, together 1020 of the 1586
        /// covered by the pairs from Id to StorageTime.
        /// </summary>
        private const int _patientConditionNameBytes = 22; // バイト fixed 22
        private const int _patientConditionDataBytes = 182; // バイト fixed 182
        private const int _seizuTypeNameBytes = 22; // バイト fixed 22
        private const int _seizuTypeDataBytes = 182; // バイト fixed 182
        private const int _sleepDisorderNameBytes = 22; // バイト fixed 22
        private const int _sleepDisorderDataBytes = 182; // バイト fixed 182
        private const int _medicalHistoryNameBytes = 22; // バイト fixed 22
        private const int _medicalHistoryDataBytes = 182; // バイト fixed 182
        private const int _medicationNameBytes = 22; // バイト fixed 22
        private const int _medicationDataBytes = 182; // バイト fixed 182
        private const int _operatorNameBytes = 10; // バイト fixed 10
        private const int _operatorDataBytes = 22; // バイト fixed 22
        private const int _dateNameBytes = 14; // バイト fixed 14
        private const int _dateDataBytes = 12; // バイト fixed 12
        private const int _commentNameBytes = 10; // バイト fixed 10
        private const int _commentDataBytes = 162; // バイト fixed 162
        private const int _editDateNameBytes = 12; // バイト fixed 12
        private const int _editDateDataBytes = 8; // バイト fixed 8
        private const int _startTimeNameBytes = 12; // バイト fixed 12
        private const int _startTimeDataBytes = 8; // バイト fixed 8
        private const int _endTimeNameBytes = 12; // バイト fixed 12
        private const int _endTimeDataBytes = 8; // バイト fixed 8
        private const int _storageTimeNameBytes = 14; // バイト fixed 14
        private const int _storageTimeDataBytes = 8; // バイト fixed 8
        private const int _reportNameBytes = 32; // バイト fixed 32
        private const int _reportDataBytes = 14; // バイト fixed 14

        private readonly FileStream _fileStream = null;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(PatientDataBlock));
        #endregion

        #region Properties
        /// <summary>
        /// Gets one descriptor per NumberOfData entry and is not cleared between calls.
        /// </summary>
        private List<PatientParameter> Parameters { get; } = new List<PatientParameter>();
        /// <summary>
        /// Cleared at the start of the report loop and refilled there with 100 entries.
        /// </summary>
        public List<string> Reports = new List<string>();
        #endregion

        #region Constructors
        public PatientDataBlock() { }

        public PatientDataBlock(FileStream fileStream)
        {
            _fileStream = fileStream;
        }
        #endregion

        #region Public methods
        #region Block data

        public int BlockId { get; set; }

        public string DataName { get; set; }

        public int NumberOfData { get; set; }

        /// <summary>
        /// Must be set before ReadBlockData. It selects how free-text fields are decoded and which
        /// comparison GenderMale uses.
        /// </summary>
        internal CharacterType Encoding { get; set; }

        public string Id { get; set; }
        public string FenvezaNo { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// True for male, false for female, and null when the text matches neither or the encoding
        /// is neither ASCII nor ShiftJIS.
        /// </summary>
        public bool? Sex { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string Age { get; set; }
        public string ReferDept { get; set; }
        public string Physician { get; set; }
        public string InOutPatient { get; set; }
        public string Height { get; set; }
        public string Weight { get; set; }
        public string PatientCondition { get; set; }
        public string SeizureType { get; set; }
        public string SleepDisorder { get; set; }
        public string MedicalHistory { get; set; }
        public string Medication { get; set; }
        public string Operator { get; set; }
        public DateTime Date { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Kept as raw ASCII text; unlike Date it is not parsed.
        /// </summary>
        public string EditDate { get; set; }
        /// <summary>
        /// Start, end and storage times are parsed from hhmmss text into TimeSpan values.
        /// </summary>
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public TimeSpan StorageTime { get; set; }

        /// <summary>
        /// Patient block header information.
        /// </summary>
        public BlockInfo BlockInfoHeader { get; set; }
        #endregion

        public void ReadBlockData()
        {
            try
            {
                if (_fileStream == null) return;

                // BlockInfoHeader must be set. Only this read names an absolute address; the
                // header and descriptor reads after it pass 0.
                BlockId = FenvezaHelper.ReadBytes<byte>(_fileStream, BlockInfoHeader.Address, 0, CharacterType.ASCII);
                // The block name uses Encoding, while the other header bytes are read as ASCII.
                DataName = FenvezaHelper.ReadBytes<string>(_fileStream, 0, _dataNameBytes, Encoding);
                // A single byte, so 0 to 255 descriptors follow. With 0 the loop is skipped, and
                // the labelled fields start right after this byte.
                NumberOfData = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII);

                // Each descriptor is four single-byte values, read in the order the initializer
                // lists them.
                for (int i = 0; i < NumberOfData; i++)
                {
                    Parameters.Add(new PatientParameter
                    {
                        NameLengthOfParam = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII),
                        DataLengthOfParam = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII),
                        DataTypeOfParam = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII),
                        UnitOfParam = FenvezaHelper.ReadBytes<byte>(_fileStream, 0, 0, CharacterType.ASCII)
                    });
                }

                // From here each read passes Position plus the label width. For example, with the
                // stream at 100, the Id value is read at 106 for 12 bytes.
                Id = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _idNameBytes, _idDataBytes, Encoding);
                FenvezaNo = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _fenvezaNoNameBytes, _fenvezaNoDataBytes, Encoding);
                Name = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _nameNameBytes, _nameDataBytes, Encoding);

                // The raw sex text is kept only long enough to pass to GenderMale.
                var sex = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _sexNameBytes, _sexDataBytes, Encoding);
                Sex = GenderMale(sex, Encoding);

                // Read as ASCII regardless of Encoding, like Age, InOutPatient, Height, Weight,
                // Date, EditDate, the three times and the reports.
                var dobString = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _dobNameBytes, _dobDataBytes, CharacterType.ASCII);
                DateOfBirth = FenvezaHelper.GetDateTimeValue(dobString, DateTimePatterns.yyyyMMdd);

                Age = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _ageNameBytes, _ageDataBytes, CharacterType.ASCII);
                ReferDept = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _referDeptNameBytes, _referDeptDataBytes, Encoding);
                Physician = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _physicianNameBytes, _physicianDataBytes, Encoding);

                InOutPatient = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _intOutPatientNameBytes, _intOutPatientDataBytes, CharacterType.ASCII);
                Height = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _heightNameBytes, _heihtDataBytes, CharacterType.ASCII);
                Weight = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _weightNameBytes, _weightDataBytes, CharacterType.ASCII);

                // The five clinical text fields each take a 22-wide label and a 182-wide value,
                // decoded with Encoding.
                PatientCondition = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _patientConditionNameBytes, _patientConditionDataBytes, Encoding);
                SeizureType = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _seizuTypeNameBytes, _seizuTypeDataBytes, Encoding);
                SleepDisorder = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _sleepDisorderNameBytes, _sleepDisorderDataBytes, Encoding);
                MedicalHistory = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _medicalHistoryNameBytes, _medicalHistoryDataBytes, Encoding);
                Medication = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _medicationNameBytes, _medicationDataBytes, Encoding);

                Operator = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _operatorNameBytes, _operatorDataBytes, Encoding);
                var date = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _dateNameBytes, _dateDataBytes, CharacterType.ASCII);
                Date = FenvezaHelper.GetDateTimeValue(date, DateTimePatterns.yyyyMMdd);

                Comment = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _commentNameBytes, _commentDataBytes, Encoding);
                EditDate = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _editDateNameBytes, _editDateDataBytes, CharacterType.ASCII);
                var startTime = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _startTimeNameBytes, _startTimeDataBytes, CharacterType.ASCII);
                StartTime = FenvezaHelper.GetTimeSpanValue(startTime, DateTimePatterns.hhmmss);

                var endTime = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _endTimeNameBytes, _endTimeDataBytes, CharacterType.ASCII);
                EndTime = FenvezaHelper.GetTimeSpanValue(endTime, DateTimePatterns.hhmmss);

                var storageTime = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _storageTimeNameBytes, _storageTimeDataBytes, CharacterType.ASCII);
                StorageTime = FenvezaHelper.GetTimeSpanValue(storageTime, DateTimePatterns.hhmmss);

                // Cleared before filling, so a repeated call does not leave more than 100 reports,
                // unlike Parameters, which keeps growing.
                Reports.Clear();
                for (int i = 0; i < _reportsCount; i++)
                {
                    // Each slot steps over a 32-wide label and reads 14 ASCII characters. Empty
                    // slots are still added, so Reports ends with 100 entries whenever the loop
                    // completes.
                    var report = FenvezaHelper.ReadBytes<string>(_fileStream, _fileStream.Position + _reportNameBytes, _reportDataBytes, CharacterType.ASCII);
                    Reports.Add(report);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error with reading PatientDataBlock. " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the sex text to true or false by exact comparison, so padded text or any other
        /// spelling gives null.
        /// </summary>
        private bool? GenderMale(string sex, CharacterType characterType)
        {
            switch (characterType)
            {
                case CharacterType.ASCII:
                    // ASCII text is compared case-insensitively, so MALE and Male both give true.
                    // A null string throws here, and ReadBlockData's catch then stops before the
                    // date of birth.
                    switch (sex.ToLowerInvariant())
                    {
                        case "male":
                            return true;
                        case "female":
                            return false;
                        default:
                            return null;
                    }
                // ShiftJIS text must equal a single character exactly, 男 for true and 女 for false,
                // with no case folding.
                case CharacterType.ShiftJIS:
                    switch (sex)
                    {
                        case "男":
                            return true;
                        case "女":
                            return false;
                        default:
                            return null;
                    }
                // Any other encoding value gives null without looking at the text.
                default:
                    return null;
            }
        }
        #endregion
    }
}
