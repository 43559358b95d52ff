/*
 * Adds up heights from bound values taken in pairs, a double and then its Visibility, counting a
 * height only when it is Visible. The result is raised to the parameter's number if that is
 * larger.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace ralvaTra.Signum.Controls.Overviews
{
  public class AddHeightsConverter : IMultiValueConverter
  {
    public object Convert( object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture )
    {
      double result = 0;
      for ( int i = 0; i < values.Length; i += 2 )
      {
        if ( values[i] is double && values[i + 1] is Visibility && (Visibility)values[i + 1] == Visibility.Visible )
        {
          result += (double)values[i];
        }
      }
      double min = 0;
      // A null or non-numeric parameter leaves min at 0. For example, "25" with visible heights of
      // 20 returns 25.
      double.TryParse( parameter?.ToString(), out min );
      return Math.Max( min, result );
    }

    public object[] ConvertBack( object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture )
    {
      throw new NotImplementedException();
    }
  }
}
