using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Describes a noise by its type, mean value in volt and its std. deviation.
    /// </summary>
    [DataContract]
    public class NoiseDescription
    {
        /// <summary>
        /// Plain data contract with no range checks. A negative STD or any mean passes through
        /// unchanged.
        /// </summary>
        [DataMember]
        public NoiseTypes NoiseType
        {
            get;
            set;
        }

        [DataMember]
        public double Mean
        {
            get;
            set;
        }

        [DataMember]
        public double STD
        {
            get;
            set;
        }
    }
}
