/*
 * Exposes the fixed Guid of the admin user through a read-only static property that never changes
 * at runtime.
 */
using System;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// UserID block 0 - 999
    /// </summary>
    public static class Users
    {
        static readonly Guid _adminUserId = new Guid("E1CC65D6-719E-4CB3-ACD3-16E4DF91EC71");

        public static Guid AdminUserId
        {
            get { return _adminUserId; }
        }
    }
}
