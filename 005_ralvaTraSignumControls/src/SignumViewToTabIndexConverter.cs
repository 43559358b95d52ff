using System;
using System.Windows.Data;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls
{
    /// <summary>
    /// SignumStateManager.CurrentView to and from the tab index of ReviewingView, whose tabs stand
    /// in the order of SignumView (Trace, Demographics, Settings, Print). Views without a tab there
    /// (AmplifierSetup, NoView) show the trace tab.
    /// </summary>
    public class SignumViewToTabIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int index = (int)(SignumView)value;
            return index <= (int)SignumView.Print ? index : (int)SignumView.Trace;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // -1 (no tab selected) leaves the view as it is.
            int index = (int)value;
            return index < 0 ? Binding.DoNothing : (SignumView)index;
        }
    }
}
