/*
 * Produces one integer sample per channel for a given sample counter. Channel i repeats every
 * samplingRate / (i + 1) samples, so it completes i + 1 cycles per second of samples. Wave type,
 * amplitude, offset and the conversion to counts come from a Configuration fixed to
 * TELLERA64_32_G1. Initialize must run before GetSamples, because it allocates the period table
 * and reads the amplitude and offset.
 */
using log4net;
using System;
using System.Runtime.CompilerServices;

namespace SelraLor
{
    public class TELLERA_Generator
    {
        private static ILog _logger = LogManager.GetLogger(typeof(TELLERA_Generator));

        private double[] _samplesInPeriod;

        private double _amplitude;
        private double _offset;

        private Configuration _config;

        private uint _samplingRate = 1000;
        private uint _channelCount = 64;

        public TELLERA_Generator()
        {
            _config = new(SDKAmplifiers.TELLERA64_32_G1);
        }

        public void Initialize(uint samlpingRate, uint channelCount)
        {
            _samplingRate = samlpingRate;
            _channelCount = channelCount;

            _samplesInPeriod = new double[channelCount];
            // At 1000 Hz, channel 0 has a period of 1000 samples and channel 3 has a period of
            // 250. The periods are doubles, so rates that do not divide evenly give fractional
            // periods.
            for (int i = 0; i < channelCount; ++i)
            {
                double multiplier = i + 1;
                _samplesInPeriod[i] = _samplingRate / multiplier;
            }

            _amplitude = _config.Amplitude;
            _offset = _config.SignalOffset;
        }

        public int[] GetSamples(UInt32 sampleCounter)
        {
            int[] samples = new int[_channelCount];

            for (int i = 0; i < _channelCount; ++i)
            {
                var wave = _WaveValue_muV(sampleCounter, i);
                // The microvolt value is scaled by ResolutionReciprocal, reduced by SDKOffset and
                // rounded to the nearest count.
                samples[i] = (int) Math.Round(wave * _config.ResolutionReciprocal - _config.SDKOffset);
            }

            return samples;
        }

        private int CalcImpedanceValue(uint sampleCounter, int j)
        {
            // The value alternates every 10 seconds of samples between the base value and twice
            // the base. For channel j = 3 that is 33 in even intervals and 66 in odd ones.
            if ((sampleCounter / (_samplingRate * 10UL)) % 2 == 0)
            {
                return ((j * 10) + (j % 10));
            }
            else
                return 2 * ((j * 10) + (j % 10));
        }


        private double _WaveValue_muV(uint sampleCounter, int channel_number)
        {
            // The triangle form adds the offset, while sine and square are centered on zero. For
            // the triangle, with a period of 1000 and amplitude A, counter 0 gives A/2 + offset
            // and counter 500 gives −A/2 + offset. The square form is low up to and including
            // mid-period and high after it. Any other wave type throws.
            double samplesInPeriod = _samplesInPeriod[channel_number];

            if (_config.WaveType == SelraLor.Packets.CalibrationWaveFormTypes.TRIANGLE)
            {
                double coeff = _amplitude / samplesInPeriod;

                return ((2.0 * coeff * Math.Abs(sampleCounter % samplesInPeriod - samplesInPeriod / 2)) - _amplitude / 2) + _offset;
            }
            else if (_config.WaveType == SelraLor.Packets.CalibrationWaveFormTypes.SIN)
            {
                return _amplitude / 2 * Math.Sin(2.0 * Math.PI * (sampleCounter % samplesInPeriod) / samplesInPeriod);
            }
            else if (_config.WaveType == SelraLor.Packets.CalibrationWaveFormTypes.SQUARE)
            {

                if ((sampleCounter % samplesInPeriod) > samplesInPeriod / 2)
                {
                    return _amplitude / 2;
                }
                else
                {
                    return -_amplitude / 2;
                }
            }
            else
            {
                throw new Exception("Unknown wave type");
            }
        }



    }
}
