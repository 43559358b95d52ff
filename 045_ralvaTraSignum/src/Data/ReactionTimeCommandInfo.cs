using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Info class for signalizing the reaction time measurement device (ACAD)
    /// </summary>
    [DataContract]
    public class ReactionTimeCommandInfo : IInfoBase
    {
        [DataMember]
        public ReactionTimeAction Action { get; set; }
        [DataMember]
        public DateTime _stimulateTime;

        public Guid InfoType
        {
            get { return InfoTypes.ReactionTimeCommandInfo; }
        }

        /// <summary>
        /// A command has no identity (as PhoticCommandInfo); reading UniqueId throws.
        /// </summary>
        public string UniqueId
        {
            get { throw new NotImplementedException(); }
        }

        public ReactionTimeCommandInfo()
        {
            // new DateTime() equals DateTime.MinValue. Deserialization skips constructors and
            // leaves the same value when the member is absent.
            _stimulateTime = new DateTime();
        }
        public ReactionTimeCommandInfo(DateTime stimulateTime)
        {
            _stimulateTime = stimulateTime;
        }
    }

}
