using System;
using System.Globalization;

namespace Toolbox.Utils
{
    // These values determine the values provided to clients when initializing their databases.
    // For some values it is the default constructor for the class which has the initial values
    //
    // Constructing a class is not a viable option for static class variables because node.js requires
    // static data as seperate variables

    public static class DefaultUserSetting
    {
        public static double PagingSpeed = 30;          // mm/sec
        /// <summary>
        /// Always true and read-only, whereas PagingSpeed is a writable static field.
        /// </summary>
        public static bool UseWord { get { return true; } }

        // if value is changed, need to update Reader.ControlWither.Control.cs
        public static Guid ReaderPerspectiveId = new Guid("2a803dca-547c-4889-8327-bc61d042c1bc");
        /// <summary>
        /// These properties are evaluated on every read, so they follow the culture current at that
        /// moment.
        /// </summary>
        public static PaperspeedUnits PaperspeedUnit
        {
            get
            {
                // Only LCID 1033 (en-US) gets the US units. Every other culture, other English
                // ones included, gets the default.
                switch(CultureInfo.CurrentCulture.LCID)
                {
                    case 1033: // USA
                        return PaperspeedUnits.cmsec;
                    default:
                        return PaperspeedUnits.mmsec;
                }
            }
        }

        public static SensitivityUnits SensitivityUnit
        {
            get
            {
                switch(CultureInfo.CurrentCulture.LCID)
                {
                    case 1033: // USA
                        return SensitivityUnits.uVmm;
                    default:
                        return SensitivityUnits.uVcm;
                }
            }
        }

        public static double NotchFrequency
        {
            get
            {
                // 60 for en-US and 50 elsewhere, matching the mains frequency the notch filter
                // removes.
                return (CultureInfo.CurrentCulture.LCID == 1033) ? 60 : 50;
            }
        }

        public static TimelinePositions TimeLinePosition
        {
            get
            {
                return TimelinePositions.Top;
            }
        }
    }
}
