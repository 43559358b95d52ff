/*
 * Turns a spectrum packet into five band powers, taken from the packet's first spectrum only. The
 * raw-array overload throws, so this calculator works only through packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class PsdFeatureCalculator : FeatureCalculatorBase
    {
        private double[] _previousFeature;

        public PsdFeatureCalculator()
        {
            
            _previousFeature = Enumerable.Repeat<double>(0.0, 5).ToArray();
            
        }

        public override Guid FeatureCalculatorId =>  Data.FeatureCalculators.SleepFeature2;

        public override double[] CalculateFeatures(double[] data, double samplingRate) => throw new NotSupportedException();

        public override double[] CalculateFeatures(IPacket packet)
        {
            // A packet of another type leaves spectrumPacket null, and the next line then fails.
            var spectrumPacket = packet as SpectrumPacket;

            var spectrum = spectrumPacket.First();
            
            // The 8–12 and 11–17 bands overlap, so power between 11 and 12 is counted in both
            // features.
            var features = new List<double>() { spectrum.BandPower(0.3, 2), spectrum.BandPower(2, 8), spectrum.BandPower(8,12),
                                                spectrum.BandPower(11, 17), spectrum.BandPower(17, 30) };

            return features.ToArray();

        }


        
    }
}
