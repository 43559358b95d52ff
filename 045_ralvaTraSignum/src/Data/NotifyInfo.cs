using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;


namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Information requested by amplifier driver upon 
    /// establishment of communication and data exchanges
    /// </summary>
    [DataContract]
    public class NotifyInfo : IInfoBase
    {
        [DataMember]
        public Guid NotifyTypeId
        {
            get;
            set;
        }

        /// <summary>
        /// The type is taken from NotifyTypeId, so it varies per instance instead of being a fixed
        /// constant.
        /// </summary>
        public Guid InfoType
        {
            get
            {
                return NotifyTypeId;
            }
        }
        /// <summary>
        /// Every instance returns the same UniqueId, so this id cannot tell two notifications
        /// apart.
        /// </summary>
        public string UniqueId
        {
            get
            {
                return "";
            }
        }
    }

}
