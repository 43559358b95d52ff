/*
 * Carries a list of SpiNumericData values in a data contract, with ParameterList as its only
 * serialised member.
 */
using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// For alarm messages to display impedance values in helper application.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class VitalSignsNumericParametersList : ralvaTra.Patient.Extensions.IInfoBase
    {


        /// <summary>
        /// Leaves ParameterList null; only the other constructor creates a list.
        /// </summary>
        public VitalSignsNumericParametersList()
        {
        }

        // Serializable version
        public VitalSignsNumericParametersList(List<VitalSignsCommon.SpiNumericData> paramList)
        {
            // A null paramList gives an empty list. Each item is passed to the SpiNumericData
            // constructor, so the list holds new objects rather than the caller's.
            ParameterList = new List<VitalSignsCommon.SpiNumericData>();
            if (paramList != null)
            {
                foreach (VitalSignsCommon.SpiNumericData item in paramList)
                {
                    ParameterList.Add(new VitalSignsCommon.SpiNumericData(item));
                }
            }
        }

        public Guid InfoType
        {
            get { return InfoTypes.VitalSignsNumericParametersList; }
        }
        public string UniqueId
        {
            get { return ""; }
        }

        [System.Runtime.Serialization.DataMember]
        public List<VitalSignsCommon.SpiNumericData> ParameterList { get; set; }
    }
}
