/*
 * Extends the user-group editor with a sorted, filterable view of State.UserGroups, driven by a
 * separate filter view model. The view source is built on the dispatcher and re-pointed at
 * State.UserGroups when user-group data refreshes. It is also refreshed whenever the filter view
 * model raises any property change while a user is logged in.
 */
using System;
using ralvaTra.Patient.Data;
using no = ralvaTra.Patient.Data;
using Toolbox.Utils;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using System.Windows.Data;

namespace ralvaTra.Patient.ViewModels.Admin
{
  public class UserGroupViewModel2 : UserGroupViewModel
  {
    CollectionViewSource _userGroupsViewSource;
    public CollectionViewSource UserGroupsViewSource
    {
      get { return _userGroupsViewSource; }
      set {
        _userGroupsViewSource = value;
        _SendPropertyChanged("UserGroupsViewSource");
      }
    }

    UserAdminFilterViewModel _filterViewModel;

    public UserGroupViewModel2(no.IPatientData source,
      PatientStateManager state,
      UserAdminFilterViewModel userAdminFilterViewModel) : base(source, state)
    {
      _filterViewModel = userAdminFilterViewModel;

      _filterViewModel.PropertyChanged += async (object sender, PropertyChangedEventArgs e) =>
      {
        if (!State.LoginViewModel.IsLoggedIn) return;

        try
        {
          // Refresh reruns _OnFilterUserGroups for every item, on the dispatcher thread.
          await _DispatcherInvokeAsync(() => UserGroupsViewSource.View.Refresh());
        }
        catch(Exception ex)
        {
          State.Error = ex; 
        }
      };

      _DispatcherInvoke(() =>
      {
        UserGroupsViewSource = new CollectionViewSource();
        UserGroupsViewSource.Source = State.UserGroups;
        UserGroupsViewSource.SortDescriptions.Add(
          new SortDescription("Name", ListSortDirection.Ascending));
        UserGroupsViewSource.Filter +=
          new FilterEventHandler(_OnFilterUserGroups);
      });
    }

    protected override void _StaticDataRefreshed(RefreshHint hint)
    {
      if ((hint & RefreshHint.UserGroup) == RefreshHint.UserGroup)
      {
        _DispatcherInvoke(() =>
        {
          // Re-pointing Source picks up whatever collection State.UserGroups holds at this point.
          UserGroupsViewSource.Source = State.UserGroups;
        });
      }
      base._StaticDataRefreshed(hint);
    }

    private void _OnFilterUserGroups(object sender, FilterEventArgs e)
    {
      // While a group is being edited, every row stays visible regardless of the filter text.
      if (SelectedGroup != null)
      {
        e.Accepted = true;
        return;
      }

      if (string.IsNullOrWhiteSpace(_filterViewModel.FilterText))
      {
        e.Accepted = true;
        return;
      }

      // Case-insensitive substring match on Name; for example, the filter "ward" accepts "Ward A".
      e.Accepted = (e.Item as no.UserGroup).Name.ToLower().Contains(
        _filterViewModel.FilterText.ToLower());
    }
  }
}
