/*
 * Pairs a Guid that names a kind of info with a raw byte payload, both marked as data members so
 * the pair serializes as one data contract.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Data
{
    [DataContract] 
    public class ConfigBytes
    {
        public ConfigBytes(System.Guid infoType, byte[] info)
        {
            InfoType = infoType;
            InfoData = info;
        }

        [DataMember]
        public System.Guid InfoType { get; set; }

        [DataMember]
        public byte[] InfoData { get; set; }
    }
}
