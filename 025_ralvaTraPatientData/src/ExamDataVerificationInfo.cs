/*
 * Container for exam validation results. ToString serializes the whole object with
 * Tools.DataContractSerialize and decodes the resulting bytes as UTF-8 text.
 */
using System;
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// The KnownType attributes let FENVEZA and video results travel inside the base-typed Results
    /// array.
    /// </summary>
    [DataContract]
    [KnownType( typeof( FENVEZAValidationResult ) )]
    [KnownType( typeof( VideoValidationResult ) )]
    public class ExamDataVerificationInfo
    {
        [DataMember]
        public ValidationResult[] Results { get; set; }

        public override string ToString() {
            return System.Text.Encoding.UTF8.GetString( Tools.DataContractSerialize( this ) );
        }
    }

    /// <summary>
    /// Results of a FENVEZA check; TimeStamp, Duration and BlockSize are serialized together with
    /// the inherited Result.
    /// </summary>
    [DataContract]
    public class FENVEZAValidationResult : ValidationResult
    {
        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public TimeSpan Duration { get; set; }

        [DataMember]
        public TimeSpan BlockSize { get; set; }
    }

    [DataContract]
    public class VideoValidationResult : ValidationResult
    {
        [DataMember]
        public int Offset { get; set; }

        [DataMember]
        public long Length { get; set; }

        [DataMember]
        public string FileName { get; set; }
    }

    /// <summary>
    /// Base type of every result; subclasses can travel in Results because of the KnownType list on
    /// ExamDataVerificationInfo.
    /// </summary>
    [DataContract]
    public class ValidationResult
    {
        [DataMember]
        public string Result { get; set; }
    }
}
