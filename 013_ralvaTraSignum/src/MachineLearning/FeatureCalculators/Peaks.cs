/*
 * Holds spectral peaks built from parallel frequency, power and damping lists, and picks one into
 * Selected. Each selection call overwrites Selected and leaves it null when nothing matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class Peaks
    {
        public class Peak
        {
            public double Frequency;
            public double Power;
            public double Damping;

            public Peak(double freq, double pow, double damp)
            {
                this.Frequency = freq;
                this.Power = pow;
                this.Damping = damp;
            }
        }

        private List<Peak> _peaks = new List<Peak>();

        public Peaks(IList<double> freq, IList<double> pow, IList<double> damp)
        {
            // The lists are paired by index and freq sets the count, so shorter pow or damp lists
            // throw.
            for (int i = 0; i < freq.Count; ++i)
            {
                _peaks.Add(new Peak(freq[i], pow[i], damp[i]));
            }
        }

        public bool SelectMax(double lower, double upper)
        {
            // Both bounds are exclusive; among peaks in range, the one with the smallest Damping
            // wins.
            Selected = _peaks.Where(x => (x.Frequency > lower && x.Frequency < upper)).OrderBy(x => x.Damping).FirstOrDefault();
            return Selected != null;
        }

        public double SelectClosest(double freq)
        {
            // The offset is signed: a peak at 10.5 with freq 10 gives 0.5. An empty list also
            // gives 0.0, the same as an exact hit.
            Selected = _peaks.OrderBy(x => Math.Abs(x.Frequency - freq)).FirstOrDefault();
            if (Selected == null)
                return 0.0;
            return Selected.Frequency - freq;
        }


        public Peak Selected { get; private set; }
    }
}
