/*
 * Supplies DataPacket features computed by the calculator type T. It requests a sleep-staging data
 * supplier, configures it with a six-trace montage and one filter for all channels, and can scale
 * each feature with a per-index offset and divisor. The montage labels match the channels that the
 * histogram calculators look up, such as C3-M2, O1-M2 and E1-M2.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    using Data = ralvaTra.Signum.Data;

    public class HistogramFeaturesProvider<T> : AFeaturesProvider<Data.Packets.DataPacket>
      where T : FeatureCalculatorBase, new()
    {
        #region Internal fields
        /// <summary>
        /// Item1 is subtracted from the feature at the same index and Item2 divides the result;
        /// null turns scaling off.
        /// </summary>
        protected Tuple<double, double>[] _scalingInfo;
        #endregion

        #region Constructor
        public HistogramFeaturesProvider(Tuple<double, double>[] scalingInfo = null) : base()
        {
            this._scalingInfo = scalingInfo;
        }
        #endregion

        #region Public mehtods
        public T FeatureCalculator => base.FeatureCalculator as T;
        #endregion

        #region Protected methods
        protected override FeatureCalculatorBase _GetFeatureCalculator()
        {
            // The new() constraint lets each provider create its own calculator without arguments.
            return new T();
        }

        protected override void _SetInfo(Server.DataSupplier supplier)
        {
            var lxMontage = this._GetMontage();
            var lxACC = this._GetAcc();

            supplier.SetInfo(lxMontage);
            supplier.SetInfo(lxACC);
        }

        protected override Server.DataSupplier _GetDataSupplier(Data.IDataAccess exam)
        {
            return new Server.DataSupplier(
                Data.DataSupplierTypes.SleepStagingDataSupplier,
                Data.ContextTypes.MontageTypeId.ReviewMontage);
        }

        private Data.AllChannelControl _GetAcc()
        {
            var lxFilter = new[]
            {
                new Data.Filter(3, 0.1, 40)
            };
            return new Data.AllChannelControl(100, 100, lxFilter);
        }

        private Data.Montage _GetMontage()
        {
            List<Data.MontageTrace> _montageTraces = new List<Data.MontageTrace>();

            _montageTraces.Add(new Data.MontageTrace("C3", "M2"));
            _montageTraces.Add(new Data.MontageTrace("O1", "M2"));
            _montageTraces.Add(new Data.MontageTrace("C4", "M1"));
            _montageTraces.Add(new Data.MontageTrace("E1", "M2"));
            _montageTraces.Add(new Data.MontageTrace("E2", "M1"));
            _montageTraces.Add(new Data.MontageTrace("Chin", ""));


            // Guid.NewGuid gives each call a new montage id.
            return new Data.Montage("SleepTrainingMontage", Guid.NewGuid(), Data.ContextTypes.MontageTypeId.ReviewMontage, 
                _montageTraces.ToArray(), 0);
        }

        protected override DateTime _GetTimeStamp(Data.Packets.IPacket packet)
        {
            // A packet that is not a DataPacket makes this throw NullReferenceException.
            return (packet as Data.Packets.DataPacket).Timestamp;
        }

        /// <summary>
        /// Needs at least one scaling entry per feature; for example, feature 10 with (2, 4)
        /// becomes (10 − 2) / 4 = 2.
        /// </summary>
        protected override double[] _Scale(double[] features)
        {
            if (this._scalingInfo == null)
                return features;

            var result = new double[features.Length];

            for (int ii = 0; ii < features.Length; ii++)
            {
                // A divisor this close to zero leaves the feature unscaled instead of dividing by
                // it.
                if (Math.Abs(this._scalingInfo[ii].Item2) > 4.94e-321)
                {
                    result[ii] = (features[ii] - this._scalingInfo[ii].Item1) / this._scalingInfo[ii].Item2;
                }
                else
                {
                    result[ii] = features[ii];
                }

            }

            return result;
        }
        #endregion
    }
}
