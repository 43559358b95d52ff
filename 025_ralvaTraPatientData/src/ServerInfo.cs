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

        /// <summary>
        /// Id of the patient server (the ServerId its exams carry).
        /// </summary>
        [DataMember]
        public System.Guid ServerId { get; set; }

        /// <summary>
        /// The server's UTC clock (DateTime ticks) when it made this info.
        /// </summary>
        [DataMember]
        public long ServerUtcTimeTicks { get; set; }
    }
}
