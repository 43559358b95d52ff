/*
 * Task parameters holding stream numbers, a database-update flag and the user's access level. They
 * are serialized to a UTF-8 data-contract string and read back with the generic Tools helpers.
 */
using ralvaTra.Patient.Extensions;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{ 
    [DataContract]
    public class DeleteVideoTaskParameters
    {
        /// <summary>
        /// These initializers apply to objects created with new, which start with an empty list and
        /// UpdateDatabaseInfo set to false.
        /// </summary>
        [DataMember]
        public List<ushort> StreamNos = new List<ushort>();
        [DataMember]
        public bool UpdateDatabaseInfo = false;
        [DataMember]
        public AccessLevel UserAccessLevel;

        public string Serialize()
        {
            return Encoding.UTF8.GetString(Tools.DataContractSerialize<DeleteVideoTaskParameters>(this));
        }

        public static DeleteVideoTaskParameters Deserialize(string serialized)
        {
            return Tools.DataContractDeserialize<DeleteVideoTaskParameters>(Encoding.UTF8.GetBytes(serialized));
        }


    }
}
