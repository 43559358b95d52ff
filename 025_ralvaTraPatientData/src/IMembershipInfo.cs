/*
 * Declares group-based access: permitted group ids, an observable group list filled from the
 * available groups, and a per-user permission check.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ralvaTra.Patient.Data
{
    public interface IMembershipInfo
    {
        IEnumerable<Guid> PermittedUserGroupIds { get; }
        ObservableCollection<UserGroup> UserGroups { get; }

        void PopulateUserGroups(IEnumerable<UserGroup> availableUserGroups);

        bool IsUserAllowed(IUserInfo user);
    }
}
