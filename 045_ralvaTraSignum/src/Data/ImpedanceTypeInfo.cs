using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class ImpedanceTypeInfo : IInfoBase
    {

        public Guid InfoType
        {
            get
            {
                // The type id is fixed, so every instance reports the same InfoType.
                return InfoTypes.ImpedanceTypeInfo;
            }
        }

        [DataMember]
        public ImpedanceViewType Type { get; set; }

        /// <summary>
        /// Derived from the constant type id, so all instances share one UniqueId and cannot be
        /// told apart by it.
        /// </summary>
        public string UniqueId
        {
            get
            {
                //this is not very clean, but since it is singleton an uniqueid constant
                //should be as good as it gets
                return InfoType.ToString();
            }
        }
    }
}
