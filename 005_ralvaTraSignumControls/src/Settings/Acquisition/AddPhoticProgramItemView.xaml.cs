/*
 * Code-behind for the view that adds a photic program item; it loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.Controls.Settings.Acquisition
{
	/// <summary>
	/// Interaction logic for AddPhoticProgramItemView.xaml
	/// </summary>
	public partial class AddPhoticProgramItemView : UserControl
	{
		public AddPhoticProgramItemView()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Moves keyboard focus to the frequency box PART_FrequenceyTextBox, which is declared in
        /// the XAML, so the next value can be typed at once.
        /// </summary>
        private void _OnAddButtonClicked()
        {
            PART_FrequenceyTextBox.Focus();
        }
	}
}
