/*
 * Writes trend packets to a tab-separated text file: four parameter lines and a column header,
 * then one line per sample index of each packet, timed from the packet start and the first trace's
 * sampling rate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Writes a trend as tab separated text: a header with the transformation, sampling rate,
    /// unit and duration, then one line per sample with its time and one column per trace.
    /// </summary>
    public class TrendExportHelper
    {
        public void Export(string file, IEnumerable<FloatDataPacket> packets, TrendExportParameters parameters)
        {
            using (var writer = new StreamWriter(file))
            {
                writer.WriteLine(parameters.TransformationName);
                writer.WriteLine("Sampling rate\t" + parameters.SamplingRate);
                writer.WriteLine("Unit\t" + parameters.SignalUnit);
                writer.WriteLine("Duration\t" + parameters.ZoomDuration);
                writer.WriteLine("Time\t" + string.Join("\t", parameters.VisibleTraces ?? Enumerable.Empty<string>()));
                foreach (var packet in packets)
                {
                    // Rows follow the longest trace; traces of 4 and 2 samples give 4 rows, with
                    // the second column empty in the last two.
                    int samples = packet.Items.Count == 0 ? 0 : packet.Items.Max(s => s.Count);
                    for (int i = 0; i < samples; i++)
                    {
                        double rate = packet.Items[0].SamplingRate;
                        // At rate 250, sample 5 is 0.02 s after the packet timestamp; a rate of
                        // zero or below stamps every row with the packet timestamp.
                        var time = rate > 0 ? packet.Timestamp.AddSeconds(i / rate) : packet.Timestamp;
                        // Invariant culture keeps a decimal point whatever the user's locale.
                        var values = packet.Items.Select(s => i < s.Count ? s[i].ToString(CultureInfo.InvariantCulture) : string.Empty);
                        writer.WriteLine(time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "\t" + string.Join("\t", values));
                    }
                }
            }
        }
    }
}
