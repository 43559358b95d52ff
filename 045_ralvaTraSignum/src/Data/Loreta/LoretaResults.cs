/*
 * Carries a complete result set: per-region efficiency lists, local and global efficiency lists,
 * two optional index values and a version string. Members use the names given in their DataMember
 * attributes, and members without a value are left out of the data contract output and of the
 * indented JSON that ToJson produces through Json.NET. Equals and GetHashCode give the type value
 * semantics, so two separately built result sets with matching content compare equal.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Data.Loreta
{
    [DataContract]
    public class LoretaResults : IEquatable<LoretaResults>
    {
        /// <summary>
        /// Every argument is optional, so new LoretaResults() yields an object whose members are
        /// all null and whose JSON has no members.
        /// </summary>
        public LoretaResults(List<LoretaROIResult> regionalEfficiencies = default, List<LoretaSingleResult> localEfficiency = default, List<LoretaSingleResult> globalEfficiency = default, double? healthIndex = default, double? svmIndex = default, string loretaVersion = default)
        {
            RegionalEfficiencies = regionalEfficiencies;
            LocalEfficiency = localEfficiency;
            GlobalEfficiency = globalEfficiency;
            HealthIndex = healthIndex;
            SVMIndex = svmIndex;
            LoretaVersion = loretaVersion;
        }

        [DataMember(Name = "RegionalEfficiencies", EmitDefaultValue = false)]
        public List<LoretaROIResult> RegionalEfficiencies { get; set; }

        [DataMember(Name = "LocalEfficiency", EmitDefaultValue = false)]
        public List<LoretaSingleResult> LocalEfficiency { get; set; }

        [DataMember(Name = "GlobalEfficiency", EmitDefaultValue = false)]
        public List<LoretaSingleResult> GlobalEfficiency { get; set; }

        [DataMember(Name = "HealthIndex", EmitDefaultValue = false)]
        public double? HealthIndex { get; set; }

        [DataMember(Name = "SVMIndex", EmitDefaultValue = false)]
        public double? SVMIndex { get; set; }

        [DataMember(Name = "LoretaVersion", EmitDefaultValue = false)]
        public string LoretaVersion { get; set; }

 
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class LoretaResults {\n");
            // Lists are appended through their own ToString, so this line shows the list type
            // rather than the elements.
            sb.Append("  RegionalEfficiencies: ").Append(RegionalEfficiencies).Append("\n");
            sb.Append("  LocalEfficiency: ").Append(LocalEfficiency).Append("\n");
            sb.Append("  GlobalEfficiency: ").Append(GlobalEfficiency).Append("\n");
            // A null nullable value appends nothing, so a missing index prints as an empty value
            // after its label.
            sb.Append("  HealthIndex: ").Append(HealthIndex).Append("\n");
            sb.Append("  SVMIndex: ").Append(SVMIndex).Append("\n");
            sb.Append("  LoretaVersion: ").Append(LoretaVersion).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

 
        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

 
        public override bool Equals(object input)
        {
            return this.Equals(input as LoretaResults);
        }

 
        /// <summary>
        /// All six members must match. The three lists are compared element by element in order;
        /// each index is equal when both are null or both hold the same double, so HealthIndex 0.5
        /// against null is unequal; the version string is compared with string.Equals, which is
        /// case-sensitive.
        /// </summary>
        public bool Equals(LoretaResults input)
        {
            if (input == null)
                return false;

            return 
                (
                    this.RegionalEfficiencies == input.RegionalEfficiencies ||
                    this.RegionalEfficiencies != null &&
                    input.RegionalEfficiencies != null &&
                    this.RegionalEfficiencies.SequenceEqual(input.RegionalEfficiencies)
                ) && 
                (
                    this.LocalEfficiency == input.LocalEfficiency ||
                    this.LocalEfficiency != null &&
                    input.LocalEfficiency != null &&
                    this.LocalEfficiency.SequenceEqual(input.LocalEfficiency)
                ) && 
                (
                    this.GlobalEfficiency == input.GlobalEfficiency ||
                    this.GlobalEfficiency != null &&
                    input.GlobalEfficiency != null &&
                    this.GlobalEfficiency.SequenceEqual(input.GlobalEfficiency)
                ) && 
                (
                    this.HealthIndex == input.HealthIndex ||
                    this.HealthIndex != null &&
                    this.HealthIndex.Equals(input.HealthIndex)
                ) && 
                (
                    this.SVMIndex == input.SVMIndex ||
                    this.SVMIndex != null &&
                    this.SVMIndex.Equals(input.SVMIndex)
                ) && 
                (
                    this.LoretaVersion == input.LoretaVersion ||
                    this.LoretaVersion != null &&
                    this.LoretaVersion.Equals(input.LoretaVersion)
                );
        }

    
        /// <summary>
        /// Uses the same 41 and 59 scheme as the region result: with only HealthIndex set, the
        /// result is 41 * 59 + its hash, that is 2419 plus that hash. The multiplication wraps
        /// silently on overflow in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 41;
                if (this.RegionalEfficiencies != null)
                
                hashCode = hashCode * 59 + this.RegionalEfficiencies.GetHashCode();
                if (this.LocalEfficiency != null)
                
                hashCode = hashCode * 59 + this.LocalEfficiency.GetHashCode();
                if (this.GlobalEfficiency != null)
                
                hashCode = hashCode * 59 + this.GlobalEfficiency.GetHashCode();
                if (this.HealthIndex != null)
                
                hashCode = hashCode * 59 + this.HealthIndex.GetHashCode();
                if (this.SVMIndex != null)
                
                hashCode = hashCode * 59 + this.SVMIndex.GetHashCode();
                if (this.LoretaVersion != null)
                
                hashCode = hashCode * 59 + this.LoretaVersion.GetHashCode();
            return hashCode;
        }

        }
}
