using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// The reader and recorder ports the patient server announces at login, and the rewriting of
    /// addresses the server gives as "localhost" (itself) into the host of the connection used.
    /// </summary>
    public static class SignumPorts
    {
        public static int InternetReaderPort { get; private set; }

        public static int InternetRecorderPort { get; private set; }

        /// <summary>
        /// Takes the ports in the order of IPatientData.GetSignumPorts; the intranet ports are not
        /// used by the clients.
        /// </summary>
        public static void SetPorts(int intranetReaderPort, int internetReaderPort, int intranetRecorderPort, int internetRecorderPort)
        {
            InternetReaderPort = internetReaderPort;
            InternetRecorderPort = internetRecorderPort;
        }

        /// <summary>
        /// The export download address with a loopback host replaced by the connection's host.
        /// </summary>
        public static string GetDefaultExportConnection(IConnection connection, string source)
        {
            Uri uri;
            if (connection == null || !Uri.TryCreate(source, UriKind.Absolute, out uri) || !uri.IsLoopback)
                return source;
            return new UriBuilder(uri) { Host = connection.Host }.Uri.ToString();
        }

        /// <summary>
        /// The video host, or the connection's host when it is empty or the local computer.
        /// </summary>
        public static string GetDefaultVideoConnection(IConnection connection, string videoHost)
        {
            if (connection == null || !(string.IsNullOrWhiteSpace(videoHost) || videoHost == "localhost" || videoHost == "127.0.0.1"))
                return videoHost;
            return connection.Host;
        }
    }
}
