/*
 * A serializable info record carrying a single plugged-in flag. Its UniqueId is the string form of
 * its own info type GUID, so every instance reports the same id.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class LaptopPluggedInInfo : IInfoBase
    {
        public LaptopPluggedInInfo(bool isPluggedIn)
        {
            IsPluggedIn = isPluggedIn;
        }

        [DataMember]
        public bool IsPluggedIn { get; set; }

        public Guid InfoType
        {
            get { return InfoTypes.LaptopPluggedInInfo; }
        }

        public string UniqueId
        {
            get { return InfoTypes.LaptopPluggedInInfo.ToString(); }
        }
    }
}
