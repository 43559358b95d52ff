namespace ralvaTra.Signum.Controls.Settings.MontageGroup.SensorEditor
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for AddSensorView.xaml
    /// </summary>
    public partial class AddSensorView : UserControl
    {
        public AddSensorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This kind of handlers is used due to bug with autocompletebox, which does not clean
        /// text entered in it automaticly, until you press enter. (Autocomplete problem)
        /// </summary>
        /// <param name="sender">object which triggered event.</param>
        /// <param name="e">arguments of event.</param>
        private void _AutoCompleteBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteBox autocompletebox = sender as AutoCompleteBox;
            // Only an empty entry is replaced with null; any other text stays as typed. The cast
            // expects the handler to be attached to an AutoCompleteBox.
            if (autocompletebox.Text == string.Empty)
            {
                autocompletebox.Text = null;
            }
        }

    }
}
