/*
 * Holds the user name and password typed into the LDAP login dialog; both start empty.
 */
using Toolbox.Utils;


namespace ralvaTra.Patient.ViewModels.Admin
{
    public class LdapLoginViewModel : ViewModelBase
    {
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
    }
}
