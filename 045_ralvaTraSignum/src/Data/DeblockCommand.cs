/*
 * Command with no payload, told apart only by its fixed InfoType; no member is marked DataMember,
 * so none is serialized.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class DeblockCommand : IInfoBase
    {
        public Guid InfoType
        {
            get { return InfoTypes.DeblockCommand; }
        }

        public string UniqueId
        {
            get { return ""; }
        }
    }
}
