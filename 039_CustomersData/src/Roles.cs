using System;

namespace Customers.Data
{
    /// <summary>
    /// Defines the roles for our users.
    /// </summary>
    public static class Roles
    {
        /// <summary>
        /// Role identifiers are fixed Guids; this one must match the stored admin role.
        /// </summary>
        public static readonly Guid Admin = new Guid("623fa4be-a7b0-45a5-b9c2-2f991ec1da5a");
    }
}
