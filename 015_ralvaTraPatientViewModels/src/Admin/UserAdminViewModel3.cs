/*
 * Adds sorted and filtered WPF collection views over users, user groups and sites to the
 * user-administration view model, along with rules for password reset, site assignment and admin
 * editing. The constructor wires changes to the filter model so they refresh the users view,
 * builds the three views, and listens to the group-selection model so it can re-raise
 * DefaultUserGroups. Static-data refreshes swap the view sources, and login sets the site flags.
 * Saving a user restores the users view's sort order and selects the same user again by id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels.Admin
{
    public class UserAdminViewModel3 : UserAdminViewModel2
    {
        private bool _isResetPasswordVisible;
        private CollectionViewSource _usersViewSource;
        private CollectionViewSource _groupsViewSource;
        private UserAdminFilterViewModel _filterViewModel;
        private CollectionViewSource _sitesViewSource;
        public UserAdminViewModel3(IPatientData source, PatientStateManager state)
            : base(source, state)
        {
            // This handler is an async void lambda, so it catches its own exceptions and stores
            // them in State.Error. It does nothing while no one is logged in, and it runs the
            // refresh on the dispatcher.
            FilterViewModel.PropertyChanged += async (sender, e) =>
            {
                if (!State.LoginViewModel.IsLoggedIn) return;

                try
                {
                    await _DispatcherInvokeAsync(UsersViewSource.View.Refresh);
                }
                catch (Exception exc)
                {
                    State.Error = exc;
                }
            };

            _DispatcherInvoke(() =>
            {
                UsersViewSource = new CollectionViewSource();
                UsersViewSource.Source = State.Users;
                UsersViewSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                UsersViewSource.Filter += _OnFilterUsers;
            });

            // This view is sorted by SortBy rather than by Name, so the "show all" item's position
            // uses its fixed "_" key instead of its localized text.
            GroupsViewSource = new CollectionViewSource();
            GroupsViewSource.Source = UserGroupsWithNoneOption;
            GroupsViewSource.SortDescriptions.Add(new SortDescription("SortBy", ListSortDirection.Ascending));

            _DispatcherInvoke(() =>
            {
                SitesViewSource = new CollectionViewSource();
                SitesViewSource.Source = State.Sites;
                SitesViewSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            });

            UserGroupSelectionViewModel.PropertyChanged += UserGroupSelectionViewModelOnPropertyChanged;
        }

        #region Reset Password
        public bool IsResetPasswordVisible
        {
            get { return _isResetPasswordVisible; }
            set
            {
                _isResetPasswordVisible = value;
                _SendPropertyChanged("IsResetPasswordVisible");
            }
        }

        /// <summary>
        /// The setter raises change notifications for CanEditAdmin, CanEditSiteAdmin and
        /// DefaultUserGroups. Those are computed properties with no setters that could raise them.
        /// </summary>
        public override User SelectedUser
        {
            get => base.SelectedUser;
            set
            {
                base.SelectedUser = value;
                _SetResetPasswordVisibility();
                _SendPropertyChanged("CanEditAdmin");
                _SendPropertyChanged("CanEditSiteAdmin");
                _SendPropertyChanged("DefaultUserGroups");
            }
        }

        public List<UserGroup> DefaultUserGroups
        {
            get
            {
                // Keeps only the groups without a MonitoringTypeId. It returns null when no user
                // is selected or the user has no UserGroups, and it builds a new list on each
                // read.
                return SelectedUser?.UserGroups?.Where(x => x.MonitoringTypeId == null).ToList();
            }
        }

        private void _SetResetPasswordVisibility()
        {
            // For example, a selected non-domain user with user name "jdoe" in a non-desktop
            // session shows the button. The same user in desktop mode, a domain user, or an empty
            // user name hides it.
            IsResetPasswordVisible = !State.IsDesktop && SelectedUser != null && !SelectedUser.DomainUser &&
                                     !String.IsNullOrEmpty(SelectedUser.UserName);
        }
        #endregion Reset Password

        #region Filter Users

        public CollectionViewSource UsersViewSource
        {
            get { return _usersViewSource; }
            set
            {
                _usersViewSource = value;
                _SendPropertyChanged("UsersViewSource");
            }
        }

        public CollectionViewSource GroupsViewSource
        {
            get { return _groupsViewSource; }
            set
            {
                _groupsViewSource = value;
                _SendPropertyChanged("GroupsViewSource");
            }
        }

        /// <summary>
        /// Created lazily on first read. The constructor touches it first, so it exists from
        /// construction onward.
        /// </summary>
        public UserAdminFilterViewModel FilterViewModel
        {
            get
            {
                if (_filterViewModel == null)
                {
                    _filterViewModel = new UserAdminFilterViewModel();
                }
                return _filterViewModel;
            }
        }

        public CollectionViewSource SitesViewSource
        {
            get { return _sitesViewSource; }
            set
            {
                _sitesViewSource = value;
                _SendPropertyChanged("SitesViewSource");
            }
        }

        public IEnumerable<UserGroupSelectionItem> UserGroupsWithNoneOption
        {
            get
            {
                // The Guid.Empty id marks the "show all" entry, and _OnFilterUsers treats that id
                // as no group filter. UserGroupSelectionItem does not override Equals, so Union
                // compares references and keeps every item, even those with duplicate names. Each
                // read builds new items.
                return new[] {new UserGroupSelectionItem(_LoadString("ShowAllString"), Guid.Empty)
                    {
                        SortBy = "_"
                    }
                }.Union(State.UserGroups.Select(g => new UserGroupSelectionItem(g.Name, g.UserGroupId)));
            }
        }

        public class UserGroupSelectionItem
        {
            public string Name { get; set; }
            public Guid Id { get; set; }

            public string SortBy { get; set; }

            public UserGroupSelectionItem(string name, Guid id)
            {
                Name = name;
                Id = id;
                SortBy = name;
            }
        }

        private UserGroupSelectionItem _filterByUserGroup;
        public UserGroupSelectionItem FilterByUserGroup
        {
            get => _filterByUserGroup;
            // Refreshes the users view so the new group filter takes effect, then clears the list
            // selection.
            set
            {
                _filterByUserGroup = value;
                _SendPropertyChanged("FilterByUserGroup");
                UsersViewSource.View.Refresh();
                ListSelectedUser = null;
            }
        }

        private bool _sitesSupported;
        private bool _siteUIVisible;

        /// <summary>
        /// Each test ANDs into show, so a user must pass every active test. For example, a site
        /// admin at site 1 filtering "an" with "show all" selected rejects a user "Anna" at site 2
        /// on the site test alone.
        /// </summary>
        private void _OnFilterUsers(object sender, FilterEventArgs e)
        {
            var wildcard = FilterViewModel.FilterText?.ToLower();
            var show = true;

            // A null selection or the Guid.Empty "show all" item skips the group test.
            if (FilterByUserGroup != null && FilterByUserGroup.Id != Guid.Empty)
            {
                show &= (e.Item as User).UserGroupIds.Contains(FilterByUserGroup.Id);
            }

            if (!String.IsNullOrWhiteSpace(wildcard))
            {
                var user = e.Item as User;

                // The user fields and the filter text are both lowered, so matching ignores
                // case. Email may be null and is checked first.
                show &= (user.Name.ToLower().Contains(wildcard) ||
                        user.Login.ToLower().Contains(wildcard) ||
                        (user.Email != null && user.Email.ToLower().Contains(wildcard)) ||
                        user.UserGroupNames.ToLower().Contains(wildcard));
            }

            var loggedInUser = State.LoginViewModel.LoggedInUser;

            // This site restriction applies whatever the filter text and group selection are.
            if (loggedInUser != null && loggedInUser.SiteAdmin == true)
            {
                var user = e.Item as User;
                show &= (user.SiteId == loggedInUser.SiteId);
            }

            e.Accepted = show;
        }

        /// <summary>
        /// Runs after the base command. A site admin's new user is placed in that admin's own site,
        /// and every new user starts without the SiteAdmin flag.
        /// </summary>
        protected override void _ExecuteAddUserCommand()
        {
            base._ExecuteAddUserCommand();

            var loggedInUser = State.LoginViewModel.LoggedInUser;
            if (State.LoginViewModel.IsSiteAdmin)
            {
                SelectedUser.Site = GetLoggedInUserSite();
            }

            SelectedUser.SiteAdmin = false;
        }

        /// <summary>
        /// Looks the site up among the sites view's source array by the logged-in user's SiteId.
        /// Any exception, including SingleOrDefault finding more than one match, is logged and
        /// stored in State.Error, and the method returns null.
        /// </summary>
        private Site GetLoggedInUserSite()
        {
            try
            {
                var loggedInuser = State.LoginViewModel.LoggedInUser;
                var sites = SitesViewSource.Source as Site[];
                return sites.SingleOrDefault(s => s.SiteId == loggedInuser.SiteId);
            }
            catch (Exception ex)
            {
                _logger.Error("GetLoggedInUserSite failed.", ex);
                State.Error = ex;
                return null;
            }
        }

        /// <summary>
        /// Before saving, it takes a snapshot of the sort descriptions and the selected user id. It
        /// then restores the snapshot by inserting at index 0 in reverse order. For example, [Name,
        /// Login] becomes Login and then Name at index 0, which gives [Name, Login] again. If the
        /// id is no longer in State.Users, both selections become null.
        /// </summary>
        protected override void _ExecuteSaveUser()
        {
            var currentSorting = new List<SortDescription>();
            currentSorting.AddRange(UsersViewSource.View.SortDescriptions);
            var currentUserId = SelectedUser?.UserId;

            base._ExecuteSaveUser();

            UsersViewSource.View.SortDescriptions.Clear();
            for (var i = currentSorting.Count - 1; i >= 0; i--)
            {
                UsersViewSource.View.SortDescriptions.Insert(0, currentSorting[i]);
            }

            var userToSelect = State.Users.FirstOrDefault(u => u.UserId == currentUserId);
            SelectedUser = userToSelect;
            ListSelectedUser = userToSelect;
        }

        #endregion Filter Users

        #region Selection

        /// <summary>
        /// The group view model receives the same FilterViewModel instance this class uses.
        /// </summary>
        protected override UserGroupViewModel _GetUserGroupViewModel(IPatientData source, PatientStateManager state)
        {
            return new UserGroupViewModel2(source, state, FilterViewModel);
        }

        protected override SiteViewModel _GetSiteViewModel(IPatientData source, PatientStateManager state)
        {
            return new SiteViewModel(source, state);
        }
        #endregion Selection

        #region Override MVVM Methods
        /// <summary>
        /// Each flag is tested separately, so a combined hint replaces several sources.
        /// Replacements run on the dispatcher. A users refresh also clears the list selection,
        /// because the old item is no longer in the new source. The base handler runs last.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            if ((hint & RefreshHint.Users) == RefreshHint.Users)
            {
                _DispatcherInvoke(() =>
                {
                    UsersViewSource.Source = State.Users;
                    ListSelectedUser = null;
                });
            }

            if ((hint & RefreshHint.UsersGroupRefresh) == RefreshHint.UsersGroupRefresh)
            {
                _DispatcherInvoke(() => { GroupsViewSource.Source = UserGroupsWithNoneOption; });
            }

            if ((hint & RefreshHint.Sites) == RefreshHint.Sites)
            {
                _DispatcherInvoke(() => { SitesViewSource.Source = State.Sites; });
            }
            base._StaticDataRefreshed(hint);
        }

        /// <summary>
        /// Clears the filter text before the base logout. Any exception is logged and not rethrown.
        /// </summary>
        protected override void _LoggedOut(object sender, EventArgs e)
        {
            try
            {
                if (FilterViewModel != null)
                {
                    FilterViewModel.FilterText = "";
                }

                base._LoggedOut(sender, e);
            }
            catch (Exception exc)
            {
                _Logger.Error(exc);
            }
        }

        protected override void _LoggedIn(object sender, EventArgs e)
        {
            // Sites apply unless this is a standalone acquisition, and the site UI is shown only
            // to admins when sites apply.
            SitesSupported = !State.IsStandaloneAcquisition;
            SiteUIVisible = SitesSupported && State.LoginViewModel.IsAdmin;
            base._LoggedIn(sender, e);
        }

        /// <summary>
        /// When sites are supported, a user can be saved only once a site is assigned.
        /// </summary>
        protected override bool _CanSaveUser()
        {
            if (!SitesSupported)
                return base._CanSaveUser();

            return base._CanSaveUser() && SelectedUser.Site != null;
        }
        #endregion Override MVVM Methods

        public bool CanEditAdmin => NotLoggedInUser && State.LoginViewModel.IsAdmin;

        public bool CanEditSiteAdmin => SitesSupported && (NotLoggedInUser || State.LoginViewModel.IsAdmin);

        /// <summary>
        /// Raises a notification only when the value actually changes. The same applies to
        /// SiteUIVisible.
        /// </summary>
        public bool SitesSupported
        {
            get => _sitesSupported;
            set
            {
                if (_sitesSupported != value)
                {
                    _sitesSupported = value;
                    _SendPropertyChanged("SitesSupported");
                }
            }
        }

        public bool SiteUIVisible
        {
            get => _siteUIVisible;
            set
            {
                if (_siteUIVisible != value)
                {
                    _siteUIVisible = value;
                    _SendPropertyChanged("SiteUIVisible");
                }
            }
        }

        /// <summary>
        /// Group checkboxes edit SelectedUser.UserGroups in place, so a change in the selected
        /// names is the signal to recompute DefaultUserGroups.
        /// </summary>
        private void UserGroupSelectionViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedUserGroupNames")
            {
                _SendPropertyChanged("DefaultUserGroups");
            }
        }

        /// <summary>
        /// Unsubscribes before the base dispose, so the group model no longer holds this handler.
        /// </summary>
        public override void Dispose()
        {
            if (UserGroupSelectionViewModel != null)
                UserGroupSelectionViewModel.PropertyChanged -= UserGroupSelectionViewModelOnPropertyChanged;
            base.Dispose();
        }
    }
}
