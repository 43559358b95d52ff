/*
 * Fixed name strings for several servers and one service; being const, their values are copied
 * into calling assemblies, which must be rebuilt after a change.
 */
namespace ralvaTra.Server.Data
{
    public static class ServerNames
    {
        public const string PatientServer = @"iFENVEZA.Patient.Server";
        public const string TaskServer = @"iFENVEZA.Patient.TaskServer";
        public const string ReaderServer = @"iFENVEZA.Reader.Server";
        public const string HomeRecorderServer = @"iFENVEZA.HomeRecorder.Server";
        public const string BSNService = @"Fenmerio.BSN.Service";
    }
}
