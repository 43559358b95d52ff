// Members of HalfWaveWrapper: feeding samples to the native
// decomposer and reading its half-waves.
using System;

namespace Toolbox.PellaNix.SignalProc
{
    public partial class HalfWaveWrapper
    {
        public unsafe void Add(double[] samples)
        {
            fixed (double* pSamples = samples)
                Signalproc.HalfWaveAdd(m_pHalfWave, pSamples, samples.Length);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Gives the energy and duration (seconds) of the next half-wave within the frequency range;
        /// false when no complete one is left.
        /// </summary>
        public unsafe bool GetNextHalfWave(ref double totalEnergy, ref double duration)
        {
            double energy, length;
            bool found = Signalproc.HalfWaveGetNext(m_pHalfWave, &energy, &length);
            if (found)
            {
                totalEnergy = energy;
                duration = length;
            }
            GC.KeepAlive(this);
            return found;
        }
    }
}
