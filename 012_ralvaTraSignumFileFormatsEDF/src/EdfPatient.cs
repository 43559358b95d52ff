/*
 * Reads and writes the EDF+ patient field through four properties: the getter writes X for each
 * empty part, and the setter splits the text on spaces and turns X or an unreadable part back into
 * null or DateTime.MinValue.
 */
using System;
using System.Globalization;

namespace ralvaTra.Signum.FileFormats.EDF
{
    /// <summary>
    /// The EDF+ local patient identification: "code sex birthdate name", "X" for an unknown part,
    /// for example "MCH-0234567 F 02-MAY-1951 Haagse_Harry".
    /// </summary>
    public class EdfPatient
    {
        public string Id { get; set; }
        /// <summary>
        /// Null is unknown sex, written and read as X.
        /// </summary>
        public bool? Male { get; set; }
        /// <summary>
        /// DateTime.MinValue marks an unknown birthdate and is written as X.
        /// </summary>
        public DateTime DateofBirth { get; set; }
        public string Name { get; set; }

        public string EdfString
        {
            get
            {
                return string.Join(" ",
                    string.IsNullOrEmpty(Id) ? "X" : Id,
                    Male.HasValue ? (Male.Value ? "M" : "F") : "X",
                    DateofBirth == DateTime.MinValue ? "X" : DateofBirth.ToString("dd-MMM-yyyy", EdfHelper.FormatProvider),
                    string.IsNullOrEmpty(Name) ? "X" : Name);
            }
            set
            {
                // Runs of spaces count as one separator, and parts past the fourth are dropped, so
                // a name containing a space keeps only its first word.
                var parts = (value ?? string.Empty).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Id = parts.Length > 0 && parts[0] != "X" ? parts[0] : null;
                Male = parts.Length > 1 && (parts[1] == "M" || parts[1] == "F") ? parts[1] == "M" : (bool?)null;
                DateofBirth = parts.Length > 2 && DateTime.TryParseExact(parts[2], "dd-MMM-yyyy", EdfHelper.FormatProvider, DateTimeStyles.None, out var dateOfBirth) ? dateOfBirth : DateTime.MinValue;
                Name = parts.Length > 3 && parts[3] != "X" ? parts[3] : null;
            }
        }
    }
}
