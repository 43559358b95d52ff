// The ICA entry point of ICAHelper: symmetric FastICA (tanh
// contrast) on the columns of matIn (one column per channel, one row per sample).
using System;
using System.Diagnostics;

namespace Toolbox.PellaNix.ICA
{
    public partial class ICAHelper
    {
        /// <summary>
        /// Estimates the unmixing matrix (channels x channels) into unmix, so that unmix * x gives the
        /// sources of a sample x. With Whitening the mean-free data are whitened first; startSolution,
        /// when given, seeds the rotation. Stops on convergence, MaxIterations or MaxSeconds; with
        /// DetermEQ1 the result is scaled to |det| = 1. rate is the sampling rate of the data.
        /// </summary>
        public static void ICA(MaMatrix matIn, MaMatrix startSolution, MaMatrix unmix, double rate, ICAParams para)
        {
            int n = matIn.Columns, len = matIn.Rows;
            MaMatrix x = matIn.Clone();
            for (int c = 0; c < n; c++)
                x.RemoveMeanFromColumn(c);

            // whitening matrix V = D^-1/2 E^T of the covariance
            MaMatrix whiten = new MaMatrix();
            whiten.AllocIdentity(n, n);
            if (para.Whitening)
            {
                MaMatrix cov = x.Square_AtA();
                cov.Scale(1.0 / len);
                MaMatrix basis = new MaMatrix();
                double[] eig = cov.Diagonalize(basis);
                for (int r = 0; r < n; r++)
                    basis.ScaleRow(r, eig[r] > 0 ? 1 / Math.Sqrt(eig[r]) : 0);
                whiten = basis;
            }
            // z = x * V^T: whitened samples, one row per sample
            MaMatrix z = new MaMatrix();
            z.SetMult(x, whiten, 1, false, true);

            MaMatrix w = new MaMatrix();
            if (startSolution != null && startSolution.Rows == n && startSolution.Columns == n)
                w = startSolution.Clone();
            else
                w.AllocIdentity(n, n);
            _Orthogonalize(w);

            Stopwatch watch = Stopwatch.StartNew();
            for (int it = 0; it < para.MaxIterations && watch.Elapsed.TotalSeconds < para.MaxSeconds; it++)
            {
                // y = z * W^T, W+ = E{g(y) z} - E{g'(y)} W
                MaMatrix y = new MaMatrix();
                y.SetMult(z, w, 1, false, true);
                MaMatrix next = new MaMatrix();
                next.Alloc(n, n);
                for (int i = 0; i < n; i++)
                {
                    double dg = 0;
                    for (int t = 0; t < len; t++)
                    {
                        double g = Math.Tanh(y[t, i]);
                        dg += 1 - g * g;
                        for (int j = 0; j < n; j++)
                            next[i, j] += g * z[t, j];
                    }
                    for (int j = 0; j < n; j++)
                        next[i, j] = next[i, j] / len - dg / len * w[i, j];
                }
                _Orthogonalize(next);
                double change = 0;
                for (int i = 0; i < n; i++)
                {
                    double dot = 0;
                    for (int j = 0; j < n; j++) dot += next[i, j] * w[i, j];
                    change = Math.Max(change, 1 - Math.Abs(dot));
                }
                w = next;
                if (change < 1e-8)
                    break;
            }

            MaMatrix result = w * whiten;
            if (para.DetermEQ1)
                result.ScaleIdentityDeterm();
            unmix.Wrap(result.Data, n, n);
        }

        /// <summary>
        /// W = (W W^T)^-1/2 W
        /// </summary>
        static void _Orthogonalize(MaMatrix w)
        {
            MaMatrix wwt = new MaMatrix();
            wwt.SetMult(w, w, 1, false, true);
            MaMatrix basis = new MaMatrix();
            double[] eig = wwt.Diagonalize(basis);
            MaMatrix scaled = basis.Clone();
            for (int r = 0; r < eig.Length; r++)
                scaled.ScaleRow(r, 1 / Math.Sqrt(eig[r]));
            MaMatrix invSqrt = new MaMatrix();
            invSqrt.SetMult(basis, scaled, 1, true, false);
            w.FrontMult(invSqrt);
        }
    }
}
