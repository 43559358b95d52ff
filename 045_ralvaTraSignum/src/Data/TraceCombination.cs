/*
 * One weighted label term of a montage trace, serializable and compared as a value.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// One term of a montage trace: a label and its weight (active +1, reference -1).
    /// </summary>
    [DataContract]
    public class TraceCombination
    {
        public TraceCombination(string labelName, double weight)
        {
            LabelName = labelName;
            Weight = weight;
        }

        [DataMember] public string LabelName { get; set; }
        [DataMember] public double Weight { get; set; }

        public override bool Equals(object obj)
        {
            TraceCombination other = obj as TraceCombination;
            // Label and weight must both match, with the weight compared exactly as a double.
            return other != null && other.LabelName == LabelName && other.Weight == Weight;
        }

        public override int GetHashCode()
        {
            // Hashes the label alone, so equal terms share a hash; a null label hashes like an
            // empty one.
            return (LabelName ?? string.Empty).GetHashCode();
        }
    }
}
