/*
 * Code-behind for AddOtherSensorView. When an AutoCompleteBox loses keyboard focus, its handler
 * turns empty text into null, so a cleared box passes null rather than an empty string to whatever
 * its Text is bound to.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Extensions;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.OtherSensorsEditor
{
    /// <summary>
    /// Interaction logic for AddOtherSensorView.xaml
    /// </summary>
    public partial class AddOtherSensorView : UserControl
    {
        #region Constructors

        public AddOtherSensorView()
        {
            InitializeComponent();
        }

        #endregion

        #region EventHandlers

        private void _AutoCompleteBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteBox autoCompleteBox = sender as AutoCompleteBox;
            if (autoCompleteBox.Text == string.Empty)
            {
                autoCompleteBox.Text = null;
            }

        }
        #endregion
    }
}
