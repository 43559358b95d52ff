using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Toolbox.Utils.Converters
{
    /// <summary>
    /// True when any bound value is true; values that are not bool (e.g. UnsetValue) count as false.
    /// </summary>
    public class BoolOrMultiConverter : IMultiValueConverter
    {
        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Any(v => v is bool && (bool)v);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True only when every bound value is true; values that are not bool count as false.
    /// </summary>
    public class BoolAndMultiConverter : IMultiValueConverter
    {
        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(v => v is bool && (bool)v);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
