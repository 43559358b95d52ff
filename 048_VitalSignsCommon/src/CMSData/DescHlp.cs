/*
 * Returns the text of the DescriptionAttribute on an enum value's field, found by reflection, or
 * an empty string when there is no such field or attribute.
 */
using System.Reflection;
using System.ComponentModel;

namespace CMSData
{
    public class DescHlp
    {
        public static string GetDescription(object enumValue)
        {
            FieldInfo fi = enumValue.GetType().GetField(enumValue.ToString());
            if (null != fi)
            {
                object[] attr = fi.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attr != null && attr.Length > 0)
                {
                    return ((DescriptionAttribute)attr[0]).Description;
                }
            }
            return ("");
        }
    }
}
