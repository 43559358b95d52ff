/*
 * Computes ten features for one block of one channel. The first six are band powers from a power
 * spectrum, each as a fraction of their sum. The last four are the median and relative spread of
 * the detected waves' peak-to-peak amplitudes, then the same two for their durations. The
 * list-returning CalculateFeatures passes this instance to FeatureCalculatorHelper, which cuts a
 * DataPacket into blocks and calls the array overload on each. Dimension matches the ten values.
 * TrainingMontage builds a new bipolar montage of eighteen traces each time it is read.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Signum.Server.Processors;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;
using System;
using System.Collections.Generic;
using System.Linq;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;
using WindowType = Toolbox.PellaNix.SignalProc.WindowType;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public  class SeizurePow : FeatureCalculatorBase
    {

        /// <summary>
        /// Created per instance, so each calculator builds its own processing chain and info
        /// manager.
        /// </summary>
        private FeatureCalculatorHelper _featureCalcHelper;

        public override Guid FeatureCalculatorId
        {
            get
            {
                return Data.FeatureCalculators.SeizurePow;
            }
        }

        public void Initialize(string parameters)
        {
         
        }

        public SeizurePow()
        {
            _featureCalcHelper = new FeatureCalculatorHelper();

            Dimension = 10;
            Version = 1;
        }

        /// <summary>
        /// Result order: delta, theta, alpha, beta, gamma and high as fractions of total power,
        /// then median amplitude, amplitude RSD, median duration and duration RSD.
        /// </summary>
        public override double[] CalculateFeatures(double[] data, double samplingRate)
        {

            // FFT computation

            var fft = new Fft64f();
            fft.DetrendType = Detrend.Mean;
            fft.Overlap = 0.0;
            fft.Window = WindowType.Hann;
            double freqRes = 0.5;

            // Together with the sampling rate, the 0.5 resolution fixes blockLength, and
            // blockLength fixes how many bins psdMag needs.
            int blockLength = fft.BlockLength(samplingRate, freqRes);
            int binCount = fft.BinCount(blockLength);

            double[] psdMag = new double[binCount];

            fft.PowerSpectrum(data, psdMag, blockLength, data.Length); // P = PowerSpec(data)

            // Energy measure for the different subbands
            var spectrum = new Spectrum(psdMag, binCount, fft.GetBinResolution(samplingRate, freqRes));
            // The FFT object is released once psdMag and the bin resolution have been taken from
            // it.
            fft.Dispose();         
            double delta = spectrum.BandPower(0.0, 2.5);
            double theta = spectrum.BandPower(2.5, 4);
            double alpha = spectrum.BandPower(4, 8);
            double beta = spectrum.BandPower(8, 13);
            double gamma = spectrum.BandPower(13, 30);
            double high = spectrum.BandPower(30, 40);
            // The six bands run contiguously from 0 to 40, so the ratios sum to 1; powers of 4, 2,
            // 1, 1, 1 and 1 give delta 0.4.
            double totPow = delta + theta + alpha + beta + gamma + high;
            List<double> bands = new List<double>() { delta / totPow, theta / totPow, alpha / totPow, beta / totPow, gamma / totPow, high / totPow };


            // Wave detector algorithm
            double[] amplitudes;
            double[] durations;
            _WaveDetect(data, 25.0, samplingRate, out amplitudes, out durations);
            var medianAmpl = amplitudes.Median();
            bands.Add(medianAmpl);
            // Relative standard deviation is the square root of the variance over the mean: mean
            // 50 with variance 100 gives 10 / 50 = 0.2.
            var RSD_Amp = Math.Sqrt(amplitudes.Variance()) / amplitudes.Mean();
            bands.Add(RSD_Amp);

            var medianDurations = durations.Median();
            bands.Add(medianDurations);
            var RSD_Dur = Math.Sqrt(durations.Variance()) / durations.Mean();
            bands.Add(RSD_Dur);

            
            return bands.ToArray();

        }

        /// <summary>
        /// Only the stats array becomes output. Item1 of each entry becomes an amplitude and Item2
        /// a duration, so both arrays have one entry per stats entry.
        /// </summary>
        private static void _WaveDetect(double[] data, double maxfreq, double samplingRate, out double[] amplitudes, out double[] durations)
        {

            var wd = new WaveDetector();

            wd.MaxFrequency = maxfreq;
            wd.SamplingRate = samplingRate;
            Tuple<double, double, bool, int, double>[] waves = null;
            Tuple<double, double, bool, int, double>[] stats = null;
            wd.Detect(data, ref waves, ref stats);

            // Convert to peak-to-peak amplitudes and wave times 
            amplitudes = new double[stats.Length];
            durations = new double[stats.Length];


            for (int i = 0; i < stats.Length; i++)
            {
                amplitudes[i] = stats[i].Item1;  // peak-to-peak values
                durations[i] = stats[i].Item2;    // duration
            }
        }

        public List<FeatureVector> CalculateFeatures(DataPacket packet, int classification, int blocksize, 
                                                       int maxSeries = int.MaxValue, int maxblocksprChannel = Int32.MaxValue)
        {
            // Delegates block slicing to the helper, with this instance as the calculator for
            // every block.
            return FeatureCalculatorHelper.GetFeatureVectorFromDataPacket(this, classification, packet, blocksize, maxSeries, maxblocksprChannel);
        }

        public void SetFilters(double? lowcut, double? highcut)
        {
        }



        private static Montage _CreateTrainingMontage()
        {
           Montage montage = new Montage();

            _AddTrace(montage, "Fp1", "F7");
            _AddTrace(montage, "F7", "T3");
            _AddTrace(montage, "T3", "T5");
            _AddTrace(montage, "T5", "O1");
            _AddTrace(montage, "Fp1", "F3");
            _AddTrace(montage, "F3", "C3");
            _AddTrace(montage, "C3", "P3");
            _AddTrace(montage, "P3", "O1");
            _AddTrace(montage, "Fz", "Cz");
            _AddTrace(montage, "Cz", "Pz");
            _AddTrace(montage, "Fp2", "F4");
            _AddTrace(montage, "F4", "C4");
            _AddTrace(montage, "C4", "P4");
            _AddTrace(montage, "P4", "O2");
            _AddTrace(montage, "Fp2", "F8");
            _AddTrace(montage, "F8", "T4");
            _AddTrace(montage, "T4", "T6");
            _AddTrace(montage, "T6", "O2");

            return montage;
        }

        /// <summary>
        /// The trace index is the trace count before adding, so traces are numbered 0, 1, 2 and so
        /// on in call order.
        /// </summary>
        private static void _AddTrace(Montage montage, string active, string reference)
        {
            MontageTrace trace = new MontageTrace();
            var traceindex = montage.Traces.Count;
            var traceCombinationActive = new TraceCombination(active, 1.0);
            var traceCombinationReference = new TraceCombination(reference, -1.0);
            // Weights +1 and -1 make each trace active minus reference, and the name joins the
            // two, for example "Fp1-F7".
            trace = new MontageTrace(Guid.NewGuid(), traceindex, active + "-" + reference, false, 0, true, true, true,
                new MontageDisplayParameter(30.0, double.MaxValue),
                new Filter[] { }, new TraceCombination[] { traceCombinationActive, traceCombinationReference });

            montage.Traces.Add(trace);
        }


        /// <summary>
        /// Rebuilt on every read, so each access returns a new Montage with fresh trace Guids.
        /// </summary>
        public Montage TrainingMontage { get{ return _CreateTrainingMontage();  } }
    }
}
