using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.Data
{
    public class Spectrum
    {
        private List<double> _data;
        private int _bins;
        private double _freqRes;

        public Spectrum(double[] data, int bins, double frequenceRes)
        {
            _data = data.ToList();
            _bins = bins;            
            _freqRes = frequenceRes;
        }

        public int Bins { get { return _bins; } }
        public double FreqRes { get { return _freqRes; } }
        /// <summary>
        /// With resolution 0.5 Hz and 256 bins this gives 128 Hz.
        /// </summary>
        public double Nyquist { get { return _freqRes * _bins; } }

        public double Bin2Freq(int bin)
        {
            return _freqRes * bin;
        }

        /// <summary>
        /// Estimate the (fractional) bin of a frequency
        /// </summary>
        /// <param name="freq"></param>
        /// <returns></returns>
        public double Freq2Bin(double freq)
        {
            return freq/_freqRes;
        }

        public List<double> Data { get { return _data; } }

        /// <summary>
        /// Gives total power over the whole frequency range
        /// </summary>
        /// <param name="noiseLevel"></param> // data values below or equal to this value are considered noise/zero
        /// <returns></returns>
        public double TotalPower(double noiseLevel)
        {
            // Only values strictly above noiseLevel count toward the total.
            return _data.Where(x => x > noiseLevel).Sum();
        }

        /// <summary>
        /// Sums the data between the bins of the given frequencies.
        /// The unit of the frequencies is Hertz
        /// </summary>
        /// <param name="lowerBound"></param>
        /// <param name="upperBound"></param>
        /// <returns></returns>
        public double BandPower(double lowerBound, double upperBound)
        {
            if (lowerBound >= upperBound)
                return 0;
            if (lowerBound < 0 || upperBound < 0)
                return 0;
            if (_freqRes <= 0)
                return 0;

            // Round to nearest bin
            int startBin = (int)(lowerBound / _freqRes + 0.5);
            // And round up to nearest bin edge, where 1 means the edge
            double startRest = 0.5 - (lowerBound - _freqRes * startBin) / _freqRes; //  number between 0 and 1
            int endBin = (int)(upperBound / _freqRes + 0.5);
            double endRest = 0.5 + (upperBound - _freqRes * endBin) / _freqRes; // same for end

            // startRest and endRest weight the partial edge bins; whole bins strictly between
            // startBin and endBin are summed in full.
            if (startBin >= _bins) // none of the requested data is present
                return 0;

            if (startBin == 0) // the DC bin has no part below 0 Hz, so it counts whole
                startRest = 1;

            if (endBin >= _bins) // only run to end of data
            {
                endBin = _bins - 1;
                endRest = 1;
            }

            if (startBin == endBin)
            {
                // Avoids counting twice
                // if this one is inplace startBin will cover the value
                startRest = startRest + endRest - 1; // the share of this one bin that the band covers
                endRest = 0;
            }

            return startRest * _data[startBin] + endRest * _data[endBin]
                + _data.GetRange(startBin + 1, Math.Max(0, endBin - startBin - 1)).Sum();
        }

        /// <summary>
        /// Returns the frequency value of the highest  peak in the power spectrum
        /// </summary>
        /// <returns></returns>
        public double PeakFrequency()
        {
            if (_freqRes <= 0)
                return 0;
            double p = _data.Max();
            return Bin2Freq(_data.IndexOf(p));
        }

        public double PeakFrequency(double lowerBound, double upperBound)
        {
            if (_freqRes <= 0)
                return 0;

            // Both bins are capped at Bins so that GetRange stays within the data.
            int startBin = (int)Math.Min(_bins, (Freq2Bin(lowerBound) + 0.5));
            int endBin = (int)Math.Min(_bins, (Freq2Bin(upperBound))); // No +0.5 here to avoid reaching out of bounds outside of spectrum
            if (endBin <= startBin) // an empty or reversed band has no peak
                return 0;
            double p = _data.GetRange(startBin, endBin - startBin).Max();
            // IndexOf returns the first bin in the whole data holding the peak value, which may
            // lie before startBin.
            return Bin2Freq(_data.IndexOf(p));
        }

        public double Power(double frequency)
        {
            if (_freqRes <= 0)
                return 0;
            double exactBin = Freq2Bin(frequency);
			if ((int)exactBin > (_bins -1))
				return 0;
            // The two neighbouring bins are blended linearly. At bin 4.25 the result is 0.75 × bin
            // 4 plus 0.25 × bin 5, divided by the resolution to give power per hertz.
            double decimals = exactBin - (int)exactBin;
            double power = (1.0 - decimals) * _data[(int) exactBin] + decimals * _data[(int) exactBin + 1] ;
            return power / _freqRes;
        }

        public double SpectralEdge(double threshold, double noiseLevel)
        {
            if (_freqRes <= 0)
                return 0;
            if (threshold > 1)
                return Nyquist;
            // The threshold is a fraction of total power; above 1 the Nyquist frequency is
            // returned directly.
            double totalPower = threshold * TotalPower(noiseLevel);
            double sumPower = 0;
            int index = -1;
           
            while (sumPower < totalPower && index < (_bins - 1))
            {
                ++index;
                // This loop counts values equal to noiseLevel, which TotalPower excludes.
                if (_data[index] >= noiseLevel)
                  sumPower += _data[index];
            }
            if (index <= -1)
                return 0;
            return Bin2Freq(index);
        }
            
    }
}
