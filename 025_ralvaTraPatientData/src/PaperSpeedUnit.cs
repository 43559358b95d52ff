/*
 * A paper speed unit, either mm/sec or cm/sec, that supplies the display string, unit type id and
 * conversion multiplier required by AUnit, and reports each unit change through the base class's
 * property-changed call.
 */
using System;
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    [DataContract()]
    public class PaperspeedUnit : AUnit
    {
        /// <summary>
        /// Only the enum is a data member; UnitString and Multiplier are derived from it.
        /// </summary>
        [DataMember()]
        PaperspeedUnits _unit;

        public override string ToString()
        {
            return UnitString;
        }

        public PaperspeedUnit()
        {
            // Takes the user's default paper speed unit.
            Unit = DefaultUserSetting.PaperspeedUnit;
        }

        public PaperspeedUnit(PaperspeedUnits unitType)
        {
            Unit = unitType;
            // Only this constructor calls _RaiseUnitStringOnConfigChange, passing the
            // PaperspeedUnit config property.
            _RaiseUnitStringOnConfigChange(UserConfigPropertiesChanged.PaperspeedUnit);
        }

        public PaperspeedUnits Unit
        {
            get { return _unit; }
            set
            {
                var old = _unit;
                _unit = value;
                // The old value goes along with the notification, which is sent even when the new
                // unit equals the old one.
                _SendPropertyChanged("Unit", old);
            }
        }

        public override string UnitString
        {
            get
            {
                switch (Unit)
                {
                    case PaperspeedUnits.mmsec:
                        return Localization.Strings.MmSecString;
                    case PaperspeedUnits.cmsec:
                        return Localization.Strings.CmSecString;
                    default:
                        return String.Empty;
                }
            }
        }

        public override Guid UnitType
        {
            get { return UnitTypes.PaperspeedUnit; }
        }

        /// <summary>
        /// Factor relative to mm/sec: 30 mm/sec times 0.1 gives 3 cm/sec. Unknown enum values throw
        /// here, while UnitString returns an empty string for them.
        /// </summary>
        public override double Multiplier
        {
            get
            {
                switch (Unit)
                {
                    case PaperspeedUnits.mmsec:
                        return 1d;
                    case PaperspeedUnits.cmsec:
                        return 0.1d;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
    }
}
