/*
 * Code-behind for the LDAP sync report view that closes its window when the view model asks.
 * Whenever the DataContext becomes an LdapSyncReportViewModel, the control subscribes to that
 * model's CloseDialogEvent, and raising the event closes the parent Window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels.Admin;

namespace ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls
{
    /// <summary>
    /// Interaction logic for LdapSyncReport.xaml
    /// </summary>
    public partial class LdapSyncReport : UserControl
    {
        #region Constructors

        public LdapSyncReport()
        {
            InitializeComponent();

            DataContextChanged += _OnDataContextChanged;
        }

        #endregion

        #region Methods

        private void _OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is LdapSyncReportViewModel)    
            {
                var viewModel = (DataContext as LdapSyncReportViewModel);
                viewModel.CloseDialogEvent += _OnCloseDialogEvent;
            }
        }

        private void _OnCloseDialogEvent(object sender, EventArgs e)
        {
            // Only a Window that is the control's direct parent gets closed; if the control sits
            // in any other container, the event does nothing.
            var window = Parent as Window;
            if (window != null)
                window.Close();
        }

        #endregion
    }
}
