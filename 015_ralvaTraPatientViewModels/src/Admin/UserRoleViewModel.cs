/*
 * Lets an administrator create, edit and delete user roles, with no site or domain fields. Picking
 * a row sets ListSelectedRole, which puts a Tools.Copy of that row into SelectedRole, the object
 * the form edits. Save validates the name against State.Roles, inserts or updates through the data
 * source, clears both selections and asks State to refresh role data. Delete confirms with the
 * user first and reports a role the data source does not delete. Add, save and delete are disabled
 * during bedside acquisition.
 */
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using System;
using System.Linq;
using System.Windows;
using no = ralvaTra.Patient.Data;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels.Admin
{
  public class UserRoleViewModel : PatientViewModelBase
  {
    public Command AddCommand { get; private set; }
    public Command DeleteCommand { get; private set; }
    public Command SaveCommand { get; private set; }
    public Command CancelCommand { get; private set; }

    public UserRoleViewModel(no.IPatientData source,
                           PatientStateManager state)
    : base(source, state, true)
    {
      CancelCommand = new Command(_CanCancel, _ExecuteCancel);
      SaveCommand = new Command(_CanSave, _ExecuteSave);
      AddCommand = new Command(_CanAddRole, _ExecuteAddRole);
      DeleteCommand = new Command(_CanDelete, _ExecuteDelete);
    }

    #region CanDelete
    private bool _CanDelete()
    {
      // Bedside acquisition blocks delete here, and add and save use the same guard.
      if (State?.IsBedsideAcquisition == true) return false;

      return ListSelectedRole != null;
    }
    #endregion CanDelete

    #region _ExecuteDelete
    private void _ExecuteDelete()
    {
      IMessageBoxService ms = _GetService<IMessageBoxService>();

      string message = _LoadString("DeleteRoleQuestion");
      if (ms.ShowYesNoQuestion(_LoadString("DeleteRoleString"),
                               String.Format(message, ListSelectedRole.RoleName))
          != Toolbox.Utils.Interfaces.MessageBoxResult.Yes)
        return;
      try
      {
        // A false return from DeleteRole leaves the selection in place and shows the
        // RoleInUseError text.
        if (!_PatientDataSource.DeleteRole(ListSelectedRole.RoleId))
        {
          ms.ShowErrorMessage(_LoadString("DeleteRoleString"),
                              _LoadString("RoleInUseError"));
        }
        else
        {
          State.RefreshStaticData(RefreshHint.Role);

          // Setting the list selection to null also sets SelectedRole to null through its setter.
          ListSelectedRole = null;
        }
      }
      catch (Exception ex)
      {
        State.Error = ex;
      }
    }
    #endregion method ExecuteDelete

    #region method CanAddRole
    private bool _CanAddRole()
    {
      if (State?.IsBedsideAcquisition == true) return false;

      return true;
    }
    #endregion CanAddRole

    #region method _CreateRole
    private void _ExecuteAddRole()
    {
      no.Role role = new no.Role();
      role.RoleId = Guid.NewGuid();
      role.RoleName = _LoadString("NewRoleString");
      // New roles start with EditConfigPermission set to 1.
      role.EditConfigPermission = 1;
      // Must come before assigning SelectedRole, because the ListSelectedRole setter sets
      // SelectedRole to null and would discard the new role.
      ListSelectedRole = null;
      SelectedRole = role;
    }
    #endregion method _CreateRole

    #region method _ExecuteCancel
    private void _ExecuteCancel()
    {
      SelectedRole = null;
      ListSelectedRole = null;
    }
    #endregion method _ExecuteCancel

    #region method _CanCancel
    private bool _CanCancel()
    {
      return
        SelectedRole != null;
    }
    #endregion method _CanCancel

    #region method _CanSave
    private bool _CanSave()
    {
      if (State?.IsBedsideAcquisition == true) return false;

      // Needs an edited role with no Error text and a name that is unique among other roles after
      // trimming and lower-casing. For example, "Admin " clashes with "admin" on a different id.
      return SelectedRole != null &&
             string.IsNullOrEmpty(SelectedRole.Error) &&
             State.Roles.Count(r => r.RoleName.Trim().ToLower() == SelectedRole.RoleName.Trim().ToLower() &&
                                    r.RoleId != SelectedRole.RoleId) == 0;
    }
    #endregion method _CanSave

    #region _ExecuteSave
    private void _ExecuteSave()
    {
      if (SelectedRole == null)
        return;

      IMessageBoxService ms = _GetService<IMessageBoxService>();

      // A blank or whitespace-only name is reported and nothing is written.
      if (string.IsNullOrEmpty(SelectedRole.RoleName) ||
          string.IsNullOrWhiteSpace(SelectedRole.RoleName))
      {
        ms.ShowErrorMessage(_LoadString("SaveRoleString"),
                            _LoadString("RoleNameMissingError"));
        return;
      }
      // Only the first case-insensitive name match is checked; if it belongs to another id, the
      // save stops with the duplicate message.
      no.Role role = State.Roles.FirstOrDefault(g => g.RoleName.Trim().ToLower() == SelectedRole.RoleName.Trim().ToLower());
      if (role != null &&
          role.RoleId != SelectedRole.RoleId)
      {
        ms.ShowErrorMessage(_LoadString("SaveRoleString"),
                            _LoadString("DuplicateRoleNameError"));
        return;
      }

      try
      {
        using (new WaitCursor(false))
        {
          // An id not yet in State.Roles, as for a role from _ExecuteAddRole, means insert;
          // otherwise the role is updated.
          role = State.Roles.FirstOrDefault(r => r.RoleId == SelectedRole.RoleId);
          if (role == null)
            _PatientDataSource.InsertRole(SelectedRole);
          else
            _PatientDataSource.UpdateRole(SelectedRole);

        }
        SelectedRole = null;
        ListSelectedRole = null;
        State.RefreshStaticData(RefreshHint.Role);
      }
      catch (Exception ex)
      {
        State.Error = ex;
      }
    }
    #endregion _ExecuteSave

    #region Roles
    /// <summary>
    /// Read straight from State, so the list changes only when State reloads; bindings learn of it
    /// through the Roles notification in _StaticDataRefreshed.
    /// </summary>
    public no.Role[] Roles
    {
      get { return State.Roles; }
    }
    #endregion Roles

    #region ListSelectedRole
    no.Role _listSelectedRole;
    public no.Role ListSelectedRole
    {
      get { return _listSelectedRole; }
      set
      {
        _listSelectedRole = value;
        _SendPropertyChanged("ListSelectedRole");

        if (ListSelectedRole != null)
        {
          // The edit target is the result of Tools.Copy, not the list item itself.
          SelectedRole = Tools.Copy(ListSelectedRole);

        }
        else
        {
          SelectedRole = null;
        }
      }
    }
    #endregion ListSelectedRole

    #region SelectedRole
    no.Role _selectedRole;
    public no.Role SelectedRole
    {
      get { return _selectedRole; }
      set
      {
        // Only stores and notifies. Null means no role is being edited, which makes _CanCancel and
        // _CanSave return false.
        _selectedRole = value;
        _SendPropertyChanged("SelectedRole");
      }
    }
    #endregion SelectedRole

    #region _StaticDataRefreshed 
    protected override void _StaticDataRefreshed(RefreshHint hint)
    {
      // Reacts only when the Role bit is set in the hint flags.
      if ((hint & RefreshHint.Role) == RefreshHint.Role)
      {
        _SendPropertyChanged("Roles");
      }
    }
    #endregion method _StaticDataRefreshed
  }
}
