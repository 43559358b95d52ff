/*
 * Holds the recording-identification fields of an EDF header and converts them to and from one
 * space-separated text line. The constructor sets "X" placeholder codes, the current time and a
 * new Guid. The EdfString getter writes "Startdate", the date and the three codes. Its setter
 * parses such a line back, or stores an unrecognised line whole as the admin code.
 */
using System;
using System.Globalization;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.FileFormats.EDF
{
    public class EdfExam
    {
        private DateTime _startDate;
        private string _hospitalAdminCode;
        private string _technician;
        private string _equipmentCode;
        private Guid _examId;
        private string _id;

        public EdfExam()
        {
            _startDate = DateTime.Now;
            _hospitalAdminCode = "X";
            _technician = "X";
            _equipmentCode = "X";
            _examId = Guid.NewGuid();
        }

        public Guid ExamId
        {
            get
            {
                return _examId;
            }
            set
            {
                _examId = value;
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

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
            }
        }

        public string HospitalAdminCode
        {
            get
            {
                return _hospitalAdminCode;
            }
            set
            {
                _hospitalAdminCode = value;
            }
        }

        public string Technician
        {
            get
            {
                return _technician;
            }
            set
            {
                _technician = value;
            }
        }

        public string EquipmentCode
        {
            get
            {
                return _equipmentCode;
            }
            set
            {
                _equipmentCode = value;
            }
        }

        public string EdfString
        {
            get
            {
                // The month abbreviation comes from EdfHelper.FormatProvider, and the setter tries
                // that provider first, so a written line parses back the same way.
                var dateFormated = _startDate.ToString("dd-MMM-yyyy", EdfHelper.FormatProvider);
                return "Startdate " + dateFormated + " " + _hospitalAdminCode + " " + _technician + " " + _equipmentCode;
            }
            set
            {
                var arr = value.Split(new[] { ' ' });
                if (arr.Length == 0)
                    return;

                var firstWord = arr[0];
                var numOfMissingLetters = firstWord.GetMissingLetters("Startdate").Length;
                // A first word is accepted if it contains "rtdate", or if it is under 11
                // characters with fewer than 4 letters reported missing against "Startdate".
                if (firstWord.Contains("rtdate") || (firstWord.Length < 11 && numOfMissingLetters < 4))//"Startdate"
                {
                    // The date is tried with the EDF provider, then the current culture, and falls
                    // back to now. With only one word, the start date stays unchanged.
                    if (arr.Length > 1 && !DateTime.TryParse(arr[1], EdfHelper.FormatProvider, DateTimeStyles.None, out _startDate)
                        && !DateTime.TryParse(arr[1], out _startDate))
                        _startDate = DateTime.Now;
                    if (arr.Length > 2)
                    {
                        _hospitalAdminCode = arr[2];
                        // For example, "Startdate 02-MAR-2021 H1 T1 E1" gives admin code and Id
                        // "H1". Because "H1" is not a Guid, TryParse sets ExamId to Guid.Empty.
                        _id = _hospitalAdminCode;
                        Guid.TryParse(_id, out _examId);
                    }
                    if (arr.Length > 3)
                        _technician = arr[3];
                    if (arr.Length > 4)
                        _equipmentCode = arr[4];
                }
                else
                {
                    // The whole line becomes the admin code. If the first word is a Guid it
                    // becomes ExamId and Id is left as it was; otherwise that word becomes Id.
                    _hospitalAdminCode = value;
                    if(!Guid.TryParse(arr[0], out _examId))
                    {
                        _examId = Guid.Empty;
                        _id = arr[0];
                    }
                }
            }
        }
    }
}
