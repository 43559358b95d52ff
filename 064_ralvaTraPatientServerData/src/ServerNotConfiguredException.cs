using System;

namespace ralvaTra.Patient.Server.Data
{
    public class ServerNotConfiguredException : NullReferenceException
    {
        
    }
}
