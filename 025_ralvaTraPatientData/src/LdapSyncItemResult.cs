/*
 * Data-contract row describing the outcome of syncing one LDAP user. It pairs the user and full
 * names with the LDAP display name and a details text.
 */
using ralvaTra.Patient.Extensions;
using System.Runtime.Serialization;
using log4net;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class LdapSyncItemResult
    {
        /// <summary>
        /// Takes the user name and the full name from the LDAP entry itself.
        /// </summary>
        public LdapSyncItemResult(LdapUser ldapUser, string details)
        {
            UserName = ldapUser.UserName;
            FullName = ldapUser.DisplayName;
            LdapFullName = ldapUser?.DisplayName == null ? "-" : ldapUser.DisplayName;
            Description = details;
        }

        /// <summary>
        /// Takes the user name and the full name from the local User. LdapFullName still comes from
        /// the LDAP entry, or is "-" when the entry or its display name is null.
        /// </summary>
        public LdapSyncItemResult(LdapUser ldapUser, User user, string details)
        {
            UserName = user.Login;
            FullName = user.Name;
            LdapFullName = ldapUser?.DisplayName == null ? "-" : ldapUser.DisplayName;
            Description = details;
        }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public string LdapFullName { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
