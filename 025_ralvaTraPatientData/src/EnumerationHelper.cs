/*
 * Maps a zero-based list position to an enum's numeric value, counting only members that are not
 * hidden by Browsable(false). GetBrowsableValues filters Enum.GetValues by that attribute.
 * ConvertIndexToEnumValue then sorts the remaining values numerically and picks one by position.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// A helper class to map index values from list boxes and radio buttons to corresponding 
    /// enumeration values depending on current implementation language and version.
    /// </summary>
    public static class EnumerationHelper
    {
        public static int ConvertIndexToEnumValue(Type enumeration, int index)
        {
            // Order is by numeric value, not declaration order: for GenderEnum (Female 0, Male 1,
            // Unknown 2), index 0 yields 0, Female. The int cast needs an enum whose underlying
            // type is int.
            var values = (from int value in (ICollection) GetBrowsableValues(enumeration) 
                          orderby value 
                          select value).ToArray();
            if (values == null || values.Length == 0)
                throw new ArgumentException(string.Format("Error in enumeration values, type {0}", enumeration));
            // With two browsable values, index 2 throws here; a negative index passes this check.
            if (index >= values.Length) 
                throw new OverflowException(
                    string.Format("Index out of bounds, enum {0} has {1} values, index is too large at {2}", 
                                  enumeration, values.Length, index));
            int enumValue;
            try
            {
                enumValue = (int) values.GetValue(index);
            }
            catch (Exception)
            {
                // GetValue throws for a negative index, so an index such as -1 comes back
                // unchanged.
                return index;
            }

            return enumValue;
        }

        // Return the browsable Enum values.
        public static Array GetBrowsableValues(Type enumeration)
        {
            Array values = Enum.GetValues(enumeration);
            var valueList = new ArrayList();
            foreach (Enum value in values)
            {
                FieldInfo fi = enumeration.GetField(value.ToString());
                if (null != fi)
                {
                    var attributes = (BrowsableAttribute[]) fi.GetCustomAttributes(typeof (BrowsableAttribute), true);
                    // A member with no BrowsableAttribute counts as browsable; only an explicit
                    // Browsable(false) drops it.
                    if (attributes.Length == 0 || attributes[0].Browsable)
                        valueList.Add(value);
                }
            }

            return valueList.ToArray();
        }
    }
}
