/*
 * Code-behind for the photic program editing user control; construction only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.Controls.Settings.Acquisition
{
	/// <summary>
	/// Interaction logic for EditPhoticProgramView.xaml
	/// </summary>
    public partial class EditPhoticProgramView : UserControl
    {
        public EditPhoticProgramView()
        {
            InitializeComponent();
        }
    }
}
