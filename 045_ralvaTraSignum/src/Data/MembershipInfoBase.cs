/*
 * Tracks which user groups may use an item and whether a user belongs to one of them. Only the
 * list of permitted group ids is serialized. The observable collection of UserGroup objects is
 * built from it by PopulateUserGroups or assigned through UserGroups. Adding, removing or
 * replacing groups in the collection updates the id list through the change handler. Assigning a
 * new collection replaces the ids with that collection's ids.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class MembershipInfoBase 
        : SignumDataBase, IMembershipInfo
    {
        /// <summary>
        /// The only serialized membership data; the group objects are rebuilt from it after
        /// loading.
        /// </summary>
        [DataMember]
        private System.Collections.Generic.List<System.Guid> _permittedUserGroupIds;
        private ObservableCollection<ralvaTra.Patient.Data.UserGroup> _userGroups;

        public System.Collections.Generic.IEnumerable<System.Guid> PermittedUserGroupIds
        {
            get { return _permittedUserGroupIds; }
            private set
            {
                // Stores a new List copy of the sequence, so later edits do not touch the caller's
                // sequence.
                _permittedUserGroupIds = value.ToList();
                _SendPropertyChanged("PermittedUserGroupIds");
            }
        }

        public ObservableCollection<ralvaTra.Patient.Data.UserGroup> UserGroups
        {
            get
            {
                return _userGroups;
            }
            set
            {
                if (value == null)
                    return;
                // Assigning an equal or null collection is ignored, so no notification fires. Note
                // that an assigned collection is hooked to the change handler in place of the old one.
                if (_userGroups != null && _userGroups.SequenceEqual(value))
                     return;

                // The old collection is unhooked so its later edits no longer change this object's
                // ids.
                if (_userGroups != null)
                    _userGroups.CollectionChanged -= _UserGroupsCollectionChanged;
                _userGroups = value;
                _userGroups.CollectionChanged += _UserGroupsCollectionChanged;
                _SendPropertyChanged("UserGroups");

                if (_userGroups != null)
                {
                    // The ids are replaced wholesale by the new collection's ids, in collection
                    // order.
                    PermittedUserGroupIds = _userGroups.Select(u => u.UserGroupId).ToList();
                }
            }
        }

        /// <summary>
        /// A null sequence gives an empty id list. The collection starts empty and hooked, so
        /// additions to it add ids.
        /// </summary>
        public MembershipInfoBase(System.Collections.Generic.IEnumerable<System.Guid> permittedUserGroupIds)
        {
            if (permittedUserGroupIds == null)
            {
                _permittedUserGroupIds = new System.Collections.Generic.List<System.Guid>();
            }
            else
            {
                _permittedUserGroupIds = permittedUserGroupIds.ToList();
            }
            _userGroups = new ObservableCollection<ralvaTra.Patient.Data.UserGroup>();
            _userGroups.CollectionChanged += _UserGroupsCollectionChanged;
        }

        /// <summary>
        /// Rebuilds the collection from the available groups whose id is permitted, without raising
        /// notifications or changing the ids. With ids {A,B} and available groups {A,C}, the
        /// collection holds only A while the ids stay {A,B}. PermittedUserGroupIds can be null
        /// after loading a file that has no such member, hence the guard.
        /// </summary>
        public void PopulateUserGroups(System.Collections.Generic.IEnumerable<ralvaTra.Patient.Data.UserGroup> availableUserGroups)
        {
            if (PermittedUserGroupIds == null)
            {
                _permittedUserGroupIds = new System.Collections.Generic.List<System.Guid>();
            }
            if (_userGroups != null)
            {
                _userGroups.CollectionChanged -= _UserGroupsCollectionChanged;
            }
            _userGroups = new ObservableCollection<ralvaTra.Patient.Data.UserGroup>(availableUserGroups.Where(x => PermittedUserGroupIds.Contains(x.UserGroupId)));
            _userGroups.CollectionChanged += _UserGroupsCollectionChanged;
        }

        /// <summary>
        /// Empties only the id list; the group collection and listeners are left untouched.
        /// </summary>
        public void ClearPermittedUserGroups()
        {
            _permittedUserGroupIds.Clear();
        }

        /// <summary>
        /// Skips ids already present, so the list holds each id at most once.
        /// </summary>
        protected void _AddUserGroup(System.Guid newUserGroupId)
        {
            if (!_permittedUserGroupIds.Contains(newUserGroupId))
            {
                _permittedUserGroupIds.Add(newUserGroupId);
            }
        }

        private void _RemoveUserGroup(System.Guid userGroupId)
        {
            _permittedUserGroupIds.Remove(userGroupId);
        }

        /// <summary>
        /// Keeps the ids in step with collection edits. A Replace of group A by B adds B's id and
        /// removes A's. Every handled change then raises "Perspective" and "UserGroups".
        /// </summary>
        private void _UserGroupsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Move only reorders the groups, so the ids stay as they are.
            if (e.Action == NotifyCollectionChangedAction.Move)
                return;
            // A Reset, which Clear() raises, carries no items, so the ids are matched against the
            // groups left in the collection instead.
            if (e.Action == NotifyCollectionChangedAction.Reset)
                _permittedUserGroupIds.RemoveAll(id => !((ObservableCollection<ralvaTra.Patient.Data.UserGroup>)sender).Any(g => g.UserGroupId == id));
            if (e.NewItems != null)
            {
                foreach (ralvaTra.Patient.Data.UserGroup g in e.NewItems)
                {
                    _AddUserGroup(g.UserGroupId);
                }
            }
            if (e.OldItems != null)
            {
                foreach (ralvaTra.Patient.Data.UserGroup g in e.OldItems)
                {
                    _RemoveUserGroup(g.UserGroupId);
                }
            }
            _SendPropertyChanged("Perspective");
            _SendPropertyChanged("UserGroups");
        }

        /// <summary>
        /// Admins always pass; anyone else needs at least one group id in common with the permitted
        /// list.
        /// </summary>
        public virtual  bool IsUserAllowed(IUserInfo user)
        {
            return user.Admin || user.UserGroupIds.Intersect(PermittedUserGroupIds).Count() > 0;
        }

        /// <summary>
        /// Unhooks before clearing, so the Reset raised by Clear does not strip the ids or raise
        /// notifications during disposal.
        /// </summary>
        public override void Dispose()
        {
            if (_userGroups != null)
            {
                _userGroups.CollectionChanged -= _UserGroupsCollectionChanged;
                _userGroups.Clear();
            }
            base.Dispose();
        }
    }
}
