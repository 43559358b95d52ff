using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// Written before the connection array in the connection list file; a new header carries the
    /// version the list is written in (1: ConnectionV1[]).
    /// </summary>
    [DataContract]
    public class ConnectionVersionHeader
    {
        [DataMember]
        public int Version { get; set; } = 1;
    }
}
