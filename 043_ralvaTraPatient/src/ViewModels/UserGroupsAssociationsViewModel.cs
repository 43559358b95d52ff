/*
 * Lets the user attach user groups to an item exposing membership info, or detach them, and offers
 * as DeniedUserGroups the groups whose ids the item does not permit. Whether each command can run
 * is decided by predicates supplied by the caller. Running a command calls an optional hook with
 * the selected group, changes Item.UserGroups, then raises a DeniedUserGroups change so bindings
 * read it again. On login, the visibility of the groups panel is derived from the desktop,
 * dual-connection and acquire flags of the state. Failures go to State.Error, except an
 * InvalidOperationException during removal, which is shown as an information message.
 */
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Patient.ViewModels
{
        public class UserGroupsAssociationsViewModel : PatientViewModelBase
        {
            private UserGroup _selectedUserGroup;

            public UserGroup SelectedUserGroup
            {
                get { return _selectedUserGroup; }
                set
                {
                    // A real change raises two notifications: listeners first see a null
                    // selection, then the new group.
                    if (_selectedUserGroup == value)
                        return;
                    _selectedUserGroup = null;
                    _SendPropertyChanged("SelectedUserGroup");
                    _selectedUserGroup = value;
                    _SendPropertyChanged("SelectedUserGroup");
                }
            }

            public IEnumerable<UserGroup> UserGroups
            {
                get {
                    // Until the state is ready this gives an empty array rather than the state's
                    // list.
                    if (State == null || !State.IsReady)
                    {
                        return new UserGroup[0];
                    }
                    return State.UserGroups;
                }
            }

            public IEnumerable<UserGroup> DeniedUserGroups
            {
                get { 
                    // Unlike UserGroups, this gives null when no item is set.
                    if (Item == null) 
                        return null;
                    // The query is lazy, so each enumeration checks PermittedUserGroupIds as it is
                    // at that moment. For example, groups A, B and C with permitted ids {B} yield
                    // A and C.
                    return this.UserGroups.Where(u => !this.Item.PermittedUserGroupIds.Contains(u.UserGroupId));
                }
            }

            private void _SendDeniedUserGroupsChanged()
            {
                _SendPropertyChanged("DeniedUserGroups");
            }

            private bool _isUserGroupsVisible;
            public bool IsUserGroupsVisible
            {
                get { return _isUserGroupsVisible; }
                set {
                    // The change is raised on every set, even when the value is the same.
                    _isUserGroupsVisible = value;
                    _SendPropertyChanged("IsUserGroupsVisible");
                }
            }


            private IMembershipInfo _item;
            /// <summary>
            /// Item may be Visit or Exam
            /// </summary>
            public IMembershipInfo Item
            {
                get { return _item; }
                set {
                    _item = value;
                    _SendPropertyChanged("Item");
                    // The denied list depends on Item, so its change is raised with every new
                    // item.
                    _SendDeniedUserGroupsChanged();
                }
            }

            public Command AddUserGroupToItemCommand { get; private set; }
            public Command RemoveUserGroupFromItemCommand { get; private set; }

            private Action<UserGroup> _preAdd;
            private Action<UserGroup> _preRemove;

            public UserGroupsAssociationsViewModel(PatientStateManager state, 
                Func<bool> canAddConditions, Func<bool> canRemoveConditions, 
                Action<UserGroup> preAdd = null, 
                Action<UserGroup> preRemove = null)
                :
                base(state, true)
            {
                // Both predicates must be non-null, because a null one fails here in the
                // constructor, when the method group is bound.
                AddUserGroupToItemCommand = new Command(canAddConditions.Invoke, _ExecuteAddUserGroupToItem);
                RemoveUserGroupFromItemCommand = new Command(canRemoveConditions.Invoke, _ExecuteRemoveUserGroupFromItem);
                _preAdd = preAdd;
                _preRemove = preRemove;
            }

            protected override void _LoggedIn(object sender, EventArgs e)
            {
                try
                {
                    bool visible = true;
                    // Only a desktop that is neither dual-connected nor acquiring hides the
                    // groups. For example, a desktop that is acquiring still shows them.
                    if (State.IsDesktop && !State.IsDualConnection && !State.IsAcquire)
                    {
                        visible = false;
                    }
                    IsUserGroupsVisible = visible;
                }
                catch(Exception ex)
                {
                    _Logger.Error(ex);
                }
            }

            private void _ExecuteAddUserGroupToItem()
            {
                try
                {
                    // The hook runs before the change. If it throws, the add is skipped and the
                    // exception ends up in State.Error.
                    if (_preAdd != null)
                        _preAdd(SelectedUserGroup);
                    _AddUserGroupToItem(SelectedUserGroup);
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }

            private void _ExecuteRemoveUserGroupFromItem()
            {
                try
                {
                    if (_preRemove != null)
                        _preRemove(SelectedUserGroup);
                    _RemoveUserGroupFromItem(SelectedUserGroup);
                }
                catch (InvalidOperationException ex)
                {
                    // An InvalidOperationException from the hook or from the removal reaches the
                    // user as an information message with its text, and is not set as a state
                    // error.
                    _GetService<IMessageBoxService>().ShowInfoMessage(string.Empty, ex.Message);
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }

            private void _AddUserGroupToItem(UserGroup userGroup)
            {
                // The group is added even if SelectedUserGroup is null; nothing here checks it.
                this.Item.UserGroups.Add(userGroup);
                _SendDeniedUserGroupsChanged();
            }

            private void _RemoveUserGroupFromItem(UserGroup userGroup)
            {
                this.Item.UserGroups.Remove(userGroup);
                _SendDeniedUserGroupsChanged();
            }

            /// <summary>
            /// A static data refresh triggers nothing here. The group lists are only recomputed
            /// from State when they are read.
            /// </summary>
            protected override void _StaticDataRefreshed(RefreshHint hint)
            {

            }
        }
}
