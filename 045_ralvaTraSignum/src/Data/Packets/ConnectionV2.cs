using System.Runtime.Serialization;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// A connection as stored in a connection list whose version header says 2; loading copies
    /// each into a ConnectionV1 (CopyTo) and saves the list again as version 1.
    /// </summary>
    [DataContract]
    public class ConnectionV2 : Connection
    {
        /// <summary>
        /// Display name of ConnectionType; set from the connection type list on load, not stored.
        /// </summary>
        public string ConnectionTypeName { get; set; }
    }
}
