/*
 * Code-behind for a user control whose content comes entirely from its XAML; the constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.CommonControls
{
    /// <summary>
    /// Interaction logic for ShowProgressDialog.xaml
    /// </summary>
    public partial class ShowProgressDialog : System.Windows.Controls.UserControl
    {

        public ShowProgressDialog()
        {
            InitializeComponent();

        }

    }
}
