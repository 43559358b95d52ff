using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace ralvaTra.Signum.Data.Loreta
{
    /// <summary>
    /// One value of a LORETA result for one frequency band. NOTE: the JSON names "band" and
    /// "value" are not confirmed by any file in the repository.
    /// </summary>
    [DataContract]
    public class LoretaSingleResult : IEquatable<LoretaSingleResult>
    {
        public LoretaSingleResult(string band = default, double? value = default)
        {
            Band = band;
            Value = value;
        }

        [DataMember(Name = "band", EmitDefaultValue = false)]
        public string Band { get; set; }

        [DataMember(Name = "value", EmitDefaultValue = false)]
        public double? Value { get; set; }

        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public override bool Equals(object input)
        {
            return Equals(input as LoretaSingleResult);
        }

        public bool Equals(LoretaSingleResult input)
        {
            return input != null && Band == input.Band && Value == input.Value;
        }

        public override int GetHashCode()
        {
            return (Band ?? string.Empty).GetHashCode() * 59 + Value.GetHashCode();
        }
    }
}
