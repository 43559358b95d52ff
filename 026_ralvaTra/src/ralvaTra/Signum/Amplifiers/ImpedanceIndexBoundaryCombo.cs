/*
 * Stores entries as three parallel lists (index, boundary flag, value); Add appends to all three
 * together, so position i in each list belongs to one entry, and Count reads the value list.
 */
using System.Collections.Generic;

namespace ralvaTra.Signum.Amplifiers
{
    public class ImpedanceIndexBoundaryCombo
    {
        public List<int> Indices;
        public List<bool> Boundaries;
        public List<double> Values;

        public ImpedanceIndexBoundaryCombo()
        {
            Indices = new List<int>();
            Boundaries = new List<bool>();
            Values = new List<double>();
        }

        public void Add(int index, bool boundary, double value) {
            Indices.Add(index);
            Boundaries.Add(boundary);
            Values.Add(value);
        }

        public int Count => Values.Count;
    }
}
