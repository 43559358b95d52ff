/*
 * Keeps one impedance value per electrode label, matched without regard to case, plus a threshold,
 * and serializes them as a data contract. AddorUpdate and Remove keep at most one channel per
 * label. GetImpedance reads a value back and clamps its whole part at 99. Private properties
 * marked Compatibility accept data written under the plain member names and only fill a field that
 * is still empty.
 */
using Toolbox.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class ImpedanceResults
    {
        [DataMember]
        private List<ImpedanceChannel> _channels = new List<ImpedanceChannel>();

        /// <summary>
        /// Adds or updates the impedance value by label.
        /// </summary>
        /// <param name="label">The label that this impedance value assosiated with.</param>
        /// <param name="value">The value of the impedance.</param>
        public void AddorUpdate(String label, double value)
        {
            // Matching ignores case, so "Cz" and "CZ" update the same channel instead of adding a
            // second one.
            var channel = _channels.FirstOrDefault(x => x.LabelName.Equals(label,StringComparison.OrdinalIgnoreCase));
            if (channel == null)
            {
                channel = new ImpedanceChannel(label, value);
                _channels.Add(channel);
            }
            else
            {
                // Updating goes through the Value setter, so listeners get a "Value" property
                // change for the existing channel.
                channel.Value = value;
            }
        }

        /// <summary>
        /// Removes an impedance channel by label.
        /// </summary>
        /// <param name="label">The label that this impedance value assosiated with.</param>
        public void Remove(String label)
        {
            var channel = _channels.FirstOrDefault(x => x.LabelName.Equals(label, StringComparison.OrdinalIgnoreCase));
            if (channel != null)
            {
                // Only the first match is removed. AddorUpdate never creates duplicates, but a
                // list assigned through Channels could hold more than one.
                _channels.Remove(channel);
            }
        }

        [IgnoreDataMember]
        public List<ImpedanceChannel> Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }

        /// <summary>
        /// Members without Order are read first, so _channels is already set when this runs.
        /// DataContractSerializer does not run field initializers, so _channels is null only when
        /// its own member was absent, and only then does the "Channels" list fill it. Reading gives
        /// null, and EmitDefaultValue=false keeps it out of the output.
        /// </summary>
        [DataMember(Name = "Channels", Order = 100, IsRequired = false, EmitDefaultValue = false)]
        private List<ImpedanceChannel> CompatibilityChannels
        {
            get { return null; }
            set { if (_channels == null) _channels = value; }
        }

        [DataMember]
        public double Threshold { get; set; }

        public byte[] GetImpedanceLEDStaus()
        {
            return null;
        }

        public double GetImpedance(string labelName)
        {
            if (Channels != null)
            {
                var channel = Channels.FirstOrDefault(x => x.LabelName.Equals(labelName, StringComparison.OrdinalIgnoreCase));
                if (channel != null)
                {
                    // Above 99 the whole part is capped at 99 and the fraction is kept: 123.4
                    // gives 99 + 0.4 = 99.4. A value of exactly 99 is returned unchanged.
                    if (channel.Value > 99)
                    {
                        return Math.Min(99, channel.Value) + (channel.Value - Math.Floor(channel.Value));
                    }
                    else
                    {
                        return channel.Value;
                    }
                }
            }
            // -1 means there is no list or no channel with that label.
            return -1;
        }



        #region ImpedanceChannel class
        /// <summary>
        /// This class simply represents the concept of an impedance measurement channel.
        /// </summary>
        [DataContract]
        public class ImpedanceChannel : NotifyPropertyChanged
        {
            /// <summary>
            /// The electrode label of the channel.
            /// </summary>
            [DataMember]
            private string _labelName;

            /// <summary>
            /// Fills _labelName from a "LabelName" member only when the field member left it null;
            /// it is never written out.
            /// </summary>
            [DataMember(Name = "LabelName", Order = 100, IsRequired = false, EmitDefaultValue = false)]
            private string CompatibilityLabelName
            {
                get { return null; }
                set { if (_labelName == null) _labelName = value; }
            }

            /// <summary>
            /// Get or set the electrode channel name of the impedance measurement.
            /// </summary>
            [IgnoreDataMember]
            public string LabelName
            {
                get
                {
                    return _labelName;
                }
                set
                {
                    _labelName = value;
                    _SendPropertyChanged("LabelName");
                }
            }

            [DataMember]
            private double _value;

            [DataMember(Name = "Value", Order = 101, IsRequired = false, EmitDefaultValue = false)]
            private double CompatibilityValue
            {
                get { return 0; }
                // _value is 0 when its own member is missing, so the "Value" member is applied
                // only then, or when the stored value is not positive.
                set { if (_value <= 0) _value = value; }
            }

            /// <summary>
            /// Gets or sets the value of the impedance measured.
            /// </summary>
            [IgnoreDataMember]
            public double Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                    _SendPropertyChanged("Value");
                }
            }

            public ImpedanceChannel() { }

            public ImpedanceChannel(String label, double value)
            {
                // The label is set on the field directly, so no change is raised for it, while
                // Value goes through its setter and raises "Value".
                _labelName = label;
                Value = value;
            }
        }
        #endregion ImpedanceChannel class
    }
}
