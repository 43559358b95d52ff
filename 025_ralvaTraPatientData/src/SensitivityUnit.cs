/*
 * Holds the user's chosen sensitivity unit and turns it into a display label and a conversion
 * factor. The unit lives in one serialized field behind the Unit property, whose setter reports
 * each change with the old value. UnitString and Multiplier both switch on that unit, so they
 * agree with each other.
 */
using System;
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// The sensitivity unit of the user, as PaperspeedUnit is for paper speed. Values are kept in
    /// µV/cm; Multiplier gives the shown value.
    /// </summary>
    [DataContract()]
    public class SensitivityUnit : AUnit
    {
        /// <summary>
        /// DataContractSerializer fills this field directly and runs no constructor, so a
        /// deserialized unit skips the user default and raises no change notice.
        /// </summary>
        [DataMember()]
        SensitivityUnits _unit;

        public override string ToString()
        {
            return UnitString;
        }

        public SensitivityUnit()
        {
            Unit = DefaultUserSetting.SensitivityUnit;
        }

        public SensitivityUnit(SensitivityUnits unitType)
        {
            Unit = unitType;
            _RaiseUnitStringOnConfigChange(UserConfigPropertiesChanged.SensitivityUnit);
        }

        public SensitivityUnits Unit
        {
            get { return _unit; }
            set
            {
                var old = _unit;
                _unit = value;
                // Raised even when the same unit is set again; listeners get the previous unit as
                // old.
                _SendPropertyChanged("Unit", old);
            }
        }

        public override string UnitString
        {
            get
            {
                switch (Unit)
                {
                    case SensitivityUnits.uVcm:
                        return Localization.Strings.UvCmString;
                    case SensitivityUnits.uVmm:
                        return Localization.Strings.UvMmString;
                    default:
                        return String.Empty;
                }
            }
        }

        public override Guid UnitType
        {
            get { return UnitTypes.SensitivityUnit; }
        }

        /// <summary>
        /// The factor applied to a value in µV/cm: 70 µV/cm shows as 70 × 0.1 = 7 µV/mm.
        /// </summary>
        public override double Multiplier
        {
            get
            {
                switch (Unit)
                {
                    case SensitivityUnits.uVcm:
                        return 1d;
                    case SensitivityUnits.uVmm:
                        return 0.1d;
                    // Units other than µV/cm and µV/mm throw here, while UnitString returns an
                    // empty label for them.
                    default:
                        throw new NotImplementedException();
                }
            }
        }
    }
}
