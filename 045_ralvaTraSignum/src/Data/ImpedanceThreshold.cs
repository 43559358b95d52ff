using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Impedance reject threshold
    /// </summary>
    [DataContract]
    public class ImpedanceThreshold : IInfoBase
    {
        public Guid InfoType
        {
            get
            {
                // The type id is fixed, so every instance reports the same InfoType.
                return InfoTypes.ImpedanceThreshold;
            }
        }

        /// <summary>
        /// Kept as an int, while ImpedanceResults.Threshold is a double.
        /// </summary>
        [DataMember]
        public int Threshold { get; set; }

        /// <summary>
        /// All instances share this id, so two thresholds cannot be told apart by UniqueId.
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
