/*
 * Builds autocorrelation-based feature vectors. The array overload autocorrelates one signal up to
 * Order lags, scales it to unit L2 length and appends the log of its energy. The packet overload
 * finds EEG and EOG channels by label. It combines the unit-length autocorrelations of the two
 * central EEG channels and scales the sum to unit length again. It then appends the log of their
 * mean energy and the zero-lag correlation coefficient of the two band-passed EOG channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Signum.Server.Processors;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class AutoCorrelationFeature : FeatureCalculatorBase
    {
        public AutoCorrelationFeature()
        {
            // Default lag count; the packet overload then yields 128 autocorrelation values plus
            // two scalars.
            Order = 128;
        }

        public int Order { get; set; }

        public override Guid FeatureCalculatorId => Data.FeatureCalculators.AutoCorrelationFeatureID;

        public override double[] CalculateFeatures(double[] data, double samplingRate)
        {
            double[] features = data.AutoCorrelation(Order);
            // Energy is measured before normalization; an all-zero signal gives Math.Log(0), which
            // is negative infinity.
            var energy = features.NormL2();
            features.NormalizeL2();

            // Layout: the normalized autocorrelation followed by the log energy as the last
            // element.
            return new List<double>(features) { Math.Log(energy) }.ToArray();
        }

        public override double[] CalculateFeatures(IPacket packet)
        {
            const string C3 = "C3-M2";
            const string C4 = "C4-M1";
            const string O1 = "O1-M2";
            const string EOGRight = "E2-M1";
            const string EOGLeft = "E1-M2";

            // Anything that is not a DataPacket yields an empty feature array.
            var dataPacket = packet as DataPacket;
            var list = new List<double>();
            if (dataPacket != null)
            {
                // A channel that is absent, or not a DataSerie, comes back null and is skipped
                // below.
                var serie3 = dataPacket.Find(C3) as DataSerie;
                var serie4 = dataPacket.Find(C4) as DataSerie;
                var serie6 = dataPacket.Find(O1) as DataSerie;
                var serieEOGLeft = dataPacket.Find(EOGLeft) as DataSerie;
                var serieEOGRight = dataPacket.Find(EOGRight) as DataSerie;



                // Accumulates the unit-length autocorrelations of the central channels that are
                // present.
                var fenveza_f = new double[Order];
                double fenveza_e = 0;
                var count = 0;
                double eog_p = 0;
                double e = 0;

                if (serie3 != null)
                {
                    var autoCorrelation = serie3.Samples.AutoCorrelation(Order);
                    e += autoCorrelation.NormL2();
                    autoCorrelation.NormalizeL2();
                    fenveza_f.Add(autoCorrelation);
                    count++;
                }

                if (serie4 != null)
                {
                    var autoCorrelation = serie4.Samples.AutoCorrelation(Order);
                    e += autoCorrelation.NormL2();
                    autoCorrelation.NormalizeL2();
                    fenveza_f.Add(autoCorrelation);
                    count++;
                }

                // With neither FENVEZA channel present the energy feature stays 0 instead of log of 0.
                if(count > 0)
                {
                    // Averages the energies over the channels found: norms of 4 and 6 give e = 5
                    // and a feature of ln 5 ≈ 1.609.
                    e /= count;
                    fenveza_e = Math.Log(e);
                }
               
                // Rescales the accumulated sum so that, with both channels present, the combined
                // shape again has unit length.
                fenveza_f.NormalizeL2();

                // The EOG coefficient needs both eye channels; otherwise it stays 0.
                if (serieEOGLeft != null && serieEOGRight !=null)
                {
                    eog_p = _CorrelationCefficient(serieEOGLeft, serieEOGRight);
                }

                // Final layout: Order autocorrelation values, then the energy feature, then the
                // EOG coefficient.
                list.AddRange(fenveza_f);
                list.Add(fenveza_e);
                list.Add(eog_p);
            }

            return list.ToArray();
        }



        /// <summary>
        /// Band-passes both series with the same third-order 0.1–6 Hz filter, cross-correlates them
        /// up to Order lags and scales the result to unit length.
        /// </summary>
        double[] _Correlation(DataSerie serie1, DataSerie serie2)
        {
            var minfreq = .1;
            var maxfreq = 6.0;
            var order = (short)3;
            var f = new ralvaTra.Signum.Data.Filter(order, minfreq, maxfreq);
            var s1 = new DataSerie();
            s1.Alloc(serie1.Count);
            var p = new FilterSingleChannel { Filter = f };
            p.FilterSerie(serie1, s1);
            var sd1 = s1.Samples;

            s1 = new DataSerie();
            s1.Alloc(serie2.Count);
            p.Filter = f;
            p.FilterSerie(serie2, s1);
            var sd2 = s1.Samples;

            var x = sd1.CrossCorrelation(sd2, Order);
            x.NormalizeL2();
            return x;
        }

        /// <summary>
        /// Band-passes both series with a third-order 0.1–6 Hz filter. It returns their dot product
        /// divided by the product of their norms, a value from -1 to 1: identical signals give 1
        /// and sign-flipped ones give -1.
        /// </summary>
        private static double _CorrelationCefficient(DataSerie serie1, DataSerie serie2)
        {
            const double minfreq = .1;
            const double maxfreq = 6.0;
            const short order = 3;
            var f = new ralvaTra.Signum.Data.Filter(order, minfreq, maxfreq);
            var s1 = new DataSerie();
            s1.Alloc(serie1.Count);
            var p = new FilterSingleChannel { Filter = f };
            p.FilterSerie(serie1, s1);
            var sd1 = s1.Samples;

            s1 = new DataSerie();
            s1.Alloc(serie2.Count);
            p.Filter = f;
            p.FilterSerie(serie2, s1);
            var sd2 = s1.Samples;

            var dp = sd1.DotProd(sd2);
            var n1 = sd1.NormL2();
            var n2 = sd2.NormL2();
            double r = 0;
            // When either filtered signal is effectively silent, the coefficient stays 0 instead
            // of dividing by almost nothing.
            if (n1 * n2 > 4.94e-321)
                r = dp / (n1 * n2);

            return r;
        }
    }

    
}
