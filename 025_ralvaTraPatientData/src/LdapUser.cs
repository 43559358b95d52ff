/*
 * Plain holder for an LDAP account as read for syncing: names, description, groups, an enabled
 * flag, an optional password-expiry time and a context user-group id.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Collections.Generic;
using log4net;

namespace ralvaTra.Patient.Data
{
    public class LdapUser
    {
        public string UserName { get; set; }
        public string GivenName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public List<LdapGroup> LdapGroups { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime? PasswordExpired { get; set; }
        public Guid ContextUserGroupId { get; set; }
    }
}
