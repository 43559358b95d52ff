/*
 * Holds one visit and shows its permissions as an array and as a comma-joined list of user-group
 * names. Setting Visit replaces the array, whose setter raises notices for both; ReloadPermissions
 * refetches the visit through that same setter.
 */
using System;
using System.Linq;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// The user-group permissions of one visit.
    /// </summary>
    public class PermissionViewModel : PatientViewModelBase
    {
        /// <summary>
        /// Passing true sets _IsSubViewModel in the base.
        /// </summary>
        public PermissionViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
        }

        private Visit _visit;
        public Visit Visit
        {
            get { return _visit; }
            set
            {
                _visit = value;
                _SendPropertyChanged("Visit");
                // A null visit or permission collection gives an empty array, so
                // PermissionsDescription never enumerates null.
                VisitPermissions = value?.VisitPermissions?.ToArray() ?? new VisitPermission[0];
            }
        }

        private VisitPermission[] _visitPermissions = new VisitPermission[0];
        public VisitPermission[] VisitPermissions
        {
            get { return _visitPermissions; }
            set
            {
                _visitPermissions = value;
                _SendPropertyChanged("VisitPermissions");
                // PermissionsDescription is derived from this array, so its notice is raised here.
                _SendPropertyChanged("PermissionsDescription");
            }
        }

        /// <summary>
        /// The names of the user groups with access, for display.
        /// </summary>
        public string PermissionsDescription
        {
            get
            {
                // Permissions whose group id matches nothing in State.UserGroups are dropped; two
                // permissions with one unmatched give one name.
                return string.Join(", ", VisitPermissions
                    .Select(p => State.UserGroups.FirstOrDefault(g => g.UserGroupId == p.UserGroupId)?.GroupName)
                    .Where(n => n != null));
            }
        }

        /// <summary>
        /// Reads the visit and its permissions again from the server.
        /// </summary>
        public void ReloadPermissions()
        {
            if (Visit == null || Visit.VisitId == Guid.Empty)
                return;
            try
            {
                Visit = _PatientDataSource.GetVisit(Visit.VisitId, null);
            }
            catch (Exception e)
            {
                // Failures go to the shared State.Error instead of propagating.
                Error = e;
            }
        }
    }
}
