using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Contains stuff relative to the current exam
    /// server connections
    /// </summary>
    [DataContract]
    public class RemoteControlServiceServerConnectionInfo : IInfoBase
    {
        /// <summary>
        /// Exam id of the server in concern
        /// </summary>
        [DataMember]
        public Guid ExamId { get; set; }


        /// <summary>
        /// Proper connection status of the server
        /// </summary>
        [DataMember]
        public RemoteControlServiceConnectionStatus ProperServerConnection { get; set; }


        /// <summary>
        /// Gets info type
        /// </summary>
        public Guid InfoType
        {
            // Fixed for the type and does not depend on the instance.
            get { return InfoTypes.RemoteControlServiceServerConnectionInfo; }
        }

        /// <summary>
        /// Gets unique id
        /// </summary>
        public string UniqueId 
        {
            // The exam id is the key, so two instances for the same exam have the same unique id.
            get { return ExamId.ToString(); }
        }
    }
}
