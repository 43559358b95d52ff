/*
 * Login kinds for a connection; UserPassword, UserPass and DomainUser are aliases for values 0 and
 * 1.
 */
namespace ralvaTra.Patient.Data
{
    public enum ConnectionType
    {
        UserPasswordAuthentication = 0,
        DomainUserAuthentication = 1,
        UserPassword = UserPasswordAuthentication,
        UserPass = UserPasswordAuthentication,
        DomainUser = DomainUserAuthentication,
        iAgnosMobile = 2
    }
}
