/*
 * A serializable request naming, through InfoTypeRequested, the info type wanted from the
 * recorder. Its UniqueId returns string.Empty for every instance.
 */
using ralvaTra.Localization;
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class RequestInfoFromRecorder : IInfoBase
    {
        public Guid InfoType
        {
            get { return InfoTypes.RequestInfoFromRecorder; }
        }

        public string UniqueId
        {
            get { return string.Empty; }
        }

        [DataMember]
        public Guid InfoTypeRequested { get; set; }
    }
}
