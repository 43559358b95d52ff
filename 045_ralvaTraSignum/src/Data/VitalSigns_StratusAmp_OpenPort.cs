/*
 * Serializable message carrying a serial port number and VitalSignsCommon serial settings,
 * identified by the open-port Guid from InfoTypes; InfoType and UniqueId are computed getters
 * without DataMember, so they are not serialized.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class VitalSigns_StratusAmp_OpenPort : IInfoBase
    {
        public Guid InfoType
        {
            get { return InfoTypes.VitalSigns_StratusAmp_OpenPort; }
        }

        public string UniqueId
        {
            get { return ""; }
        }

        [DataMember]
        public int SerialIOport { get; set; }

        [DataMember]
        public VitalSignsCommon.SerialIOsettings SerialIOsettings { get; set; }
    }
}
