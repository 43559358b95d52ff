/*
 * Serializable timebase setting that pairs a unit kind (paper speed or seconds per page) with a
 * numeric value, defaulting to paper speed 30. Its setters raise property-change notifications.
 * The unit text shown with the value comes either from the current user configuration's
 * paper-speed unit or from a localized seconds-per-page string. Equality compares the unit kind
 * and the value through Tools.IsEqualHelper.
 */
using Toolbox.Utils;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using ralvaTra.Patient.Data;
using ralvaTra.Localization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class Timebase : NotifyPropertyChanged
    {
        [DataMember]
        TimeBaseUnitType _timebaseUnitType;

        [DataMember]
        private double _value;

        public Timebase()
            : this(TimeBaseUnitType.Paperspeed, 30)
        {
        }

        public Timebase(TimeBaseUnitType unit, double value)
		{
            this.TimebaseUnitType = unit;
            this.Value = value;
        }

        public override string ToString()
        {
            return "Timebase: " + TimebaseUnitType.ToString() + "=" + Value.ToString();
        }

        /// <summary>
        /// Builds a new array of unit/label pairs on each read; the labels are literal English
        /// text, not localized strings.
        /// </summary>
        public Tuple<TimeBaseUnitType, string>[] TimebaseTypes
        {
            get
            {
                return new List<Tuple<TimeBaseUnitType, string>>
                {
                    new Tuple<TimeBaseUnitType, string>(TimeBaseUnitType.Paperspeed, "Paper Speed"),
                    new Tuple<TimeBaseUnitType, string>(TimeBaseUnitType.SecsPerPage, "Page Duration"),
                }.ToArray();
            }
        }

        public TimeBaseUnitType TimebaseUnitType
		{
            get
			{
                return this._timebaseUnitType;
			}
            set
			{
				if (this._timebaseUnitType != value)
				{
                    this._timebaseUnitType = value;
                    // Notification fires only when the unit actually changes; Value's setter, by
                    // contrast, notifies on every assignment.
                    this._SendPropertyChanged("TimebaseUnitType");
                }
			}
		}


        public double Value
        {
            get
            {
                // A stored zero is treated as unset and replaced by 30, so this getter never
                // returns 0; e.g. after Value = 0, reading Value gives 30 and also writes 30 back
                // into the field.
                if (this._value == 0)
                {
                    this._value = 30;
                }
                return this._value;
            }
            set
            {
                this._value = value;
                base._SendPropertyChanged("Value");
            }
        }

        public PaperspeedUnit PaperspeedUnit
        {
            get
            {
                // Read from the global current configuration on every access, so the unit string
                // can change without this object changing.
                return UserConfiguration.CurrentConfiguration.SelectedPaperspeedUnit;
            }
        }


        public ValueWithUnit ValueWithUnit
        {
            get
            {
                return new ValueWithUnit(Value, this.UnitString, 0);
            }
        }


        public string UnitString {
            get
            {
                switch (this.TimebaseUnitType)
                {
                    case TimeBaseUnitType.Paperspeed:
                        return this.PaperspeedUnit.UnitString;
                    case TimeBaseUnitType.SecsPerPage:
                        return Strings.SecPageString;
                    default:
                        // Any unit type other than the two handled above throws here.
                        throw new NotImplementedException();
                }
            }
        }

        public override bool Equals(object obj)
        {

            var other = obj as Timebase;
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if( this.GetType() != other.GetType() )
                return false;

            // Compares the backing fields directly, not the Value and TimebaseUnitType properties.
            if (!Tools.IsEqualHelper(this._value, other._value) ||
                this._timebaseUnitType != other._timebaseUnitType)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
