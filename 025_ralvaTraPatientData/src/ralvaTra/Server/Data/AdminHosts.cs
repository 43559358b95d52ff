namespace ralvaTra.Server.Data
{
    /// <summary>
    /// Fixed names for the admin endpoints; each host name is expected to be appended under the
    /// named-pipe base address, so changing one breaks any client that uses it.
    /// </summary>
    public class AdminHosts
    {
        public static string NamedPipeBaseAddress
        {
            get { return @"net.pipe://localhost/ServerAdmin"; }
        }

        public static string PatientAdminHostName { get { return "Patient"; } }

        public static string ReaderAdminHostName { get { return "Reader"; } }

        public static string TaskAdminHostName { get { return "Task"; } }

        public static string RenderAppAdminHostName { get { return "RenderApp"; } }

        public static string RemoteControlAdminHostName { get { return "RemoteControl"; } }
    }
}
