namespace ralvaTra.Server.Data
{
    /// <summary>
    /// Fixed names for the admin endpoints; each host name is expected to be appended under the
    /// named-pipe base address, so changing one breaks any client that uses it.
    /// </summary>
    public class AdminHosts
    {
        /// <summary>
        /// Base address shared by all admin hosts; each host name below is appended to it to form a
        /// distinct local named-pipe endpoint, so changing it breaks every admin client.
        /// </summary>
        public static string NamedPipeBaseAddress => @"net.pipe://localhost/ServerAdmin";
        /// <summary>
        /// Host name of the patient admin host; must stay unique among these names.
        /// </summary>
        public static string PatientAdminHostName => "Patient";
        /// <summary>
        /// Host name of the reader admin host.
        /// </summary>
        public static string ReaderAdminHostName => "Reader";
        /// <summary>
        /// Host name of the task server admin host.
        /// </summary>
        public static string TaskAdminHostName => "Task";
        /// <summary>
        /// Host name of the render app admin host.
        /// </summary>
        public static string RenderAppAdminHostName => "RenderApp";
        /// <summary>
        /// Host name of the remote control server admin host.
        /// </summary>
        public static string RemoteControlAdminHostName => "RemoteControl";
    }
}
