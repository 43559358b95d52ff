/*
 * Holds one named region's list of per-band results, with value equality over both members and a
 * hash built from them. ToJson hands the object to Json.NET, which uses the DataMember names and
 * leaves out null members.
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
    public class LoretaROIResult : IEquatable<LoretaROIResult>
    {
        public LoretaROIResult(string roiName = default, List<LoretaSingleResult> bandResults = default)
        {
            RoiName = roiName;
            BandResults = bandResults;
        }

        [DataMember(Name = "roi_name", EmitDefaultValue = false)]
        public string RoiName { get; set; }

        [DataMember(Name = "band_results", EmitDefaultValue = false)]
        public List<LoretaSingleResult> BandResults { get; set; }

 

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class LoretaROIResult {\n");
            sb.Append("  RoiName: ").Append(RoiName).Append("\n");
            sb.Append("  BandResults: ").Append(BandResults).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

 
        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

 
        public override bool Equals(object input)
        {
            return this.Equals(input as LoretaROIResult);
        }

 
        /// <summary>
        /// Two null names, or two names holding the same text, count as equal. Lists match when
        /// both are null or when SequenceEqual finds equal elements in the same order, so [a, b]
        /// and [b, a] differ.
        /// </summary>
        public bool Equals(LoretaROIResult input)
        {
            if (input == null)
                return false;

            return 
                (
                    this.RoiName == input.RoiName ||
                    this.RoiName != null &&
                    this.RoiName.Equals(input.RoiName)
                ) && 
                (
                    this.BandResults == input.BandResults ||
                    this.BandResults != null &&
                    input.BandResults != null &&
                    this.BandResults.SequenceEqual(input.BandResults)
                );
        }

    
        public override int GetHashCode()
        {
            // Starts at 41 and folds in each non-null member as hash * 59 + member hash, so with
            // both members null the result is 41.
            int hashCode = 41;
                if (this.RoiName != null)
                
                hashCode = hashCode * 59 + this.RoiName.GetHashCode();
                if (this.BandResults != null)
                
                hashCode = hashCode * 59 + this.BandResults.GetHashCode();
            return hashCode;
        }

        }
}
