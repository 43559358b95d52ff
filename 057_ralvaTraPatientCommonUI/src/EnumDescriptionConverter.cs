using System;
using System.Globalization;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace ralvaTra.Patient.CommonUI
{
    /// <summary>
    /// Converts enumeration to string.
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        #region Public Methods

        /// <summary>
        /// Converts enumeration to string.
        /// </summary>
        /// <param name="value">Enumeration we are trying to convert.</param>
        /// <param name="targetType">Enumeration type.</param>
        /// <param name="parameter">Converter parameter (not used).</param>
        /// <param name="culture">Culture info (not used).</param>
        /// <returns>Converted value or DependencyProperty.UnsetValue if value is null.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null yields UnsetValue, so the binding falls back to its FallbackValue instead of
            // showing text.
            if (value == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // Any non-null value that is not an enum throws InvalidCastException here.
            return GetDescription((System.Enum)value);
        }

        /// <summary>
        /// Converts string to enumeration.
        /// </summary>
        /// <param name="value">String we are trying to convert.</param>
        /// <param name="targetType">Enumeration type we are trying to convert string toValue.</param>
        /// <param name="parameter">Converter parameter (not used).</param>
        /// <param name="culture">Culture info (not used).</param>
        /// <returns>Converted enumeration value, or the value itself if it is not a string.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = value as string;
            if (s == null)
            {
                return value;
            }

            // The generic method is invoked through reflection because the enum type is only known
            // at run time. Any exception it throws, including a non-enum target type or an unknown
            // text, arrives wrapped in TargetInvocationException.
            return GetType().GetMethod("GetValueFromDescription")
                            .MakeGenericMethod(targetType)
                            .Invoke(this, new object[] { s });
        }

        /// <summary>
        /// Gets enumeration description attribute value or ToString value of the enumeration value.
        /// </summary>
        /// <param name="en">Enumeration which desription we are searching for.</param>
        /// <returns>Description if it is found, else ToString value.</returns>
        public static string GetDescription(System.Enum en)
        {
            // For a flags combination ToString gives a comma-separated list that names no single
            // member, so no member is found and that list text is returned.
            MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                {
                    // Only the first DescriptionAttribute is used, and inherited ones are not
                    // looked at.
                    return ((System.ComponentModel.DescriptionAttribute)attrs[0]).Description;
                }
            }

            return en.ToString();
        }

        /// <summary>
        /// Gets value from enumeration type that matches first description that occures.
        /// Warning: Method is case sensitive.
        /// </summary>
        /// <typeparam name="T">An enumeration type.</typeparam>
        /// <param name="description">Enumeration description value.</param>
        /// <returns>Enumeration value that matches description.</returns>
        public static T GetValueFromDescription<T>(string description)
        {
            var type = typeof(T);
            if (!type.IsEnum)
            {
                throw new System.InvalidOperationException();
            }

            // Fields are tried in declaration order and the first match wins. A field that has a
            // description is matched only by that description, never by its name. The comparison
            // is ordinal and case sensitive.
            foreach (var field in type.GetFields())
            {
                var attribute = System.Attribute.GetCustomAttribute(field,
                    typeof(DescriptionAttribute)) as DescriptionAttribute;

                if (attribute != null)
                {
                    if (attribute.Description == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }
                else
                {
                    if (field.Name == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }
            }

            // The text that was not found is passed as the parameter name of the exception.
            throw new System.ArgumentException("Not found.", description);
        }
        #endregion // Public Methods
    }
}
