/*
 * Two-way converter between TimelinePositions and bool: null or None reads as false, and any other
 * position reads as true.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.TraceControls
{
    internal class OverviewPositionToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || (TimelinePositions)value == TimelinePositions.None)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back, false or null gives None and true gives Overview, so a position
            // other than Overview does not survive a round trip.
            if (value == null || !(bool)value)
            {
                return TimelinePositions.None;
            }

            return TimelinePositions.Overview;
        }
    }
}
