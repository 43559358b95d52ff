/*
 * Shows one selectable entry per user group for the selected user, and each entry reads and writes
 * that user's UserGroups collection directly. Changing SelectedUser rebuilds the entries on the
 * dispatcher, sorted by name, resets the filter text and rebinds the view. Entries report
 * selection changes, which the model re-raises as SelectedUserGroupNames. When a monitoring group
 * is about to be added, the model deselects every monitoring entry first, so only the new one
 * remains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Text;
using System.Windows.Data;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels.Admin
{
    public class UserGroupSelectionViewModel : PatientViewModelBase
    {
        private User _selectedUser;
        private string _filterText;

        /// <summary>
        /// Created on the dispatcher in the constructor, sorted by GroupName and filtered by
        /// FilterText. It has no source until _RefreshGroups runs.
        /// </summary>
        public CollectionViewSource GroupSelectionViewSource { get; protected set; }

        public UserGroupSelectionViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
            _DispatcherInvoke(() =>
                    {
                        GroupSelectionViewSource = new CollectionViewSource();
                        GroupSelectionViewSource.SortDescriptions.Add(new SortDescription("GroupName", ListSortDirection.Ascending));
                        GroupSelectionViewSource.Filter += _OnFilterGroupSelection;
                    });
        }

        public User SelectedUser
        {
            get
            {
                return _selectedUser;
            }
            set
            {
                // The groups are rebuilt only when a different user instance is assigned.
                if (_selectedUser != value)
                {
                    _selectedUser = value;
                    _SendPropertyChanged("SelectedUser");
                    _RefreshGroups();
                }
            }
        }

        private void _SelectedUserPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserGroupIds")
            {
                _RefreshGroups();
            }
        }

        /// <summary>
        /// Builds one entry per group in State.UserGroups and subscribes to each. With no user,
        /// GroupSelections becomes null and SelectedUserGroupNames reads as "". The filter is
        /// cleared before the new source is bound. Failures are logged and not rethrown.
        /// </summary>
        private void _RefreshGroups()
        {
            _DispatcherInvoke(() =>
            {
                try 
                {
					if(SelectedUser == null) 
                    {
						GroupSelections = null;
					}
                    else
                    {
                        var groups = new List<GroupSelection>();
                        foreach (var userGroup in State.UserGroups)
                        {
                            var group = new GroupSelection(SelectedUser, userGroup);
                            groups.Add(group);
                            group.PropertyChanged += _PropertyChanged;
                        }

                        GroupSelections = groups
                            .OrderBy(g => g.GroupName)
                            .ToArray();
                    }

                    _SendPropertyChanged("SelectedUserGroupNames");
                    FilterText = "";
                    GroupSelectionViewSource.Source = GroupSelections;
                    GroupSelectionViewSource.View?.Refresh();
                }
                catch (Exception ex)
                {
                    _logger.Error("_RefreshGroups failed.", ex);
                }
            });


        }

        private void _PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Selected")
            {
                _SendPropertyChanged("SelectedUserGroupNames");
            }

            // A monitoring entry raises this before it adds itself. Deselecting every monitoring
            // entry, which is a harmless no-op for the new one, leaves at most one monitoring
            // group after the add.
            if (e.PropertyName == "IsMonitoring")
            {
                foreach (var group in GroupSelections)
                {
                    if (group.IsMonitoring)
                    {
                        group.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// An empty filter accepts every entry. Otherwise the match is case-insensitive, so "lab"
        /// matches "Cardiology Lab". Errors are logged only.
        /// </summary>
        private void _OnFilterGroupSelection(object sender, FilterEventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty(FilterText))
                {
                    e.Accepted = true;
                    return;
                }

                var filter = FilterText.ToLower();
                e.Accepted = (e.Item as GroupSelection).GroupName.ToLower()
                                .Contains(filter);
            }
            catch (Exception ex)
            {
                _logger.Error("_OnFilterGroupSelection failed.", ex);
            }
        }

        public string FilterText
        {
            get { return _filterText; }
            set
            {
                if (_filterText != value)
                {
                    _filterText = value;
                    _SendPropertyChanged("FilterText");
                    // View is null until a source has been bound, hence the null-conditional
                    // refresh.
                    GroupSelectionViewSource.View?.Refresh();
                }
            }
        }

        /// <summary>
        /// Joins the trimmed names of selected entries with ", " in their sorted order, for example
        /// "Admins, Nurses".
        /// </summary>
        public string SelectedUserGroupNames
        {
            get
            {
                if (GroupSelections == null)
                    return "";

                var names = new StringBuilder();
                foreach (var group in GroupSelections)
                {
                    if (group.Selected)
                    {
                        if (names.Length > 0)
                        {
                            names.Append(", ");
                        }

                        names.Append(group.GroupName.Trim());
                    }
                }

                return names.ToString();
            }
        }

        /// <summary>
        /// Does nothing on purpose, so updated user groups appear only when the next user change
        /// triggers a rebuild.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
        }

        public GroupSelection[] GroupSelections { get; private set; }

        public class GroupSelection : INotifyPropertyChanged
        {
            private User _currentUser;
            private UserGroup _userGroup;

            /// <summary>
            /// Gives the user an empty EntityCollection when UserGroups is null, so Selected can
            /// always query it. This changes the user object itself.
            /// </summary>
            public GroupSelection(User currentUser, UserGroup group)
            {
                _userGroup = group;
                _currentUser = currentUser;
				if(_currentUser.UserGroups == null) {
					_currentUser.UserGroups = new EntityCollection<UserGroup>();
				}
            }

            public string GroupName
            {
                get
                {
                    return _userGroup.GroupName;
                }
            }

            public bool Selected
            {
                get
                {
                    // Matches by UserGroupId rather than by reference, so a different instance of
                    // the same group still counts as selected.
                    return _currentUser.UserGroups.Count(g => g.UserGroupId == _userGroup.UserGroupId) > 0;
                }
                // Deselecting removes the matching group if one is present. Selecting adds the
                // group only when missing, after clearing other monitoring groups, and makes it
                // the default group if the user has none. Both paths always raise Selected and
                // refresh CanSave, even when nothing changed.
                set
                {
                    if (!value)
                    {
                        var group = _currentUser.UserGroups
                            .FirstOrDefault(g => g.UserGroupId == _userGroup.UserGroupId);
                        if (group != null)
                            _currentUser.UserGroups.Remove(group);
                    }
                    else
                    {
                        if (_currentUser.UserGroups
                                .FirstOrDefault(g => g.UserGroupId == _userGroup.UserGroupId) == null)
                        {
                            _RemoveExistingMonitoringGroups();
                            _currentUser.UserGroups.Add(_userGroup);
                        }

                        if (_currentUser.DefaultGroup == null)
                        {
                            _currentUser.DefaultGroup = _userGroup;
                        }
                    }

                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                    }

                    _currentUser.SendRefresh("CanSave");
                }
            }

            public bool IsMonitoring
            {
                get
                {
                    return _userGroup?.MonitoringTypeId != null;
                }
            }

            /// <summary>
            /// Only a monitoring group raises IsMonitoring, which asks the parent model to deselect
            /// all monitoring entries.
            /// </summary>
            private void _RemoveExistingMonitoringGroups()
            {
                if (IsMonitoring)
                {
                   PropertyChanged(this, new PropertyChangedEventArgs("IsMonitoring"));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
