/*
 * Lets an administrator create, edit and delete user groups, and optionally tie a group to a
 * site's directory domain. Picking a row sets ListSelectedGroup, which puts a Tools.Copy of that
 * row into SelectedGroup, the object the form edits. The SelectedGroup setter also reloads the
 * site list and works out whether the domain fields show. Save and delete validate against
 * State.UserGroups and call the data source, then clear both selections and ask State to refresh
 * user-group static data. The name check opens a directory-login dialog and stores the lookup
 * result in ADGroupNameExist.
 */
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using no = ralvaTra.Patient.Data;
using Toolbox.Utils.Interfaces;
using System.Windows.Data;

namespace ralvaTra.Patient.ViewModels.Admin
{
  public class UserGroupViewModel : PatientViewModelBase
  {
    public Command AddCommand { get; private set; }
    public Command DeleteCommand { get; private set; }
    public Command SaveCommand { get; private set; }
    public Command CancelCommand { get; private set; }
    public Command CheckNameCommand { get; private set; }

    public CollectionViewSource SitesViewSource { get; protected set; }

    public UserGroupViewModel(no.IPatientData source,
                              PatientStateManager state) : base(source, state, true)
    {
      CancelCommand = new Command(CanCancel, ExecuteCancel);
      SaveCommand = new Command(CanSave, ExecuteSave);
      AddCommand = new Command(CanAdd, ExecuteAdd);
      DeleteCommand = new Command(CanDelete, ExecuteDelete);
      CheckNameCommand = new Command(CanCheckName, _ExecuteCheckNameCommand);

      // Binds to the _sites instance itself. The SelectedGroup setter clears and refills that same
      // list, so the view only shows the new items after the Refresh calls.
      SitesViewSource = new System.Windows.Data.CollectionViewSource();
      SitesViewSource.Source = _sites;
      SitesViewSource.View?.Refresh();
    }

    #region SelectedSite
    private ralvaTra.Patient.Data.Site _selectedSite;
    public no.Site SelectedSite
    {
      get { return _selectedSite; }
      set
      {
        // The blank first entry in _sites carries Guid.Empty, and choosing it is stored as null,
        // meaning no site. CanCheckName, CanSave and ExecuteSave treat a null site that way.
        if (value?.SiteId == Guid.Empty)
          _selectedSite = null;
        else
          _selectedSite = value;

        _SendPropertyChanged("SelectedSite");
      }
    }
    #endregion SelectedSite

    #region _ExecuteCheckNameCommand
    protected virtual void _ExecuteCheckNameCommand()
    {
      try
      {
        LdapLoginViewModel ldapLoginViewModel = new LdapLoginViewModel
        {
        };
        // The lookup starts only when the login dialog returns true.
        if ((bool)_GetService<no.IDialogService>().ShowTransparentDialog(
          "ralvaTra.Patient.Controls.AdminViewControls.UserAdministrationControls.LdapLogin",
          "ralvaTra.Patient.Controls.Extended",
          ldapLoginViewModel,
          0.9))
        {
          try
          {
            // Asks the data source whether the group's directory name exists in the selected
            // site's domain, using the credentials just typed. A failure here is shown to the user
            // in a message box, while a failure opening the dialog goes to State.Error instead.
            ADGroupNameExist = _PatientDataSource.IsGroupNameExistInDomain(
              SelectedSite.DomainConnectionString,
              ldapLoginViewModel.UserName,
              ldapLoginViewModel.Password,
              SelectedGroup.ActiveDirectoryGroup);
          }
          catch (Exception ex)
          {
            _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("ErrorString"), ex.Message, null);
          }
        }
      }
      catch (Exception ex)
      {
        State.Error = ex;
      }
    }
    #endregion _ExecuteCheckNameCommand

    #region ADGroupNameExist
    /// <summary>
    /// Three states: null means the current group has not been checked, because the SelectedGroup
    /// setter resets it; true or false is the last lookup result.
    /// </summary>
    private bool? _adGroupNameExist;
    public bool? ADGroupNameExist
    {
      get { return _adGroupNameExist; }
      set
      {
        _adGroupNameExist = value;
        _SendPropertyChanged("ADGroupNameExist");
      }
    }
    #endregion ADGroupNameExist

    #region CanDelete
    protected bool CanDelete()
    {
      // Editing is blocked while State reports bedside acquisition; CanAdd and CanSave use the
      // same guard.
      if (State?.IsBedsideAcquisition == true) return false;

      return ListSelectedGroup != null;
    }
    #endregion CanDelete

    #region ExecuteDelete
    protected void ExecuteDelete()
    {
      IMessageBoxService ms = _GetService<IMessageBoxService>();
      string message = _LoadString("DeleteUserGroupQuestion");
      if (ms.ShowYesNoQuestion(_LoadString("DeleteUserGroupString"),
                               String.Format(message, ListSelectedGroup.GroupName))
          != Toolbox.Utils.Interfaces.MessageBoxResult.Yes)
        return;
      try
      {
        // A false return means the group was not deleted, and the user sees the
        // UserGroupInUseError text instead; the selection is kept in that case.
        if (!_PatientDataSource.DeleteUserGroup(ListSelectedGroup.UserGroupId))
        {
          ms.ShowErrorMessage(_LoadString("DeleteUserGroupString"),
                              _LoadString("UserGroupInUseError"));
        }
        else
        {
          State.RefreshStaticData(RefreshHint.UserGroup);

          // Clearing the list selection also clears SelectedGroup through the ListSelectedGroup
          // setter.
          ListSelectedGroup = null;
        }
      }
      catch (Exception ex)
      {
        State.Error = ex;
      }
    }
    #endregion method ExecuteDelete

    #region CanCheckName
    protected bool CanCheckName()
    {
      // Needs a real site (the blank entry maps to null) with both a domain name and a connection
      // string, plus non-empty directory group text.
      return
        SelectedSite != null &&
        !string.IsNullOrWhiteSpace(SelectedSite.DomainName) &&
        !string.IsNullOrWhiteSpace(SelectedSite.DomainConnectionString) &&
        !string.IsNullOrEmpty(SelectedGroup.ActiveDirectoryGroup);
    }
    #endregion CanCheckName

    #region method CanAdd
    protected bool CanAdd()
    {
      if (State?.IsBedsideAcquisition == true) return false;

      return true;
    }
    #endregion CanAdd

    #region method ExecuteAdd
    protected void ExecuteAdd()
    {
      no.UserGroup grp = new no.UserGroup();
      grp.UserGroupId = Guid.NewGuid();
      grp.GroupName = _LoadString("NewUserGroupString");

      // Order matters: the ListSelectedGroup setter sets SelectedGroup to null, so clearing the
      // list selection after assigning grp would discard the new group.
      ListSelectedGroup = null;
      // The fresh Guid is not in State.UserGroups, so ExecuteSave will insert this group rather
      // than update it.
      SelectedGroup = grp;
    }
    #endregion method ExecuteAdd

    #region method ExecuteCancel
    protected void ExecuteCancel()
    {
      SelectedGroup = null;
      ListSelectedGroup = null;
    }
    #endregion method ExecuteCancel

    #region method CanCancel
    protected bool CanCancel()
    {
      return
        SelectedGroup != null;
    }
    #endregion method CanCancel

    #region method CanSave
    protected bool CanSave()
    {
      if (State?.IsBedsideAcquisition == true) return false;

      bool ch = true;
      if (IsDomainPartVisible)
      {
        // When the domain fields are shown, both a site and a directory group name are required.
        if (SelectedSite?.SiteId == null ||
            string.IsNullOrEmpty(SelectedGroup.ActiveDirectoryGroup))
          ch = false;
      }
      // Names are compared after trimming and lower-casing, and the edited group itself is
      // excluded by id. For example, renaming a group to " Nurses" while another group is named
      // "nurses" disables save.
      return SelectedGroup != null &&
             string.IsNullOrEmpty(SelectedGroup.Error) &&
             State.UserGroups.Count(g => g.GroupName.Trim().ToLower() == SelectedGroup.GroupName.Trim().ToLower() &&
                                         g.UserGroupId != SelectedGroup.UserGroupId) == 0 &&
             ch;
    }
    #endregion method CanSave

    #region method ExecuteSave
    protected void ExecuteSave()
    {
      if (SelectedGroup == null)
        return;

      IMessageBoxService ms = _GetService<IMessageBoxService>();

      // A blank or whitespace-only name is refused with a message before anything is written.
      if (string.IsNullOrEmpty(SelectedGroup.GroupName) ||
          string.IsNullOrWhiteSpace(SelectedGroup.GroupName))
      {
        ms.ShowErrorMessage(_LoadString("SaveUserGroup"),
                            _LoadString("UserGroupNameMissingError"));
        return;
      }

      // Uses the same trimmed, lower-cased comparison as CanSave, but only the first match is
      // compared against the edited group's id.
      no.UserGroup userGroup = State.UserGroups.FirstOrDefault(g => g.GroupName.Trim().ToLower() == SelectedGroup.GroupName.Trim().ToLower());
      if (userGroup != null &&
          userGroup.UserGroupId != SelectedGroup.UserGroupId)
      {
        ms.ShowErrorMessage(_LoadString("SaveUserGroup"),
                            _LoadString("DuplicateUserGroupNameError"));
        return;
      }

      try
      {
        using (new WaitCursor(false))
        {
          // Domain fields are normalised before writing. A hidden domain part clears both the site
          // and the directory group, and a shown part without a site keeps no directory group.
          if (!IsDomainPartVisible)
          {
            SelectedGroup.SiteId = null;
            SelectedGroup.ActiveDirectoryGroup = null;
          }
          else
          {
            SelectedGroup.SiteId = SelectedSite?.SiteId;
            if (SelectedSite?.SiteId == null)
              SelectedGroup.ActiveDirectoryGroup = null;
          }

          // Insert versus update depends on whether the id is already in State.UserGroups, so a
          // group made by ExecuteAdd is inserted.
          userGroup = State.UserGroups.FirstOrDefault(g => g.UserGroupId == SelectedGroup.UserGroupId);
          if (userGroup == null)
            _PatientDataSource.InsertUserGroup(SelectedGroup);
          else
            _PatientDataSource.UpdateUserGroup(SelectedGroup);
        }
        SelectedGroup = null;
        ListSelectedGroup = null;
        // Asks State to reload user-group data after the write, with the editor already cleared.
        State.RefreshStaticData(RefreshHint.UserGroup);
      }
      catch (Exception ex)
      {
        State.Error = ex;
      }
    }
    #endregion method ExecuteSave

    /// <summary>
    /// Backing list for SitesViewSource. Once SelectedGroup has been set, its first item is the
    /// blank placeholder with Guid.Empty.
    /// </summary>
    List<no.Site> _sites = new List<no.Site>();

    #region ListSelectedGroup
    no.UserGroup _listSelectedGroup;
    public no.UserGroup ListSelectedGroup
    {
      get { return _listSelectedGroup; }
      set
      {
        _listSelectedGroup = value;
        _SendPropertyChanged("ListSelectedGroup");

        if (ListSelectedGroup != null)
        {
          // SelectedGroup receives the result of Tools.Copy of the list item rather than the list
          // item itself.
          SelectedGroup = Tools.Copy(ListSelectedGroup);

        }
        else
        {
          SelectedGroup = null;
        }
      }
    }
    #endregion ListSelectedGroup

    #region SelectedGroup
    no.UserGroup _selectedGroup;
    public virtual no.UserGroup SelectedGroup
    {
      get { return _selectedGroup; }
      set
      {
        try
        {
          _selectedGroup = value;

          // Every assignment, including null, reloads the sites from the data source: the
          // placeholder first, then the rest sorted by name.
          _sites.Clear();
          _sites.Add(new Data.Site() { Name = "", SiteId = Guid.Empty });
          _sites.AddRange(_PatientDataSource.GetSites().OrderBy(s => s.Name));

          // Picks the site whose id matches the group's SiteId. With no match SelectedSite stays
          // null, and a match on the placeholder also ends as null through the SelectedSite
          // setter.
          SelectedSite = _sites.FirstOrDefault(s => s?.SiteId == _selectedGroup?.SiteId);

          SitesViewSource.View?.Refresh();

          // Writes the field rather than the property, so the single notification below is the
          // only one raised. The domain part shows only when a site was found for the group.
          _isDomainPartVisible = SelectedSite?.SiteId != null;

          ADGroupNameExist = null;

          _SendPropertyChanged("SelectedGroup");
          _SendPropertyChanged("IsDomainPartVisible");
        }
        catch (Exception ex)
        {
          State.Error = ex;
        }
      }
    }
    #endregion SelectedGroup

    #region _StaticDataRefreshed 
    protected override void _StaticDataRefreshed(RefreshHint hint)
    {
      // The hint is a set of flags; the UserGroup bit being present is enough, whatever other bits
      // are set.
      if ((hint & RefreshHint.UserGroup) == RefreshHint.UserGroup)
      {
        _SendPropertyChanged("UserGroups");
      }
    }
    #endregion method _StaticDataRefreshed

    #region IsDomainPartVisible
    bool _isDomainPartVisible;
    public bool IsDomainPartVisible
    {
      get { return _isDomainPartVisible; }
      set
      {
        _isDomainPartVisible = value;
        _SendPropertyChanged("IsDomainPartVisible");
      }
    }
    #endregion IsDomainPartVisible
  }
}
