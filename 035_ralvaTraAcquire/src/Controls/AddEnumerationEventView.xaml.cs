/*
 * Dialog content that closes its hosting window with a true or false dialog result, and copies the
 * chosen combo box entry onto the EventMarker in its DataContext as a number or as text.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.Data;

namespace ralvaTra.Acquire.Controls
{
    /// <summary>
    /// Interaktionslogik für AddEnumerationEventView.xaml
    /// </summary>
    public partial class AddEnumerationEventView : UserControl
    {
        public AddEnumerationEventView()
        {
            InitializeComponent();
        }

        private void _OnOK(object sender, RoutedEventArgs e)
        {
            var window = Parent as Window;

            // Setting DialogResult before Close lets the code that showed the window modally read
            // the outcome.
            window.DialogResult = true;
            window.Close();
        }

        private void _OnClose(object sender, RoutedEventArgs e)
        {
            var window = Parent as Window;

            window.DialogResult = false;
            window.Close();
        }

        private void EnumerationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string val = (sender as ComboBox).SelectedItem.ToString();
            EventMarker mark = this.DataContext as EventMarker;
            // For NumericalType below 3 the entry is parsed as a double, and text that does not
            // parse leaves NumericalValue unchanged.
            if (mark.EventType.NumericalType < 3)
            {
                double data;
                if (double.TryParse(val, out data))
                {
                    mark.NumericalValue = data;
                }
            }
            else
            {
                mark.EnumerationValue = val;
            }
        }
    }
}
