/*
 * Data-contract result of the interpreter: a numeric result as a double, together with a version
 * string.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class FENVEZAInterpreterResult
    {
        [DataMember]
        public string Version { get; set; } 
        [DataMember]
        public double Result { get; set; } 
    }
}
