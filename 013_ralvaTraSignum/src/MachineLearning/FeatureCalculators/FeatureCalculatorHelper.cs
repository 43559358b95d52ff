/*
 * Builds training inputs for feature calculators. A training sample is unpacked into a packet with
 * one series per channel, and a packet is cut into fixed-length blocks; each block goes to a
 * calculator and is tagged with a class. Each instance also owns a processing chain that the
 * constructor links back to front through PreProcessor: combination, then derivation, then filter.
 * The filter stage gets an info manager, which is loaded with all labels from a shared config
 * cache. Initialize stores the montage and filter settings in that manager, and
 * ApplyTrainingMontage then runs a packet through the chain.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Signum.Server;
using ralvaTra.Signum.Server.Processors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public class FeatureCalculatorHelper
    {
        /// <summary>
        /// Static, so one cache serves every helper instance; it is created with a fresh Guid when
        /// the class is first used.
        /// </summary>
        static ConfigCache _cache = ConfigCache.GetInstance(Guid.NewGuid());

        protected IInfoManager _infoManager;
        private FilterProcessor _filterProcessor;

        public FeatureCalculatorHelper()
        {
            var combinationProcessor = new CombinationProcessor();
            var derivationProcessor = new DerivationProcessor() { PreProcessor = combinationProcessor };
            // Only the last stage is kept in a field, so Process and Reset are always called on
            // the filter stage.
            _filterProcessor = new FilterProcessor { PreProcessor = derivationProcessor };
            _infoManager = new InfoManager(Guid.NewGuid());
            _filterProcessor.InfoManager = _infoManager;

            // Each item is cast to Label by the foreach, so an item of another type throws
            // InvalidCastException here.
            var labels = _cache.GetConfigInfo(InfoTypes.LabelInfo);
            var labelCollection = new LabelCollection();
            foreach (Label label in labels)
            {
                labelCollection.Add(label);
            }
            _infoManager.SetInfo(labelCollection);

        }

        /// <summary>
        /// Reads the sample's flat data as Channels consecutive runs of Duration × SampleRate
        /// doubles, truncated to int. Example: 2 channels, 30 s at 256 Hz gives 7680 values per
        /// channel, and channel 1 starts at byte offset 7680 × 8. LabelName must hold at least
        /// Channels names separated by ';', or names[i] throws.
        /// </summary>
        public static DataPacket GetDataPacketDataFromSample(TrainingSample sample)
        {
            var res = new DataPacket();
            res.Timestamp = sample.TimeStamp;
            res.Duration = TimeSpan.FromSeconds(sample.Duration);
            res.BaseSamplingRate = new SamplingRate((int)sample.SampleRate);

            var badSamples = (int)(sample.Duration * sample.SampleRate);
            var data = sample.GetData();
            var names = sample.LabelName.Split(';');
            for (int i = 0; i < sample.Channels; i++)
            {
                var dataSerie = new DataSerie() { Name = names[i] };
                dataSerie.SamplingRate = new SamplingRate((int)sample.SampleRate);
                dataSerie.SeriesDescriptionId = SeriesDescriptions.FENVEZA;
                dataSerie.Alloc(badSamples);
                var samples = dataSerie.Samples;
                // BlockCopy counts bytes, so sizeof(double) scales both offset and length; it
                // throws if data holds fewer than Channels × badSamples values.
                Buffer.BlockCopy(data, i * badSamples * sizeof(double), samples, 0, badSamples * sizeof(double));
                res.Add(dataSerie);
            }

            return res;
        }


        /// <summary>
        /// Block count comes from the packet duration, not the series length: 65 s with blocksize
        /// 30 gives 2 blocks, and the shorter tail is dropped. Block length uses the packet's base
        /// rate for every series, while the calculator gets each series' own rate.
        /// </summary>
        public static List<FeatureVector> GetFeatureVectorFromDataPacket(IFeatureCalculator calculator, int classification, DataPacket packet, int blocksize, int maxSeries = int.MaxValue, int maxblocksprChannel = int.MaxValue)
        {
            var res = new List<FeatureVector>();

            int blocksprChannel = Math.Min(maxblocksprChannel, (int)(packet.Duration.TotalSeconds / blocksize));
            int blockLen = (int)(blocksize * (double)packet.BaseSamplingRate);
            // One buffer serves every block and is overwritten by the next copy, so a calculator
            // that kept the array would see later data.
            var data = new double[blockLen];

            int series = 0;
            for (int i = 0; i < packet.Count; ++i)
            {
                // maxSeries counts only series with samples, because empty ones are skipped before
                // the counter is incremented.
                if (series == maxSeries)
                    break;
                var serie = packet[i];
                if (serie.Samples.Length == 0)
                    continue;

                for (int blk = 0; blk < blocksprChannel; ++blk)
                {
                    Buffer.BlockCopy(serie.Samples, blk * blockLen * sizeof(double), data, 0, blockLen * sizeof(double));
                    var inputs = calculator.CalculateFeatures(data, (double)serie.SamplingRate);
                    var fv = new FeatureVector(classification, inputs);
                    res.Add(fv);
                }
                ++series;
            }

            return res;
        }

   
        /// <summary>
        /// A null montage skips the montage update; the channel control is replaced in every case.
        /// </summary>
        public void Initialize(Montage montage, double? lowCut, double? highcut)
        {
            if (montage != null)
               _infoManager.SetInfo(montage);
            var allChannel = GetAllChannelControl(lowCut, highcut);
            _infoManager.SetInfo(allChannel);
        }

        /// <summary>
        /// Both cutoffs give a band-pass, only lowCut a high-pass, only highcut a low-pass, and
        /// neither an empty filter list. The unused cutoff of a one-sided filter is passed as 0.0,
        /// and every branch passes the same 30.0 and double.MaxValue.
        /// </summary>
        public static AllChannelControl GetAllChannelControl(double? lowCut, double? highcut)
        {
            AllChannelControl res = null;
            if (lowCut != null && highcut != null)
            {
                Filter filter = new Filter(FilterTypes.BandPass, (double)lowCut, (double)highcut);
                res = new AllChannelControl(30.0, double.MaxValue, new Filter[] { filter });
            }
            else if (lowCut != null)
            {
                Filter filter = new Filter(FilterTypes.HighPass, (double)lowCut, 0.0);
                res = new AllChannelControl(30.0, double.MaxValue, new Filter[] { filter });
            }
            else if (highcut != null)
            {
                Filter filter = new Filter(FilterTypes.LowPass, 0.0, (double)highcut);
                res = new AllChannelControl(30.0, double.MaxValue, new Filter[] { filter });
            }
            else
                res = new AllChannelControl(30.0, double.MaxValue, new Filter[] { });

            return res;
        }

        public ISettingsInfo GetInfo(Guid InfoType)
        {
            // Asks for the info valid at the current local time; the result is null when the found
            // info is not an ISettingsInfo.
            return _infoManager.GetInfo(InfoType, DateTime.Now) as ISettingsInfo;
        }

        public void Reset()
        {
            _filterProcessor.Reset();
        }

        public DataPacket ApplyTrainingMontage(DataPacket dataPacket)
        {
            IPacket[] outpacket;
            _filterProcessor.Process(dataPacket, out outpacket);
            // Only the first output is returned. It is null if that output is not a DataPacket,
            // and indexing throws if the chain produced no packets.
            return outpacket[0] as DataPacket;
        }
    }
}
