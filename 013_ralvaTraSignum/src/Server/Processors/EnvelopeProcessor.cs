/*
 * Converts each series of incoming data packets into a 1 Hz envelope. Samples that equal the
 * maximum of a one-second window around them are stored as timestamped peaks, and each packet's
 * start time and duration are queued. Once the newest peak lies after the current packet's
 * timestamp, every queued packet of that series is rebuilt by linear interpolation between peaks
 * at 4 Hz. The rebuilt signal is smoothed by that series' low-pass IIR filter and reduced to 1 Hz
 * by taking the maximum of each group of four. Per-series state sits in parallel lists indexed by
 * series number, and a segments info event rebuilds the filters.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.PellaNix;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.Server.Processors
{
    public class EnvelopeProcessor : AProcessor
    {
        private static readonly ILog _logger    = LogManager.GetLogger(typeof(EnvelopeProcessor));

        private Transformation _transformation;
        // Peaks, pending packets and filter state are kept per series index.
        private List<List<(DateTime, double)>> _peaks = new List<List<(DateTime, double)>>();
        /// <summary>
        /// Start times of packets waiting for a later peak, dequeued in step with _packetsDuration.
        /// </summary>
        private List<Queue<DateTime>> _packetsTime    = new List<Queue<DateTime>>();
        /// <summary>
        /// Durations in seconds, computed as sample count divided by sampling rate; for example, 60
        /// samples at 4 Hz give 15 s.
        /// </summary>
        private List<Queue<double>> _packetsDuration  = new List<Queue<double>>();
        /// <summary>
        /// One filter per series, so filter memory carries across that series' packets until a
        /// segments event rebuilds it.
        /// </summary>
        private List<Iir64f> _filter                  = new List<Iir64f>();

        public EnvelopeProcessor()
        {
            // Sets the base-class field _preProcessDefault to the full type name of
            // TrendFilterProcessor.
            _preProcessDefault = "ralvaTra.Signum.Server.Processors.TrendFilterProcessor";
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            try
            {
                // Non-data packets produce no output and report false.
                if (packetIn.PacketType != PacketTypes.DataPacket)
                {
                    packetsOut = new IPacket[] { };
                    return false;
                }
                DataPacket dataPacketIn = packetIn as DataPacket;

                // On N'OUBLIE PAS LES PACKETS SANS SIGNAUX
                if (dataPacketIn.Duration.TotalSeconds <= 0 || dataPacketIn.Count == 0)
                {
                    // Packets with no series or a non-positive duration are dropped and report
                    // false.
                    packetsOut = new IPacket[] { };
                    return false;
                }

                var output = new List<DataPacket>();
                for (int serieIndex = 0; serieIndex < dataPacketIn.Count; serieIndex++)
                {
                    // Adding one entry to each of the four lists for a new index keeps them
                    // aligned by series number.
                    if (_peaks.Count <= serieIndex)
                    {
                        _peaks.Add(new List<(DateTime, double)>());
                        _packetsTime.Add(new Queue<DateTime>());
                        _packetsDuration.Add(new Queue<double>());
                        _filter.Add(_InitializeFilter());
                    }
                    double[] samples = dataPacketIn[serieIndex].Samples;

                    double samplingRate = dataPacketIn[serieIndex].SamplingRate;
                    DateTime time = dataPacketIn.Timestamp;
                    _packetsTime[serieIndex].Enqueue(time);
                    _packetsDuration[serieIndex].Enqueue(samples.Length / samplingRate);

                    var abs = samples.Abs();
                    // One second of samples; at 4 Hz the window is 4 samples.
                    var window = (int)(1.0 * samplingRate);

                    for (int sampleIndex = 0; sampleIndex < samples.Length; sampleIndex++)
                    {
                        // Determine samples to the left
                        double sample = samples[sampleIndex];
                        // The window is centred where possible: at 4 Hz and sampleIndex 5, start
                        // is 3 and samples 3 to 6 are compared; at sampleIndex 0 it covers 0 to 3.
                        var start = Math.Max(0, sampleIndex - window / 2);
                        // Despite its name, the window also includes samples to the right of the
                        // current one, and the comparison uses the raw signed samples.
                        var maxLeft = samples.Skip(start).Take(window).Max();
                        // Additionally we could determine samples to the right, this would have an "enveloppe" effect

                        // Peak?
                        if (sample >= maxLeft)
                        {
                            // The peak time is the packet timestamp plus the sample offset; index
                            // 6 at 4 Hz lies 1.5 s after the start.
                            double seconds = sampleIndex / samplingRate;
                            DateTime peakTime = time.AddSeconds(seconds);
                            _peaks[serieIndex].Add((peakTime, sample));
                        }
                    }

                    // Do we have peak in the future ? if so NOW is "in the past" : we have to interpolate
                    if (_peaks[serieIndex].Any() && time < _peaks[serieIndex].Last().Item1)
                    {
                        // All queued packets of this series are emitted together; until this
                        // condition holds, packets only accumulate and produce no output.
                        while (_packetsTime[serieIndex].Any())
                        {
                            DateTime packetTime = _packetsTime[serieIndex].Dequeue();
                            double duration = _packetsDuration[serieIndex].Dequeue();

                            // Single sampled data
                            var interp = new double[(int)(duration * 4)]; // We sample at 4Hz, prefiltered signals are 1Hz
                            int index = 0;
                            // Steps of 250 ms from the packet start fill the array; 15 s gives 60
                            // steps, indices 0 to 59.
                            for (DateTime now = packetTime; now < packetTime.AddSeconds(duration); now = now.AddMilliseconds(250))
                            {
                                _Interpolate(_peaks[serieIndex], interp, index, now);
                                index++;
                            }

                            // The code then reads interp as the filtered signal.
                            _filter[serieIndex].Filter(interp);

                            {
                                // Native data is 15s packets of 60 samples (4Hz)

                                // Max down to 1 Hz
                                double[] downInterp = new double[interp.Length / 4];
                                for (int sampleIndex = 0; sampleIndex < downInterp.Length; sampleIndex++)
                                    downInterp[sampleIndex] = interp.Skip(sampleIndex * 4).Take(4).Max();

                                // Create packet
                                var outputPacket = new DataPacket();
                                var serie = new DataSerie();
                                // The description is copied from the input series, then the
                                // sampling rate is overridden to 1 Hz.
                                serie.CopyDescriptionFrom(dataPacketIn[serieIndex]);
                                outputPacket.Add(serie);
                                outputPacket[0].SamplingRate = new SamplingRate(1);
                                outputPacket[0].Alloc(downInterp.Length);
                                for (int sampleIndex = 0; sampleIndex < downInterp.Length; sampleIndex++)
                                    outputPacket[0][sampleIndex] = downInterp[sampleIndex];
                                // The timestamp is the queued packet's start, not the current
                                // packet's, so output keeps the timing of the input it was rebuilt
                                // from.
                                outputPacket.Timestamp = packetTime;
                                output.Add(outputPacket);
                            }
                        }
                    }
                }
                // Returns true even when every series is still waiting for a later peak and the
                // array is empty.
                packetsOut = output.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // The error is logged here and rethrown unchanged to the caller.
                throw;
            }            
        }

        /// <summary>
        /// Takes the latest peak at or before now and the first peak strictly after it, then places
        /// now on the straight line between them; for peaks (0 s, 2) and (4 s, 6) and now at 1 s,
        /// the slope is 1 and the value is 3.
        /// </summary>
        private static void _Interpolate(List<(DateTime, double)> peaks, double[] interp, int j, DateTime now)
        {
            // Get 2 indexes and interpollate
            var (x1, y1) = peaks.FindLast(index => now >= index.Item1);
            var (x2, y2) = peaks.Find(index => now < index.Item1);

            double t = (x2 - x1).TotalSeconds;
            double slope = (y2 - y1) / t;
            // The offset is taken as (now - x1), which is zero or positive.
            interp[j] = y1 + slope * (now - x1).TotalSeconds;
        }

        private static Iir64f _InitializeFilter()
        {
            // Defines a low-pass filter (based on 2 biquad filters and not CIA3001 filter)
            // See this tutorial: https://ch.mathworks.com/help/signal/ug/practical-introduction-to-digital-filtering.html
            double fL = 0.16/2;     // normalized low  cutoff frequency (to fs)
            int n = 3;              // filter order
            double r = 0.5;         // pass band ripple [dB]
            IIRFilterType type = IIRFilterType.Chebyshev1;

            Iir64f filter = new Iir64f();
            filter.GenLowPass(fL, r, n, type);
            
            return filter;
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        public override void Reset()
        {
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            if (e.InfoType == InfoTypes.TransformationInfo)
            {
                _transformation = e.Info as Transformation;
            }
            if (e.InfoType == InfoTypes.Segments)
            {
                // Only the filters are rebuilt, which clears their memory; peaks and queued
                // packets are kept.
                for (int i = 0; i < _filter.Count; i++)
                    _filter[i] = _InitializeFilter();
            }
        }

        public override bool UpdatePacketSize => false;
    }
}
