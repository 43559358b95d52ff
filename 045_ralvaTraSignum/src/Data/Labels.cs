/*
 * Names the reference and ground labels and a list of predefined non-electrode labels, and checks
 * a label's name against that list.
 */
using System.Collections.Generic;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Class holding predefined labels
    /// </summary>
    public static class Labels
    {
        public const string Ref = "Ref";
        public const string Gnd = "Gnd";
        public static bool IsPredefined(Label label)
        {
            // The match is exact and case-sensitive. Ref and Gnd are not in the list, so they are
            // not predefined here.
            if (PredefinedLabels.Find(st => st == label.Name) != null)
                return true;
            return false;
        }

        /// <summary>
        /// The list is public and mutable, so adding to it changes what IsPredefined accepts
        /// everywhere.
        /// </summary>
        public static List<string> PredefinedLabels = new List<string>()
        {
            "Abdomen", "AV", "Chin", "ECG", "LLeg", "Nose", "Oral", "RLeg", "SpO2", "Thorax", "Event"
        };
    }
}
