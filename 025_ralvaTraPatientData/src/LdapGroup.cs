/*
 * Plain holder for an LDAP group's name, full name and description.
 */
using ralvaTra.Patient.Extensions;
using log4net;

namespace ralvaTra.Patient.Data
{
    public class LdapGroup
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
    }
}
