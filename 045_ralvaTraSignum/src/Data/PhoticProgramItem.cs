/*
 * Models one step of a photic program: a frequency (0 means a pause), a duration in seconds, a
 * sequence position and an intensity, with change notification on each setter. IDataErrorInfo
 * validation reports per-field messages from localized strings and joins them in Error. Pause
 * durations over the cap are kept as stored but read back clamped, so validation looks at the raw
 * field.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;

using ralvaTra.Localization;


namespace ralvaTra.Signum.Data
{

    [DataContract]
    public class PhoticProgramItem : SignumDataBase, IEditableObject, IDataErrorInfo
    {
        
        [DataMember]
        private int _frequency;
        [DataMember]
        private int _duration;
        [DataMember]
        private int _sequenceOrder;
        [DataMember]
        private int _intensity;
        /// <summary>
        /// Cap in seconds used by both the Duration clamp and the pause validation.
        /// </summary>
        public const int MaxPauseDurationSecs = 60;
        public override string ToString()
        {
            return "PhoticProgramItem: " + Frequency.ToString() + "Hz, " + Duration.ToString() + "Sec";
        }


        public int Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                _SendPropertyChanged("Frequency");
            }
        }

        public int Duration
        {
            get 
            { 
                if (IsPause)
                {
                    // A stored pause of 90 seconds reads back as 60; the raw 90 stays in
                    // _duration, where it is serialized and compared by Equals.
                    return System.Math.Min(_duration, MaxPauseDurationSecs);
                }
                return _duration; 
            }
            set
            {
                _duration = value;
                _SendPropertyChanged("Duration");
            }
        }

        public int SequenceOrder
        {
            get { return _sequenceOrder; }
            set
            {
                _sequenceOrder = value;
                _SendPropertyChanged("SequenceOrder");
            }
        }

        public int Intensity
        {
            get { return _intensity; }
            set
            {
                _intensity = value;
                _SendPropertyChanged("Intensity");
            }
        }

        /// <summary>
        /// Defaults give a zero-length pause at the highest valid intensity, 7; the setters raise
        /// change notifications during construction.
        /// </summary>
        public PhoticProgramItem(int frequency = 0, int duration = 0, int sequenceNumber = 0, int intensity = 7)
        {
            Frequency = frequency;
            Duration = duration;
            SequenceOrder = sequenceNumber;
            Intensity = intensity;
        }

        public void BeginEdit()
        {
            
        }

        public void EndEdit()
        {
            
        }

        public void CancelEdit()
        {
            
        }
        public bool IsPause
        {
            get { return Frequency == 0; }
        }
        public bool PauseDurationTooLong
        {
            get
            {
                // Uses the raw field because the Duration getter already clamps pauses and would
                // never exceed the cap.
                return IsPause && _duration > MaxPauseDurationSecs;
            }
        }

        public string this[string columnName]
        {
            get 
            {
                switch (columnName)
                {
                    case "Duration":
                        // The cap check runs before the negative check; a pause stored as 90 fails
                        // here even though Duration shows 60.
                        if (PauseDurationTooLong)
                        {
                            return Strings.PhoticPauseTooLongString;
                        }
                        if (Duration < 0)
                        {
                            return string.Format(Strings.PleaseEnterValueGreaterThanString, 0);
                        }
                        break;

                    case "Frequency":
                        // Only negatives are rejected here; the 60 Hz upper limit is enforced only
                        // by PhoticProgram.AddPhoticProgramItem.
                        if (Frequency < 0)
                        {
                            return string.Format(Strings.PleaseEnterValueGreaterThanOrEqualToString,0);
                        }
                        break;

                    case "Intensity":
                        // Valid intensity is 1 to 7 inclusive; 0 or 8 yields the range message.
                        if (Intensity < 1 || Intensity > 7)
                        {
                            return string.Format(Strings.PleaseEnterValueBetweenString, 1, 7);
                        }
                        break;

                    default:
                        break;
                }


                // Null means no error, both for a valid column and for any column not named above.
                return null;
            }
        }

        public string Error
        {
            get 
            {
                // Each failing field adds one line; a valid item yields an empty string, not null.
                StringBuilder errorMsg = new StringBuilder();
                string durationError = this["Duration"];
                string frequencyError = this["Frequency"];
                string intensityError = this["Intensity"];
                if (!string.IsNullOrEmpty(durationError))
                {
                    errorMsg.AppendLine(durationError);
                }
                if (!string.IsNullOrEmpty(frequencyError))
                {
                    errorMsg.AppendLine(frequencyError);
                }
                if (!string.IsNullOrEmpty(intensityError))
                {
                    errorMsg.AppendLine(intensityError);
                }
                return errorMsg.ToString();
            }
        }

        public override bool Equals(object obj)
        {
            PhoticProgramItem other = obj as PhoticProgramItem;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            // Compares raw fields, so pauses stored as 90 and 100 seconds differ even though both
            // read as 60.
            if (     _frequency != other._frequency
                       || _duration != other._duration
                       || _sequenceOrder != other._sequenceOrder
                       || _intensity != other._intensity)
            {
                return false;
            }


            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
