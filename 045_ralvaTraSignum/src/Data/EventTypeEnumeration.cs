/*
 * Wraps one name among an event type's enumerated values and converts between arrays of them and a
 * '|'-joined string or an inclusive integer range.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.Data
{
    public class EventTypeEnumeration : SignumDataBase
    {
        public const char EnumerationSeperator = '|';

        [DataMember]
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; _SendPropertyChanged("Name"); }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Splits on '|' and keeps empty segments: "a||b" yields three values with an empty middle
        /// name. Null or whitespace input yields an empty array.
        /// </summary>
        public static EventTypeEnumeration[] FromString(string enumerations)
        {
            if (!string.IsNullOrWhiteSpace(enumerations))
            {
                var enumers =
                    enumerations.Split(EnumerationSeperator).Select(s => new EventTypeEnumeration { Name = s });
                if (enumers.Count() > 0)
                {
                    return enumers.ToArray();
                }
            }
            return new EventTypeEnumeration[0];
        }

        /// <summary>
        /// The range is inclusive: min 1 and max 5 give "1" to "5". It requires max above min, so
        /// min equal to max yields an empty array rather than one value.
        /// </summary>
        public static EventTypeEnumeration[] FromNumerical(int min, int max)
        {
            if (max > min)
            {
                IEnumerable<EventTypeEnumeration> enumers =
                    Enumerable.Range(min, max - min + 1).Select(s => new EventTypeEnumeration { Name = s.ToString() });
                if (enumers.Count() > 0)
                {
                    return enumers.ToArray();
                }
            }
            return new EventTypeEnumeration[0];
        }

        /// <summary>
        /// Null input gives an empty string; otherwise the names go to the Toolbox ToString
        /// extension with '|' as the separator.
        /// </summary>
        public static string ToString( IEnumerable<EventTypeEnumeration> enumerations)
        {
            if (enumerations == null)
            {
                return string.Empty;
            }
            var numers = enumerations.Select(e => e.Name);
            if (numers.Count() > 0)
            {
                return numers.ToArray().ToString(EnumerationSeperator);
            }
            return string.Empty;
        }
    }
}
