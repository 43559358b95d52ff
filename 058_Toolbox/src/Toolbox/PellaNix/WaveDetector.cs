using System.Collections.Generic;

namespace Toolbox.PellaNix
{
    public partial class WaveDetector
    {
        private int _searchSize = 0;
        private int _maSize = 0;
        private double _samplingRate = 0;
        private double _maxFreq = 0;

        public WaveDetector()
        {
        }

        public double SamplingRate { set { _samplingRate = value; } }

        public double MaxFrequency { set { _maxFreq = value; } }

        /// <summary>
        /// Samples per period at the maximum frequency, truncated. For example, 1000 Hz and 50 Hz
        /// give 20. Returns 0 while no maximum frequency is set.
        /// </summary>
        public int _GetSearchLen()
        {
            double d = _maxFreq;
            if (d == 0)
                return 0;
            return (int)(_samplingRate / d);
        }

        /// <summary>
        /// Needs at least one entry, since halfWaves[0] throws on an empty list.
        /// </summary>
        public List<System.Tuple<double, double, bool, int, double>> PostProcess(
            List<System.Tuple<double, double, bool, int, double>> halfWaves)
        {
            System.Tuple<double, double, bool, int, double> item;
            int i;
            System.Tuple<double, double, bool, int, double> item3;
            System.Tuple<double, double, bool, int, double> item2;
            List<System.Tuple<double, double, bool, int, double>> list = new List<System.Tuple<double, double, bool, int, double>>(0);
            item2 = null;
            item3 = null;
            item = halfWaves[0];
            for (i = 1; i < halfWaves.Count - 1; i++)
            {
                item2 = halfWaves[i];
                item3 = halfWaves[i + 1];
                // When the current Item1 exceeds the next one, nothing merges and the pending wave
                // is emitted.
                if (item2.Item1 > item3.Item1)
                {
                    list.Add(item);
                    item = item2;
                    continue;
                }

                // Compares the mean ratio of pending and next with the ratio of all three merged.
                // For example, (10,2), (2,1) and (8,2) give a mean of 4.5, a merged ratio of 16/5
                // = 3.2 and a quotient of 1.41, so they merge.
                double num3 = item.Item1 / item.Item2;
                double num = item3.Item1 / item3.Item2;
                double num5 = (num + num3) * 0.5;
                double item4 = item.Item1 - item2.Item1;
                double num7 = item3.Item1 + item4;
                double item5 = item.Item2 + item2.Item2;
                double num9 = item3.Item2 + item5;
                double num10 = num7 / num9;
                if (num5 / num10 < 1.5)
                {
                    // The merged wave keeps Item3 to Item5 of the pending wave.
                    item = new System.Tuple<double, double, bool, int, double>(num7, num9, item.Item3, item.Item4,
                        item.Item5);
                    // Skips the next entry, since the merge consumed it.
                    i++;
                    continue;
                }

                list.Add(item);
                item = item2;
            }

            // The last two entries are appended unchanged.
            list.Add(item2);
            list.Add(item3);
            return list;
        }
    }
}
