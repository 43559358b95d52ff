using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// The modules daisy-chained to a Stratus amplifier: how many, and their unique ids.
    /// </summary>
    [DataContract]
    public class DaisyChainInfo : IInfoBase
    {
        [DataMember] public int ModuleCount { get; set; }
        [DataMember] public List<string> UniqueModuleIds { get; set; }

        public Guid InfoType
        {
            get { return InfoTypes.DaisyChainInfo; }
        }

        public string UniqueId
        {
            get { return InfoType.ToString(); }
        }
    }
}
