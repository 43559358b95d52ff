/*
 * Exposes the fixed Guid of the default user group through a read-only static property that never
 * changes at runtime.
 */
using System;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// UsergroupID block 0 - 999
    /// </summary>
    public static class UserGroups
    {
        static readonly Guid _defaultUserGroupId = new Guid("E1CC65D6-719E-4CB3-ACD3-16E4DF91EC73");

        public static Guid DefaultUserGroupId
        {
            get { return _defaultUserGroupId; }
        }
    }
}
