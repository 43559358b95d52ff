/*
 * Carries an assembly name and a class name as task parameters, and turns them into a UTF-8 string
 * and back through the data-contract helpers in Tools.
 */
using System.Text;
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class ConnectivityTaskParameters
    {
        [DataMember]
        public string IDataAccessAssemblyName { get; set; }
        [DataMember]
        public string IDataAccessClassName { get; set; }

        public string Serialize()
        {
            // Deserialize passes the same true flag and UTF-8 encoding as this method, which keeps
            // the round trip symmetric.
            return Encoding.UTF8.GetString(Tools.DataContractSerialize(this, GetType(), true));
        }
        public static ConnectivityTaskParameters Deserialize(string serialized)
        {
            return (ConnectivityTaskParameters)Tools.DataContractDeserialize(Encoding.UTF8.GetBytes(serialized), typeof(ConnectivityTaskParameters), true);
        }
    }
}
