/*
 * Backs a user administration screen. Picking a user in the list puts an editable copy into
 * SelectedUser, while Add creates a fresh user there and Cancel clears it. Save inserts or updates
 * the user, depending on whether its id is already in State.Users, and then refreshes static data.
 * Delete removes the list selection after a yes/no question. Bedside acquisition turns off add,
 * save, delete, reset and editing. UserAdminViewModel2 also exposes a default-group visibility
 * flag that is set at login.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Patient.ViewModels.Admin
  {
  /// <summary>
  /// Keeps two users apart: ListSelectedUser is the object taken from State.Users, and SelectedUser
  /// is the working copy the editor changes until it is saved.
  /// </summary>
  public class UserAdminViewModel : PatientViewModelBase
    {
    #region fields ......

    /// <summary>
    /// The user object picked in the list; it is only read, never edited.
    /// </summary>
    private User _listSelectedUser;
    /// <summary>
    /// The editor's working user. It is protected so that subclasses overriding SelectedUser can
    /// reach it.
    /// </summary>
    protected User _selectedUser;

    #endregion
    #region properties ......

    public Command AddUserCommand { get; private set; }

    public Command DeleteUserCommand { get; private set; }

    public Command SaveCommand { get; private set; }

    public Command CancelCommand { get; private set; }

    public Command ShowResetPasswordDialogCommand { get; private set; }

    public ChangePasswordViewModel ChangePasswordViewModel { get; private set; }

    public UserGroupViewModel UserGroupViewModel { get; private set; }

    public UserRoleViewModel UserRoleViewModel { get; private set; }

    public UserGroupSelectionViewModel UserGroupSelectionViewModel { get; private set; }

    public PasswordPolicyViewModel PasswordPolicyViewModel { get; private set; }

    public SiteViewModel SiteViewModel { get; private set; }

    #endregion
    #region construction and finalization ......

    /// <summary>
    /// The sub view models are built before the commands. The virtual factory calls run while this
    /// constructor runs, so an override executes before a derived class's own constructor body.
    /// </summary>
    public UserAdminViewModel(IPatientData source, PatientStateManager state)
      : base(source, state, true)
      {
      ChangePasswordViewModel = new ChangePasswordViewModel(source, state);
      UserGroupViewModel = _GetUserGroupViewModel(source, state);
      UserRoleViewModel = new UserRoleViewModel(source, state);
      UserGroupSelectionViewModel = new UserGroupSelectionViewModel(source, state);
      PasswordPolicyViewModel = new PasswordPolicyViewModel(source, state);
      SiteViewModel = _GetSiteViewModel(source, state);

      AddUserCommand = new Command(_CanAddUser, _ExecuteAddUserCommand);
      DeleteUserCommand = new Command(_CanDeleteUser, _ExecuteDeleteUser);
      SaveCommand = new Command(_CanSaveUser, _ExecuteSaveUser);
      CancelCommand = new Command(_CanCancel, _ExecuteCancel);
      ShowResetPasswordDialogCommand = new Command(_CanReset, _ExecuteShowResetDialog);
      }

    protected virtual UserGroupViewModel _GetUserGroupViewModel(IPatientData source, PatientStateManager state)
      {
      return new UserGroupViewModel(source, state);
      }

    protected virtual SiteViewModel _GetSiteViewModel(IPatientData source, PatientStateManager state)
      {
      // With no override, SiteViewModel stays null.
      return null;
      }

    #endregion
    #region methods ......

    //  reset user password ......

    private void _ExecuteShowResetDialog()
      {
      try
        {
        // Opens the reset dialog on the shared ChangePasswordViewModel, whose UserId the
        // ListSelectedUser setter has already pointed at the selected user.
        _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls.ResetPassword", "ralvaTra.Patient.Controls.Extended", ChangePasswordViewModel, 0.9);
        }
      catch (Exception ex)
        {
        // Errors are handed to State.Error rather than thrown back to the command.
        State.Error = ex;
        }
      }

    // bedside use cases: no reset because logged in user or users must only be modified by admins
    private bool _CanReset()
      {
      // The "== true" test lets a null State fall through to the selection check.
      if (State?.IsBedsideAcquisition == true)
        {
        return false;
        }
      return ListSelectedUser is not null;
      }

    private bool _CanCancel()
      {
      return SelectedUser is not null;
      }

    private void _ExecuteCancel()
      {
      // The ListSelectedUser setter would also clear SelectedUser, and it additionally resets the
      // password dialog's target id.
      SelectedUser = null;
      ListSelectedUser = null;
      }

    private bool _CanAddUser()
      {
      // Unlike the other checks, "== false" means a null State also disables Add.
      return State?.IsBedsideAcquisition == false;
      }

    private bool _CanImportUser()
      {
      return true;
      }

    protected virtual void _ExecuteAddUserCommand()
      {
      try
        {
        User user = new User();
        user.UserId = Guid.NewGuid();

        // Roles is sorted by RoleName, so the new user gets the alphabetically first role, or null
        // if there are no roles.
        user.Role = Roles.FirstOrDefault();
        UserGroup defaultUserGroup = UserGroups.FirstOrDefault(x => x.UserGroupId == ralvaTra.Patient.Data.UserGroups.DefaultUserGroupId);
        if (defaultUserGroup is not null)
          {
          user.UserGroups.Add(defaultUserGroup);
          }
        // The list selection is cleared first because its setter sets SelectedUser to null, which
        // would otherwise discard the new user.
        ListSelectedUser = null;
        // This user gets no LockedOut handler, because only the ListSelectedUser setter subscribes
        // one.
        SelectedUser = user;
        if (State.IsDesktop)
          {
          // by default for desktop edition: all groups are selected
          foreach (UserGroupSelectionViewModel.GroupSelection groupSelection in this.UserGroupSelectionViewModel.GroupSelections)
            {
            // This runs after SelectedUser has been handed to UserGroupSelectionViewModel, so it
            // marks the selections shown for the new user.
            groupSelection.Selected = true;
            }
          }
        }
      catch (Exception ex)
        {
        State.Error = ex;
        }
      }

    protected virtual bool _CanSaveUser()
      {
      if (State?.IsBedsideAcquisition == true)
        {
        return false;
        }
      // A login clashes when it equals another user's login after trimming and lower-casing, so "
      // Admin" and "admin" collide; the same user's own entry is excluded by UserId.
      return SelectedUser is not null && string.IsNullOrEmpty(SelectedUser.Error) && State.Users.Count(u => (u.Login.Trim().ToLower() == SelectedUser.Login.Trim().ToLower()) && u.UserId != SelectedUser.UserId) == 0;
      }

    protected virtual void _ExecuteSaveUser()
      {
      // Validation repeats the CanExecute checks, but it shows a message for each failure.
      if (!_ValidateSelectedUser())
        {
        return;
        }
      try
        {
        // A user whose id is not yet in State.Users is treated as new and inserted; otherwise it
        // is updated.
        var existingUser = State.Users.FirstOrDefault(u => u.UserId == SelectedUser.UserId);

        if (existingUser is null)
          {
          ChangePasswordViewModel.UserId = SelectedUser.UserId;
          if (!State.IsDesktop)
            {
            // The flag is set only for the duration of the dialog and is cleared right after it
            // closes.
            ChangePasswordViewModel.DoNotChangePasswordBeforeDialogIsClosed = true;
            _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls.ResetPassword", "ralvaTra.Patient.Controls.Extended", ChangePasswordViewModel, 0.9);
            ChangePasswordViewModel.DoNotChangePasswordBeforeDialogIsClosed = false;
            // If the dialog is cancelled, nothing is stored and the editor stays open.
            if (ChangePasswordViewModel.DialogWasCancelled)
              {
              return;
              }
            using (new UITools.WaitCursor())
              {
              // The user is inserted before its password is set from the dialog's NewPassword.
              _PatientDataSource.InsertUser(SelectedUser);
              _PatientDataSource.ResetPassword(SelectedUser.UserId, ChangePasswordViewModel.NewPassword);
              }
            _GetService<IMessageBoxService>().ShowSucceedMessage(_LoadString("ResetPasswordString"), _LoadString("PasswordWasResetString"), null);
            }
          else
            {
            using (new UITools.WaitCursor())
              {
              // On desktop, a new user is inserted without the password dialog.
              _PatientDataSource.InsertUser(SelectedUser);
              }
            }
          }
        else
          {
          using (new UITools.WaitCursor())
            {
            _PatientDataSource.UpdateUser(SelectedUser);
            }
          // When the edited user is the one logged in, the session's user object is reloaded so
          // that it reflects the saved data.
          if (existingUser.UserId == State.LoginViewModel.LoggedInUser.UserId)
            {
            using (new UITools.WaitCursor())
              {
              State.LoginViewModel.LoggedInUser = _PatientDataSource.GetLoggedInUser();
              }
            }
          }
        using (new UITools.WaitCursor())
          {
          State.RefreshStaticData(RefreshHint.User);
          }
        // After a successful save the editor is closed and the list selection cleared.
        SelectedUser = null;
        ListSelectedUser = null;
        _SendPropertyChanged("Users");
        }
      catch (Exception e)
        {
        State.Error = e;
        }
      }

    private bool _ValidateSelectedUser()
      {
      if (!string.IsNullOrEmpty(SelectedUser.Error))
        {
        _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("SaveUserError"), SelectedUser.Error, null);
        return false;
        }

      // Uses the same trim and lower-case comparison as _CanSaveUser, but reports the clash in a
      // message box.
      var userWithSameName = State.Users.FirstOrDefault(u => u.Login.Trim().ToLower() == SelectedUser.Login.Trim().ToLower());
      if (userWithSameName != null && userWithSameName.UserId != SelectedUser.UserId)
        {
        _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("SaveUserError"), _LoadString("UserExistsErrorString"), null);
        return false;
        }

      if (SelectedUser is not null)
        {
        // Having no groups only produces a warning; the method still returns true, so the save
        // goes ahead.
        if (SelectedUser.UserGroups == null || SelectedUser.UserGroups.Count == 0)
          {
          _GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("WarningString"), _LoadString("NoUserGroupsError"), null);
          }
        }
      return true;
      }

    // status of the Edit User button in the user list
    public bool IsEditUserEnabled
      {
      get { 
          // Only bedside acquisition disables the button.
          if (State?.IsBedsideAcquisition == true)
            {
            return false;
            }
          return true;
          }
      }


    // status of the Editor of selected users
    public bool CanEditUser
      {
      get {
          if (State?.IsBedsideAcquisition == true)
            {
            return false;
            }
          if(SelectedUser is null)
            {
            return false;
            }
          // The editor is open for a new user and for any existing user except the signed-in one,
          // which is shown read-only here.
          return NotLoggedInUser;
          }
      }

    public bool NotLoggedInUser
      {
      get {
          // With no list selection, the editor holds a new user, which counts as not logged in.
          if (ListSelectedUser is null)
            {
            return true;
            }
          // If nobody is logged in, no selection can match the current user.
          if(State.LoginViewModel.LoggedInUser is null)
            {
            return true;
            }
          if (State.LoginViewModel.LoggedInUser.UserId == ListSelectedUser.UserId)
            {
            return false;
            }
          return true;
          }
      }

    // convenience buttons
    private bool _CanDeleteUser()
      {
      // Delete also needs a logged-in user, whereas NotLoggedInUser alone would return true when
      // nobody is logged in.
      if(State?.IsBedsideAcquisition == true)
        {
        return false;
        }
      if (ListSelectedUser is null)
        {
        return false;
        }
      if (State.LoginViewModel.LoggedInUser is null)
        {
        return false;
        }
      return NotLoggedInUser;
      }

    private void _ExecuteDeleteUser()
      {
      IMessageBoxService req = _GetService<IMessageBoxService>();
      string s = _LoadString("DeleteUserQuestion");
      // The question text is formatted with the user's name; any answer other than Yes leaves the
      // user in place.
      if (req.ShowYesNoQuestion(_LoadString("DeleteUserString"), String.Format(s, ListSelectedUser.UserName), null) != MessageBoxResult.Yes)
        {
        return;
        }
      try
        {
        using (new UITools.WaitCursor())
          {
          // If the delete throws, the remaining steps are skipped, so the selection and the static
          // data stay as they were.
          _PatientDataSource.DeleteUser(ListSelectedUser.UserId);
          State.RefreshStaticData(RefreshHint.User);
          ListSelectedUser = null;
          }
        }
      catch (Exception ex)
        {
        State.Error = ex;
        }
      }

    #endregion
    #region event handlers ......

    public User ListSelectedUser
      {
      get
        {
        return _listSelectedUser;
        }
      set
        {
        _listSelectedUser = value;
        _SendPropertyChanged("ListSelectedUser");
        if(_listSelectedUser is not null)
          {
          // The copy keeps editor changes off the list object until they are saved.
          SelectedUser = Tools.Copy(ListSelectedUser);
          SelectedUser.Role = ListSelectedUser.Role; // copies only guid!!!!
          SelectedUser.Site = ListSelectedUser.Site; // copies only guid!!!!

          // The password dialog is aimed at the user currently selected in the list.
          ChangePasswordViewModel.UserId = SelectedUser.UserId;
          _SendPropertyChanged("SelectedUser");
          // The handler is attached to the copy, not to the list object.
          SelectedUser.PropertyChanged += _SelectedUserPropertyChanged;
          }
        else
          {
          // Clearing the selection resets the password target to Guid.Empty and closes the editor.
          ChangePasswordViewModel.UserId = Guid.Empty;
          SelectedUser = null;
          }
        _SendPropertyChanged("NotLoggedInUser");
        _SendPropertyChanged("CanEditUser");
        _SendPropertyChanged("IsEditUserEnabled");
        }
      }

    private void _SelectedUserPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
      // Any change of LockedOut, in either direction, sets the copy's wrong-password count back to
      // 0.
      if(e.PropertyName == "LockedOut")
        {
        SelectedUser.WrongPasswordEntries = 0;
        }
      }

    public virtual User SelectedUser
      {
      get
        {
        return _selectedUser;
        }
      set
        {
        _selectedUser = value;
        // The group selection view model always follows the editor's user, including null.
        UserGroupSelectionViewModel.SelectedUser = value;
        _SendPropertyChanged("SelectedUser");
        _SendPropertyChanged("NotLoggedInUser");
        _SendPropertyChanged("CanEditUser");
        _SendPropertyChanged("IsEditUserEnabled");
        }
      }

    public User[] Users
      {
      get
        {
        // Returns State's array itself rather than a copy.
        return State.Users;
        }
      }

    public Role[] Roles
      {
      get
        {
        // Builds a new sorted array on every read.
        return
           State.Roles.OrderBy(o => o.RoleName)
          .ToArray();
        }
      }

    public UserGroup[] UserGroups
      {
      get
        {
        return State.UserGroups;
        }
      }

    protected override void _StaticDataRefreshed(RefreshHint hint)
      {
      // RefreshHint is tested as flags, so a single refresh can run several of these branches.
      if ((hint & RefreshHint.Role) == RefreshHint.Role)
        {
        _SendPropertyChanged("Roles");

        if (ListSelectedUser is not null)
          {
          // Re-selecting by id makes a fresh copy and drops unsaved edits; if the user is gone,
          // SingleOrDefault yields null and the editor closes.
          ListSelectedUser = Users.Where(u => u.UserId == ListSelectedUser.UserId).SingleOrDefault();
          }
        }
      if ((hint & RefreshHint.UserGroup) == RefreshHint.UserGroup)
        {
        _SendPropertyChanged("UserGroups");
        // Rebinds the group selection so that it reflects the refreshed groups.
        this.UserGroupSelectionViewModel.SelectedUser = SelectedUser;
        foreach (User user in Users)
          {
          foreach (UserGroup group in user.UserGroups)
            {
            UserGroup staticGroup = State.UserGroups.SingleOrDefault(u => u.UserGroupId == group.UserGroupId);
            if (staticGroup is not null)
              {
              // Copies renamed group names, matched by id, onto the group objects each user holds.
              group.GroupName = staticGroup.GroupName;
              }
            }
          user.SendRefresh("UserGroupNames");
          }
        }
      if((hint & RefreshHint.User) == RefreshHint.User)
        {
        _SendPropertyChanged("Users");
        _SendPropertyChanged("Sites");
        }
      }

    #endregion

    public void SelectCurrentUser()
      {
      // The logged-in user fails NotLoggedInUser, so the editor opens it read-only.
      ListSelectedUser = State.LoginViewModel.LoggedInUser;
      }
    }

  /// <summary>
  /// Adds a flag controlling whether the default group is shown.
  /// </summary>
  public class UserAdminViewModel2 : UserAdminViewModel
    {
    private bool _isDefaultGroupVisible;

    public UserAdminViewModel2(IPatientData source, PatientStateManager state)
    :base(source, state)
      {
      }

    public bool IsDefaultGroupVisible
      {
      get
        {
        return _isDefaultGroupVisible;
        }
      set
        {
        _isDefaultGroupVisible = value;
        _SendPropertyChanged("IsDefaultGroupVisible");
        }
      }

    protected override void _LoggedIn(object sender, EventArgs e)
      {
      // After login the default group is shown only outside the desktop edition.
      IsDefaultGroupVisible = !State.IsDesktop;
      }
    }
  }
