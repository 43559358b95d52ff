/*
 * Turns millisecond or second counts into clock-style or unit-labelled strings. Each method
 * divides the whole input into hours, total minutes and total seconds, then subtracts the larger
 * unit to get each remainder. Fractions are truncated, never rounded, and hours are not wrapped at
 * 24.
 */
namespace WiBNAccess
{
    public class MilliSecUtils
    {
        /// <summary>
        /// Example: 3723456.9 ms casts to 3723456, giving hours 1, mins 62-60=2 and secs
        /// 3723-3720=3, so the result is "01:02:03".
        /// </summary>
        public static string FormatMsToSecs(double msDouble)
        {
            string str;
            int ms = (int)msDouble;
            int hours, mins, secs;
            hours = ms / 3600000;
            mins  = ms / 60000;
            secs  = ms / 1000;
            secs = secs - (mins * 60);
            mins = mins - (hours * 60);
            str = string.Format("{0}:{1}:{2}",
                hours.ToString("00"),
                mins.ToString("00"),
                secs.ToString("00"));
            return str;
        }

        public static string FormatSecsToSecs(int secsIn)
        {
            return FormatSecsToSecs((uint)secsIn);
        }

        /// <summary>
        /// Hours are printed without padding, so 3723 gives "1:02:03".
        /// </summary>
        public static string FormatSecsToSecs(uint secsIn)
        {
            string str;
            uint hours, mins, secs;
            hours = secsIn / 3600;
            mins = secsIn / 60;
            secs = secsIn;            
            secs = secs - (mins * 60);
            mins = mins - (hours * 60);
            str = string.Format("{0}:{1}:{2}",
                hours,
                mins.ToString("00"),
                secs.ToString("00"));
            return str;
        }

        /// <summary>
        /// Seconds are dropped, not rounded, so 3659 gives "1:00".
        /// </summary>
        public static string FormatSecsToMins(uint secsIn)
        {
            string str;           
            uint hours, mins;
            hours = secsIn / 3600;
            mins = secsIn / 60;
            mins = mins - (hours * 60);
            str = string.Format("{0}:{1}",
                hours,
                mins.ToString("00"));
            return str;
        }


        /// <summary>
        /// Only the milliseconds are padded, so 3723456 gives "1:2:3.456".
        /// </summary>
        public static string FormatMsToMilliSecs(double msDouble)
        {
            string str;
            int ms = (int)msDouble;
            int hours, mins, secs, millis;
            hours = ms / 3600000;
            mins  = ms / 60000;
            secs  = ms / 1000;
            millis = ms;
            millis = millis - (secs * 1000);
            secs = secs - (mins * 60);
            mins = mins - (hours * 60);
            str = string.Format("{0}:{1}:{2}.{3}", 
                hours, 
                mins, 
                secs,
                millis.ToString("000"));
            return str;
        }

        /// <summary>
        /// Leading zero units are left out, but a nonzero hour always brings the minutes. So 65
        /// gives "1 m 5 s" and 3600 gives "1 h 0 m 0 s".
        /// </summary>
        public static string FormatSecsToNumHMS(uint secsIn)
        {
            uint hours, mins, secs;
            string s = "";
            hours = secsIn / 3600;
            mins = secsIn / 60;
            secs = secsIn;
            secs = secs - (mins * 60);
            mins = mins - (hours * 60);
            if (hours > 0)
                s += string.Format("{0} h ", hours);
            if ((hours > 0) || (mins > 0))
                s += string.Format("{0} m ", mins);           
            s += string.Format("{0} s", secs);            
            return s;
        }

        /// <summary>
        /// Example: 1500 to 4250 is a span of 2750, which gives "2.750".
        /// </summary>
        public static string GetTimeSpanStr(int msStart, int msEnd)
        {
            int ms = msEnd - msStart;
            int secs;
            secs = ms / 1000;
            ms = ms - (secs * 1000);
            return string.Format("{0}.{1}", secs, ms.ToString("000"));
            
        }

    }
}
