namespace ralvaTra.Patient.Data
{
    public enum ConnectionType
    {
        UserPasswordAuthentication = 0,
        DomainUserAuthentication = 1
    }
}
