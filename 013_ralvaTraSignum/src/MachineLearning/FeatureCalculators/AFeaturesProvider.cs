/*
 * Turns an exam's recorded data into a lazy sequence of scaled feature vectors, each paired with a
 * timestamp. A subclass supplies the data supplier, the feature calculator, the scaling and the
 * timestamp rule. GetFeatures opens the supplier, reads it in windows of fixed length, computes
 * features on the first packet of each window, and closes the supplier when enumeration ends, is
 * stopped early or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public abstract class AFeaturesProvider<TPacketType> : IFeaturesProvider where TPacketType : class, IPacket
    {
        protected abstract double[] _Scale(double[] p);

        private FeatureCalculatorBase _featureCalculator;

        /// <summary>
        /// Created by _GetFeatureCalculator on first access and reused for every later call.
        /// </summary>
        public FeatureCalculatorBase FeatureCalculator => _featureCalculator ?? (_featureCalculator = _GetFeatureCalculator());

        protected abstract FeatureCalculatorBase _GetFeatureCalculator();

        protected abstract void _SetInfo(DataSupplier supplier);

        protected abstract DataSupplier _GetDataSupplier(IDataAccess exam);

        protected abstract DateTime _GetTimeStamp(IPacket packet);

        public IEnumerable<Tuple<double[], DateTime>> GetFeatures(IDataAccess2 exam, double packetLength)
        {
            DataSupplier supplier = null;
            FeatureCalculatorBase fc = FeatureCalculator;
            try
            {
                // If preparation throws, supplier stays null here, so the finally block has
                // nothing to close.
                supplier = _PrepareDataSupplier(exam, supplier);
                // Each GetNext call then yields one window packetLength seconds long.
                supplier.StartContinuousRead(TimeSpan.FromSeconds(packetLength), TimeSpan.Zero);
                IPacket[] packets;
                while (supplier.GetNext(out packets))
                {
                    // Only the first packet of each window feeds the calculator; any others are
                    // ignored.
                    var dataPacket = packets.First();
                    var features = fc.CalculateFeatures(dataPacket);
                    yield return new Tuple<double[], DateTime>(_Scale(features), _GetTimeStamp(dataPacket));
                }
            }
            finally
            {
                // Because this is an iterator, the finally also runs when the caller disposes the
                // enumerator, for example by leaving a foreach early.
                supplier?.Close();
            }
        }

        private DataSupplier _PrepareDataSupplier(IDataAccess2 exam, DataSupplier supplier)
        {
            supplier = _GetDataSupplier(exam);

            // The supplier must be opened on the exam before _SetInfo reads from it.
            supplier.Open(exam);
            _SetInfo(supplier);

            return supplier;
        }
    }
}
