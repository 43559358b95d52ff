/*
 * Declares feature extraction contracts. IFeaturesProvider yields, for an exam and packet length,
 * a sequence of feature arrays, each paired with a DateTime. IFeatureCalculator, identified by a
 * Guid and version, turns raw samples, a training packet or an IPacket into features.
 */
using System;
using System.Collections.Generic;
using ralvaTra.Signum.Data.Packets;


namespace ralvaTra.Signum.Data
{
    public interface IFeaturesProvider
    {
        IEnumerable<Tuple<double[], DateTime>> GetFeatures(IDataAccess2 exam, double packetLength);
    }

    public interface IFeatureCalculator
    {
        Guid FeatureCalculatorId { get; }
        void Initialize(string parameters);

        int Dimension { get; }
        int Version { get; }
        void SetFilters(double? lowcut, double? highcut);
        double[] CalculateFeatures(double[] data, double samplingRate);
        List<FeatureVector> CalculateFeatures(DataPacket trainingSample, int classification, int blocksize, int maxSeries = int.MaxValue, int maxblocksprChannel = int.MaxValue);
        double[] CalculateFeatures(IPacket packet);

        Montage TrainingMontage { get; }
    }
}
