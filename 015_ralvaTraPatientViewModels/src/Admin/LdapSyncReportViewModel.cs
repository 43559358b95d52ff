/*
 * Shows a list of LDAP synchronization results in a report dialog by wrapping the list in a
 * CollectionViewSource. Its close command is always enabled and raises CloseDialogEvent so that
 * the owner of the dialog can close it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using ralvaTra.Patient.Data;
using Toolbox.Utils;


namespace ralvaTra.Patient.ViewModels.Admin
{
    public class LdapSyncReportViewModel
    {
        public event EventHandler<EventArgs> CloseDialogEvent;
        public Command CloseCommand { get; set; }
        public CollectionViewSource LdapSyncReportViewSource { get; protected set; }

        public LdapSyncReportViewModel(List<LdapSyncItemResult> entryList)
        {
            CloseCommand = new Command(_CanClose, _ExecuteClose);

            LdapSyncReportViewSource = new CollectionViewSource();
            LdapSyncReportViewSource.Source = entryList;
            // The null-conditional call skips the refresh when no view has been created for the
            // source yet.
            LdapSyncReportViewSource.View?.Refresh();
        }

        private bool _CanClose()
        {
            return true;
        }

        private void _ExecuteClose()
        {
            // Raised with null event arguments; nothing happens when no handler is attached.
            CloseDialogEvent?.Invoke(this, null);
        }
    }
}
