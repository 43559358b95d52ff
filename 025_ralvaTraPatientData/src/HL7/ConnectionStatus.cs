/*
 * Serializable record of one server's name, address, connection flag and last error text.
 */
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data.HL7
{
    /// <summary>
    /// Estado de la conexion con un servidor
    /// </summary>
    [DataContract]
    public class ConnectionStatus
    {
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public string ServerAddress { get; set; }
        [DataMember]
        public bool Connected { get; set; }
        [DataMember]
        public string Error { get; set; }

        /// <summary>
        /// A new status starts disconnected with an empty error string until the caller updates it.
        /// </summary>
        public ConnectionStatus(string name, string address)
        {
            ServerName = name;
            ServerAddress = address;
            Connected = false;
            Error = "";
        }
    }
}
