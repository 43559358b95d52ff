/*
 * Converts a Visibility into a background brush for one-way bindings: Visible gives a transparent
 * brush, and anything else, including null or a non-Visibility value, gives null; ConvertBack
 * always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace ralvaTra.Signum.Controls.TraceControls
{
    using Brushes = System.Windows.Media.Brushes;
    class VisibilityToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = value as Visibility? ?? Visibility.Collapsed;

            if(visibility == Visibility.Visible)
            {
                // A transparent brush keeps the element hit-testable for mouse input, while a null
                // background does not.
                return Brushes.Transparent;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }        
    }
}
