// The detection member of WaveDetector.
using System;
using System.Collections.Generic;

namespace Toolbox.PellaNix
{
    public partial class WaveDetector
    {
        /// <summary>
        /// Splits data into half-waves between successive extrema and returns them in halfWaves, and
        /// the same list merged by PostProcess in waves. A sample is an extremum when it is the largest
        /// (or smallest) within half a period at MaxFrequency on either side, so none lies closer to
        /// the ends than that; successive extrema of one kind keep the more extreme. Each tuple holds
        /// amplitude |end - start|, duration in seconds, falling, start sample index and start value.
        /// </summary>
        public void Detect(double[] data, ref Tuple<double, double, bool, int, double>[] halfWaves,
            ref Tuple<double, double, bool, int, double>[] waves)
        {
            _searchSize = Math.Max(1, _GetSearchLen() / 2);
            List<int> extrema = new List<int>();
            List<bool> isMax = new List<bool>();
            for (int i = _searchSize; i < data.Length - _searchSize; i++)
            {
                bool max = true, min = true;
                for (int k = i - _searchSize; k <= i + _searchSize && (max || min); k++)
                {
                    if (data[k] > data[i]) max = false;
                    if (data[k] < data[i]) min = false;
                }
                if (max == min)
                    continue;
                int last = extrema.Count - 1;
                if (last >= 0 && isMax[last] == max)
                {
                    // same kind twice in a row: keep the more extreme one
                    if (max ? data[i] > data[extrema[last]] : data[i] < data[extrema[last]])
                        extrema[last] = i;
                    continue;
                }
                extrema.Add(i);
                isMax.Add(max);
            }

            List<Tuple<double, double, bool, int, double>> list = new List<Tuple<double, double, bool, int, double>>();
            for (int e = 0; e + 1 < extrema.Count; e++)
            {
                int start = extrema[e], end = extrema[e + 1];
                list.Add(new Tuple<double, double, bool, int, double>(Math.Abs(data[end] - data[start]),
                    (end - start) / _samplingRate, data[end] < data[start], start, data[start]));
            }
            halfWaves = list.ToArray();
            // PostProcess needs at least three half-waves to compare
            waves = list.Count < 3 ? list.ToArray() : PostProcess(list).ToArray();
        }
    }
}
