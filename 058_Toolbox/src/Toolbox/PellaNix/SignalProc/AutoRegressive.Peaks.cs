// Spectral peaks of the estimated model (its poles), called by ralvaTra.Signum.Server's feature calculators.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Toolbox.PellaNix.SignalProc
{
    public unsafe partial class AutoRegressive
    {
        /// <summary>
        /// One peak per pole in the upper half plane, by rising frequency: returns the frequencies
        /// (Hz) and adds the model power at each to powers and its damping (1 - pole radius) to
        /// dampings.
        /// </summary>
        public List<double> GetPeaks(List<double> powers, List<double> dampings)
        {
            List<double> freqs = new List<double>();
            foreach (var pole in Coefficients.FindRoots().Where(r => r.Imaginary >= 0).OrderBy(r => r.Phase))
            {
                double freq = pole.Phase / (2 * Math.PI) * _samplingrate;
                freqs.Add(freq);
                powers.Add(_Power(freq / _samplingrate));
                dampings.Add(1 - pole.Magnitude);
            }
            return freqs;
        }

        /// <summary>
        /// The frequency of the strongest peak between lower and upper (Hz); peakPower and
        /// peakPowerFrequency give the maximum of the model spectrum in that band. Without a peak
        /// in the band the spectrum maximum's frequency is returned.
        /// </summary>
        public double DominantFrequency(double lower, double upper, ref double peakPower, ref double peakPowerFrequency)
        {
            const int steps = 1000;
            peakPower = double.MinValue;
            for (int i = 0; i <= steps; i++)
            {
                double freq = lower + (upper - lower) * i / steps;
                double power = _Power(freq / _samplingrate);
                if (power > peakPower)
                {
                    peakPower = power;
                    peakPowerFrequency = freq;
                }
            }
            List<double> powers = new List<double>(), dampings = new List<double>();
            List<double> freqs = GetPeaks(powers, dampings);
            double dominant = peakPowerFrequency, best = double.MinValue;
            for (int i = 0; i < freqs.Count; i++)
            {
                if (freqs[i] >= lower && freqs[i] <= upper && powers[i] > best)
                {
                    best = powers[i];
                    dominant = freqs[i];
                }
            }
            return dominant;
        }
    }
}
