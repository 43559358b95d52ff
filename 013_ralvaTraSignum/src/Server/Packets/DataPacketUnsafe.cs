/*
 * Converts storage packets into data packets by scaling raw samples, and applies a square matrix
 * across the series selected by description id, either directly or through the inverse of the
 * unmixing matrix. _Apply clones the packet, collects the indices of matching series in packet
 * order, and writes into the clone each selected row's matrix-weighted sum over all selected
 * series; the other series are left as cloned. DataSerieUnsafe adds a weighted series into another
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.Server.Packets
{
    /// <summary>
    /// Sample-level packet conversions: storage packets to data packets, and the ICA unmixing
    /// (sources = W * channels) and remixing (channels = W^-1 * sources) of the series whose
    /// description is one of the given ones; the other series pass unchanged.
    /// </summary>
    public static class DataPacketUnsafe
    {
        /// <summary>Adds the storage packet's series to dataPacket as value * Resolution + Offset.</summary>
        public static void FromStoragePacket(DataPacket dataPacket, StoragePacket storagePacket)
        {
            dataPacket.Timestamp = storagePacket.Timestamp;
            dataPacket.BaseSamplingRate = storagePacket.BaseSamplingRate;
            dataPacket.Duration = storagePacket.Duration;
            foreach (AStorageSerie storageSerie in storagePacket)
            {
                var serie = new DataSerie();
                serie.CopyDescriptionFrom(storageSerie);
                serie.FirstX = storageSerie.FirstX;
                serie.FirstY = storageSerie.FirstY;
                // Samples are allocated to the storage count before the loop writes them by index.
                serie.Alloc(storageSerie.Count);
                var samples = storageSerie.Samples;
                // Example: raw value 100 with Resolution 0.5 and Offset -10 becomes 100 * 0.5 - 10
                // = 40.
                for (int i = 0; i < storageSerie.Count; i++)
                    serie.Samples[i] = Convert.ToDouble(samples.GetValue(i)) * storageSerie.Resolution + storageSerie.Offset;
                dataPacket.Add(serie);
            }
        }

        public static DataPacket Unmix(DataPacket packet, MaMatrix unmixing, params Guid[] seriesDescriptionIds)
        {
            return _Apply(packet, unmixing, seriesDescriptionIds);
        }

        public static DataPacket Mix(DataPacket sources, MaMatrix unmixing, params Guid[] seriesDescriptionIds)
        {
            // Applying the inverse means Mix after Unmix with the same matrix gives back the
            // channel samples.
            return _Apply(sources, unmixing.Inverse(), seriesDescriptionIds);
        }

        private static DataPacket _Apply(DataPacket packet, MaMatrix matrix, Guid[] seriesDescriptionIds)
        {
            // Sums read from packet and write to result, so no row sees values already written for
            // another row.
            var result = packet.Clone() as DataPacket;
            var selected = new List<int>();
            for (int i = 0; i < packet.Count; i++)
            {
                // Matrix rows and columns follow the series' order in the packet, not the order of
                // seriesDescriptionIds.
                if (seriesDescriptionIds.Contains(packet[i].SeriesDescriptionId))
                    selected.Add(i);
            }
            for (int row = 0; row < selected.Count; row++)
            {
                var target = result[selected[row]].Samples;
                for (int n = 0; n < result[selected[row]].Count; n++)
                {
                    double sum = 0;
                    for (int col = 0; col < selected.Count; col++)
                        sum += matrix[row, col] * packet[selected[col]].Samples[n];
                    target[n] = sum;
                }
            }
            return result;
        }
    }

    public static class DataSerieUnsafe
    {
        /// <summary>serieOut += weight * serieIn, sample by sample over the shorter of the two.</summary>
        public static void AddTo(DataSerie serieOut, DataSerie serieIn, double weight)
        {
            // Samples of serieOut past the shorter length stay unchanged.
            int count = Math.Min(serieOut.Count, serieIn.Count);
            var output = serieOut.Samples;
            var input = serieIn.Samples;
            for (int i = 0; i < count; i++)
                output[i] += weight * input[i];
        }
    }
}
