/*
 * Holds a numeric type id and turns it into a display name through a switch, where ids 0 to 3 have
 * names; the two constants give the ids used for enumeration types.
 */
using System;

namespace ralvaTra.Signum.Data {
    public class NumericalType {
        /// <summary>EventType.NumericalType of a type whose values are a text enumeration.</summary>
        public const int Enumeration = 3;
        /// <summary>An enumeration whose markers take no comment.</summary>
        public const int Enumeration_No_Commentary = 4;

        public int NumericalTypeId { get; set; }

        public string NumericalTypeName {
            get {
                switch (NumericalTypeId)
                {
                    case 0:
                        return "No";
                    case 1:
                        return "Integer";
                    case 2:
                        return "Decimal";
                    case Enumeration:
                        return "Enumeration";
                    // Any other id, including Enumeration_No_Commentary (4), reaches this branch,
                    // so reading the name throws.
                    default:
                        throw new NotImplementedException();
                }
            }
        }
    }
}
