using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using System;
using System.Linq;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public abstract class AHistogramFeatureCalculatorBase : FeatureCalculatorBase
    {
        #region Abstract methods
        protected abstract void _CreateHisto();
        protected abstract void _ResetHisto();
        protected abstract double[] _CalculateFeatures(ralvaTra.Signum.Data.Packets.IPacket packet);
        #endregion

        #region Constructor
        /// <summary>
        /// Calls an abstract method from the constructor, so subclass field initializers have run
        /// but the subclass constructor body has not.
        /// </summary>
        public AHistogramFeatureCalculatorBase()
        {
            this._CreateHisto();
        }
        #endregion

        #region Public methods
        /// <summary>Histogram features need the packet (series and rates); raw samples alone are not enough.</summary>
        public override double[] CalculateFeatures(double[] data, double samplingRate) => throw new NotSupportedException();

        /// <summary>
        /// Histograms are cleared before every packet so counts never carry over between epochs.
        /// </summary>
        public override double[] CalculateFeatures(ralvaTra.Signum.Data.Packets.IPacket packet)
        {
            this._ResetHisto();

            return this._CalculateFeatures(packet);
        }

        /// <summary>
        /// Each wave is a run of negative samples followed by a run of non-negative ones. Its
        /// height is max - min and its duration is the run length in seconds. min and max are
        /// reset at the start of each wave.
        /// </summary>
        protected void _CountWaves(double[] data, SamplingRate samplingRate, HistogramContainer histo)
        {
            var index = 0;
            var count = data.Length;

            while (index < count)
            {
                var indexStart = index;
                var min = 0.0;
                var max = 0.0;
                while (index < count && data[index] < 0)
                    min = Math.Min(min, data[index++]);
                while (index < count && data[index] >= 0)
                    max = Math.Max(max, data[index++]);
                var timeWave = (index - indexStart) / (double)samplingRate;
                var voltage = max - min;

                histo.Add(voltage, timeWave);
            }
        }
        #endregion
    }
}
