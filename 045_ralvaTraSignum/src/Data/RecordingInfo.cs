/*
 * Recording state that can be serialized and holds the current exam id; a null id is left out of
 * output.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class RecordingInfo
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Guid? CurrentExamId { get; set; }
    }
}
