/*
 * Serializable record of one server's name and address, whether it is connected, and the last
 * error text.
 */
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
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
        /// A new status starts disconnected, with an empty, non-null error text.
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
