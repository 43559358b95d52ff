using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// What the patient server tells a client about itself.
    /// </summary>
    [DataContract]
    public class ServerInfo
    {
        /// <summary>
        /// TimeZoneInfo id of the server's time zone.
        /// </summary>
        [DataMember]
        public string ServerTimeZoneId { get; set; }
    }
}
