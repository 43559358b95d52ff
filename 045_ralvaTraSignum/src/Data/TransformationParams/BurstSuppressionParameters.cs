/*
 * Holds the settings for a burst suppression calculation: a bit mask choosing what to compute,
 * plus numeric thresholds and lengths. Flags combine with OR, so BSR | Status gives 0x9.
 */
using ralvaTra.Signum.Data.Exceptions;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data.TransformationParams
{
    public class BurstSuppressionParameters
    {
        public enum BSPFlags
        {
            BSR = 0x1,
            IBI= 0x2,
            BPM= 0x4,
            Status= 0x8,
            NLEO= 0x10
        }

        public int CalculateFlags { get; set; }

        public double Thr_Burst { get; set; }

        public double Thr_Suppr { get; set; }

        public double WindowLength { get; set; }

        public double Min_SupprLength { get; set; }

        public double Thr_Mean { get; set; }

        public double Thr_Artifact { get; set; }

        /// <summary>
        /// Sets the numeric defaults and leaves CalculateFlags at 0; the flags constructor leaves
        /// every numeric value at 0.0.
        /// </summary>
        public BurstSuppressionParameters()
        {
            Thr_Mean = 50.0f;
            Thr_Artifact = 200000.0f;
            Thr_Burst = 150.0f;
            Thr_Suppr = 45.0f;
            WindowLength = 300.0f;
            Min_SupprLength = 2.0f;
        }
    
        public BurstSuppressionParameters(int flags)
        {
            CalculateFlags = flags;
        }
        
    }
}
