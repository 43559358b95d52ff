using System;
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Describes a signal by name, waveform type, frequency and amplitude. All four are serialized.
    /// </summary>
    [DataContract]
    public class SignalConfiguration : ICloneable
    {
        /// <summary>
        /// Gets or sets the name of the signal.
        /// </summary>
        [DataMember]
        public string SignalName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the signal. Type can be like sine wave, square wave, ramp....
        /// </summary>
        [DataMember]
        public SignalTypes Type
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the signal frequency.
        /// </summary>
        [DataMember]
        public double Frequency
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the signal amplitude.
        /// </summary>
        [DataMember]
        public double Amplitude
        {
            get;
            set;
        }

        public object Clone()
        {
            return this.Clone<SignalConfiguration>();
        }

        public override bool Equals(Object obj)
        {
            SignalConfiguration conf = obj as SignalConfiguration;
            // SignalName is ignored, so configurations that differ only in name compare equal.
            // Doubles are compared exactly, so a NaN frequency or amplitude never matches, not
            // even itself.
            return conf != null && Amplitude == conf.Amplitude && Frequency == conf.Frequency && Type == conf.Type; 
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = Type.GetHashCode();
                hash = hash * 31 + (Frequency == 0 ? 0 : Frequency.GetHashCode());
                hash = hash * 31 + (Amplitude == 0 ? 0 : Amplitude.GetHashCode());
                return hash;
            }
        }
    }
}
