/*
 * Lets an administrator pick a site, edit its LDAP domain name and connection string, save them,
 * and synchronize the site's users from LDAP. Choosing a site copies its stored values into the
 * editable DomainName and DomainConnString fields. Save writes those fields back onto the Site,
 * persists it through the patient data source and asks the shared state to reload sites; that
 * reload comes back through _StaticDataRefreshed and repopulates SitesViewSource. Sync is enabled
 * only while the edited fields match the values the selected site holds, so edits must be saved
 * before users can be synchronized.
 */
using System;
using System.Linq;
using System.Windows.Data;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using RefreshHint = ralvaTra.Patient.ViewModels.RefreshHint;

namespace ralvaTra.Patient.ViewModels.Admin
{
    public class SiteViewModel : PatientViewModelBase
    {
        private Site _selectedSite;
        private string _domainName;
        private string _domainConnString;

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }
        public Command SyncCommand { get; }

        public CollectionViewSource SitesViewSource { get; protected set; }

        public SiteViewModel(IPatientData source, PatientStateManager state) : base(source, state)
        {
            CancelCommand = new Command(_CanCancel, _ExecuteCancel);
            SaveCommand = new Command(_CanSave, _ExecuteSave);
            SyncCommand = new Command(_CanSync, _ExecuteSync);

            // Has no source until a site refresh reaches _StaticDataRefreshed.
            SitesViewSource = new CollectionViewSource();
        }

        public Site SelectedSite
        {
            get => _selectedSite;
            set
            {
                _selectedSite = value;
                // A null selection, as set by Cancel, blanks both edit fields.
                if (value != null)
                {
                    DomainName = _selectedSite.DomainName;
                    DomainConnString = _selectedSite.DomainConnectionString;
                }
                else
                {
                    DomainName = string.Empty;
                    DomainConnString = string.Empty;
                }

                _SendPropertyChanged("SelectedSite");
            }
        }

        public string DomainName
        {
            get => _domainName;
            set
            {
                _domainName = value;
                _SendPropertyChanged("DomainName");
            }
        }

        public string DomainConnString
        {
            get => _domainConnString;
            set
            {
                _domainConnString = value;
                _SendPropertyChanged("DomainConnString");
            }
        }

        private void _ExecuteCancel()
        {
            SelectedSite = null;
        }

        private bool _CanCancel()
        {
            return true;
        }

        private bool _CanSave()
        {
            // Trimming makes whitespace-only input count as empty; for example, a DomainName of
            // three spaces trims to an empty string and disables Save.
            return SelectedSite != null &&
                   !string.IsNullOrEmpty(DomainName?.Trim()) &&
                   !string.IsNullOrEmpty(DomainConnString?.Trim());
        }

        private void _ExecuteSave()
        {
            try
            {
                using (new WaitCursor())
                {
                    // The edited values are copied onto the selected Site before UpdateSite runs.
                    // If the update throws, that Site object still carries the edits while the
                    // error goes to State.Error.
                    SelectedSite.DomainName = DomainName;
                    SelectedSite.DomainConnectionString = DomainConnString;
                    _PatientDataSource.UpdateSite(SelectedSite);
                }

                // Reloading the sites triggers _StaticDataRefreshed with RefreshSites, which
                // reassigns SitesViewSource.Source; after a successful save the stored values
                // match the edits, so Sync becomes enabled.
                State.RefreshStaticData(RefreshHint.RefreshSites);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                State.Error = ex;
            }
        }

        private bool _CanSync()
        {
            // Comparing the edit fields against the Site's stored values keeps Sync disabled while
            // there are unsaved edits. string.Equals compares ordinally and case-sensitively, so
            // changing only the letter case of the domain name is enough to disable it.
            return SelectedSite != null
                   && !string.IsNullOrWhiteSpace(_domainName)
                   && !string.IsNullOrWhiteSpace(_domainConnString)
                   && string.Equals(_domainName, SelectedSite.DomainName)
                   && string.Equals(_domainConnString, SelectedSite.DomainConnectionString);
        }

        private void _ExecuteSync()
        {
            try
            {
                var ldapLoginViewModel = new LdapLoginViewModel();

                // The credentials are typed into the login dialog that is bound to
                // ldapLoginViewModel. Synchronization runs only when the dialog result is true;
                // any other result ends the command without changes.
                if ((bool)_GetService<IDialogService>()
                        .ShowTransparentDialog("ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls.LdapLogin",
                            "ralvaTra.Patient.Controls.Extended", ldapLoginViewModel))
                {
                    // Errors from the synchronization, the user refresh or the report are shown in
                    // a message box here. Errors outside this block, such as from showing the
                    // login dialog, go to State.Error.
                    try
                    {
                        System.Collections.Generic.List<LdapSyncItemResult> syncResult;
                        using (new WaitCursor())
                        {
                            // ToList materializes the results inside the wait-cursor scope and
                            // produces the List that the report view model takes.
                            syncResult = _PatientDataSource.SynchronizeLdapUsers(SelectedSite.SiteId, ldapLoginViewModel.UserName, ldapLoginViewModel.Password).ToList();
                        }

                        State.RefreshStaticData(RefreshHint.RefreshUsers);

                        _ShowSynchronizationReport(syncResult);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                        _GetService<IMessageBoxService>()
                            .ShowErrorMessage(Strings.ErrorString, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                State.Error = ex;
            }
        }

        private void _ShowSynchronizationReport(System.Collections.Generic.List<LdapSyncItemResult> syncResult)
        {
            // The report dialog is shown without checking its result.
            var vm = new LdapSyncReportViewModel(syncResult);
            _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls.LdapSyncReport",
                "ralvaTra.Patient.Controls.Extended", vm);
        }

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // RefreshHint is tested as a bit flag, so a combined hint such as RefreshSites |
            // RefreshUsers still rebinds the sites, while RefreshUsers alone does not.
            if ((hint & RefreshHint.RefreshSites) == RefreshHint.RefreshSites)
            {
                _DispatcherInvoke(() =>
                {
                    SitesViewSource.Source = State.Sites;
                });
            }
        }
    }
}
