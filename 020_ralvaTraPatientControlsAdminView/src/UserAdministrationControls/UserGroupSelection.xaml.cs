/*
 * Code-behind for a user group selection view that reports each apply click to subscribers through
 * the Close event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls
{
    /// <summary>
    /// Interaction logic for UserGroupSelection.xaml
    /// </summary>
    public partial class UserGroupSelection : UserControl
    {
        public UserGroupSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised on every apply click; the control does not close or hide itself.
        /// </summary>
        public event Action Close;

        private void _ApplyClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
