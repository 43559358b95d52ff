/*
 * Variant of the bar width converter that produces a GridLength: a true flag resets the width to
 * 60 pixels, otherwise the given width is used.
 */
using System;
using System.Windows;

namespace ralvaTra.Signum.Controls.TraceControls
{
  public class BarWidthResetConverter : BarWidthConverter
  {
    public override Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
    {
      if (values.Length == 2 && values[0] is double && values[1] is Boolean)
      {
        if ((bool)values[1])
        {
          return new GridLength(60);
        }
        return new GridLength((double)values[0]);
      }
      return DependencyProperty.UnsetValue;
    }
  }
}
