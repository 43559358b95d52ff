/*
 * Maps a TimelinePositions value to 1 when it is null or None and to 3 for any other position.
 * Converting back is not supported.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.TraceControls
{
    internal class OverviewPositionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null is tested before the unboxing cast, which would throw on null; a boxed value of
            // another type throws at the cast.
            if (value == null || (TimelinePositions)value == TimelinePositions.None)
            {
                return 1;
            }

            return 3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings work; writing back throws.
            throw new NotSupportedException();
        }
    }
}
