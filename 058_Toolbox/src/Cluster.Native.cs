// Members of Cluster: nearest-centre association and the centre update.
using System;
using System.Collections.Generic;

public partial class Cluster
{
    /// <summary>
    /// Index of the centre nearest (Euclidean) to the point; the first one wins a tie.
    /// </summary>
    private int _Associate(double[] point)
    {
        int best = 0;
        double bestDist = double.MaxValue;
        for (int c = 0; c < _clusters; c++)
        {
            double dist = 0;
            for (int d = 0; d < point.Length; d++)
            {
                double diff = point[d] - _centers[c][d];
                dist += diff * diff;
            }
            if (dist < bestDist)
            {
                bestDist = dist;
                best = c;
            }
        }
        return best;
    }

    /// <summary>
    /// Mean of the members; an empty list gives NaN coordinates.
    /// </summary>
    private double[] _CalculateCenter(List<double[]> members)
    {
        double[] center = new double[_data[0].Length];
        foreach (double[] m in members)
            for (int d = 0; d < center.Length; d++)
                center[d] += m[d];
        for (int d = 0; d < center.Length; d++)
            center[d] /= members.Count;
        return center;
    }
}
