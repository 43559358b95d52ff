/*
 * Carries a photic command as a data contract: the action, an optional program to load, flash
 * frequency and intensity, and connection and playback state.
 */
using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class PhoticCommandInfo : IInfoBase
    {
        [DataMember]
        public PhoticProgram ProgramToLoad { get; set; }

        [DataMember]
        public bool IsPlayingPhoticProgram { get; set; }

        [DataMember]
        public string AssemblyName { get; set; }

        [DataMember]
        public string ClassName { get; set; }

        [DataMember]
        public PhoticCommandAction Action { get; set; }

        [DataMember]
        public bool IsConnected { get; set; }

        [DataMember]
        public bool IsFlashing { get; set; }

        [DataMember]
        public int FlashAtFrequency { get; set; }

        [DataMember]
        public int CurrentlyPlayingPhoticProgramItem { get; set; }

        [DataMember]
        public int Intensity { get; set; }

        /// <summary>
        /// InfoType is not a data member, so it is never serialized and always reports the photic
        /// command type after deserialization.
        /// </summary>
        public Guid InfoType
        {
            get { return InfoTypes.PhoticCommandInfo; }
        }

        public string UniqueId
        {
            get { throw new NotImplementedException(); }
        }
    }
}
