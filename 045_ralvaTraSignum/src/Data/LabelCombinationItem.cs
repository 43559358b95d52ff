using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// One label of a combination label, with its weight (the combination is the weighted sum).
    /// Items are equal when they name the same combination and label, whatever the weight.
    /// </summary>
    [DataContract]
    public class LabelCombinationItem : SignumDataBase, ISettingsInfo
    {
        public LabelCombinationItem(string combinationLabelName, string labelName, double weight = 1.0)
        {
            CombinationLabelName = combinationLabelName;
            LabelName = labelName;
            Weight = weight;
        }

        [DataMember] public string CombinationLabelName { get; set; }
        [DataMember] public string LabelName { get; set; }
        [DataMember] public double Weight { get; set; }

        public string Name
        {
            get { return LabelName; }
        }

        public Guid InfoType
        {
            get { return InfoTypes.LabelCombinationItemInfo; }
        }

        public string UniqueId
        {
            get { return CombinationLabelName + "_" + LabelName; }
        }

        public void PreApply() { }

        public override bool Equals(object obj)
        {
            LabelCombinationItem other = obj as LabelCombinationItem;
            return other != null && string.Equals(other.CombinationLabelName, CombinationLabelName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(other.LabelName, LabelName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (LabelName ?? string.Empty).ToUpperInvariant().GetHashCode();
        }
    }
}
