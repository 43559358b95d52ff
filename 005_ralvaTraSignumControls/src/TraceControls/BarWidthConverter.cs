/*
 * Multi-value converter that yields a bar width of 0 when its flag is true, and the given width
 * otherwise.
 */
using System;
using System.Windows;

namespace ralvaTra.Signum.Controls.TraceControls
{
  public class BarWidthConverter : System.Windows.Data.IMultiValueConverter
  {
    public virtual Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
    {
      // Expects exactly a double followed by a bool; any other input returns UnsetValue.
      if (values.Length == 2 && values[0] is double && values[1] is Boolean)
      {
        if ((bool)values[1])
        {
          return 0.0;
        }
        return (double)values[0];
      }
      return DependencyProperty.UnsetValue;
    }

    public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
