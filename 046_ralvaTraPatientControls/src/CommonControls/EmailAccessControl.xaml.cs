/*
 * Hosts a user control whose only code-behind work is building its markup-defined content at
 * construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.CommonControls
{
    /// <summary>
    /// Interaction logic for EmailAccessControl.xaml
    /// </summary>
    public partial class EmailAccessControl : UserControl
    {
        public EmailAccessControl()
        {
            InitializeComponent();
        }
    }
}
