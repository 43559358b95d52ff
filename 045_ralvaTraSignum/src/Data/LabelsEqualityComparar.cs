/*
 * Compares labels by name without regard to case, with a single shared instance for use in sets,
 * dictionaries and Distinct. The hash code uses the same case-insensitive comparer, so labels that
 * compare equal always hash equal.
 */
using ralvaTra.Patient.Data;
using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Data
{
    public class LabelsEqualityComparar : IEqualityComparer<Label>
    {
        #region singleton pattern
        private static LabelsEqualityComparar _instance = null;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static LabelsEqualityComparar Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LabelsEqualityComparar();
                }

                return _instance;
            }
        }
        #endregion singleton pattern

        #region IEqualityComparer<Label> Members

        public bool Equals(Label x, Label y)
        {
            // Two nulls are equal and one null is unequal, so names are compared only when both
            // labels exist.
            if (x == null && y == null)
                return true;
            else if (x == null && y != null)
                return false;
            else if (x != null && y == null)
                return false;

            return x.Name.Equals(y.Name,StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(Label obj)
        {
            // Must agree with Equals: "Cz" and "CZ" are equal, so they have to give the same hash,
            // which OrdinalIgnoreCase ensures.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name);
        }
        #endregion
    }
}
