/*
 * Builds a display list for an enum type: values whose field is marked non-browsable are dropped,
 * and each other value becomes its localized description, its raw description, or the enum value
 * itself.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using Toolbox.Utils;

namespace ralvaTra.Patient.CommonUI
{
    /// <summary>
    /// Manages enumeration utilities and also provides an enumeration helper.
    /// </summary>
    public class EnumerationManager
    {
        public static Array GetLocalizedDescriptions(Type enumeration)
        {
            Array enumValues = Enum.GetValues(enumeration);
            ArrayList descriptions = new ArrayList();
            foreach (Enum enumValue in enumValues)
            {
                FieldInfo field = enumeration.GetField(enumValue.ToString());
                if (null != field)
                {
                    BrowsableAttribute[] attributes = field.GetCustomAttributes(typeof(BrowsableAttribute), true) as BrowsableAttribute[];
                    // A field without BrowsableAttribute counts as browsable; only the first
                    // attribute found is checked.
                    if (attributes.Length == 0 || attributes[0].Browsable)
                    {
                        DescriptionAttribute[] descAttributes = field.GetCustomAttributes(typeof(DescriptionAttribute), true) as DescriptionAttribute[];
                        if (descAttributes.Length > 0)
                        {
                            string descLoc = StringLoader.LoadString(descAttributes[0].Description);
                            // The text returned by StringLoader.LoadString is used unless it is
                            // null or empty, in which case the raw Description text is used.
                            string desc = !string.IsNullOrEmpty(descLoc) ? descLoc : descAttributes[0].Description;
                            descriptions.Add(desc);
                        }
                        else
                        {
                            // Adds the enum value itself, not a string, so the result can mix
                            // strings and enum values.
                            descriptions.Add(enumValue);
                        }
                    }
                }
            }
            return descriptions.ToArray();
        }
    }
}
