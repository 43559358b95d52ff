// Helpers of AutoCentralizeHelper: the moving-average
// low pass, the robust local quadratic regression and the sine/cosine least squares solve.
using System;

namespace Toolbox.PellaNix.ImageProc
{
    public partial class AutoCentralizeHelper
    {
        /// <summary>
        /// Causal moving average over span samples (fewer at the start), so the output lags by span / 2.
        /// </summary>
        private static unsafe void low_pass_filter(double* @in, double* @out, int len, int span)
        {
            int width = Math.Max(span, 1);
            for (int i = 0; i < len; i++)
            {
                int first = Math.Max(0, i - width + 1);
                double sum = 0;
                for (int j = first; j <= i; j++) sum += @in[j];
                @out[i] = sum / (i - first + 1);
            }
        }

        /// <summary>
        /// Robust local regression: at each point a quadratic is fitted to the span nearest neighbours,
        /// weighted by calc_weights (distance) and, in the two robust passes, by the bisquare of the
        /// residuals over six median absolute residuals.
        /// </summary>
        private static unsafe void rlowess_smooth(double* y, double* x, double* @out, int len, int span, double gamma)
        {
            double* w = Module1.ippsMalloc_64f(len);
            double[] robust = new double[len];
            for (int i = 0; i < len; i++) robust[i] = 1;
            int half = Math.Max(span, 3) / 2;
            for (int pass = 0; pass < 3; pass++)
            {
                for (int poi = 0; poi < len; poi++)
                {
                    calc_weights(x, w, len, poi, gamma);
                    int first = Math.Max(0, Math.Min(poi - half, len - 2 * half - 1));
                    int last = Math.Min(len - 1, first + 2 * half);
                    // normal equations of y = a0 + a1 x + a2 x^2 around x[poi]
                    double[,] m = new double[3, 4];
                    for (int i = first; i <= last; i++)
                    {
                        double wi = w[i] * robust[i], d = x[i] - x[poi];
                        double[] row = { 1, d, d * d };
                        for (int r = 0; r < 3; r++)
                        {
                            for (int c = 0; c < 3; c++) m[r, c] += wi * row[r] * row[c];
                            m[r, 3] += wi * row[r] * y[i];
                        }
                    }
                    double[] a = _Solve3(m);
                    @out[poi] = a == null ? y[poi] : a[0];
                }
                double[] res = new double[len];
                for (int i = 0; i < len; i++) res[i] = Math.Abs(y[i] - @out[i]);
                double mad = res.Median();
                for (int i = 0; i < len; i++)
                {
                    double u = mad == 0 ? 0 : res[i] / (6 * mad);
                    robust[i] = u < 1 ? (1 - u * u) * (1 - u * u) : 0;
                }
            }
            Module1.ippsFree(w);
        }

        /// <summary>
        /// Least squares of y against the height x 3 rows (1, sin x, cos x) of X; y = o + a sin x + b cos x
        /// gives Offset o, Amplitude sqrt(a^2 + b^2) and Phi atan2(b, a).
        /// </summary>
        private static unsafe void get_lls_sincos_params(double* X, double* y, int width, int height, LLS_CoSin_Params param)
        {
            double[,] m = new double[3, 4];
            for (int i = 0; i < height; i++)
                for (int r = 0; r < 3; r++)
                {
                    for (int c = 0; c < 3; c++) m[r, c] += X[i * width + r] * X[i * width + c];
                    m[r, 3] += X[i * width + r] * y[i];
                }
            double[] a = _Solve3(m) ?? new double[3];
            param.Offset = a[0];
            param.Amplitude = Math.Sqrt(a[1] * a[1] + a[2] * a[2]);
            param.Phi = Math.Atan2(a[2], a[1]);
        }

        /// <summary>
        /// Solves the 3 x 3 system of the augmented matrix; null when singular.
        /// </summary>
        private static double[] _Solve3(double[,] m)
        {
            for (int c = 0; c < 3; c++)
            {
                int p = c;
                for (int r = c + 1; r < 3; r++) if (Math.Abs(m[r, c]) > Math.Abs(m[p, c])) p = r;
                if (Math.Abs(m[p, c]) < 1e-300) return null;
                for (int k = 0; k < 4; k++) { double t = m[c, k]; m[c, k] = m[p, k]; m[p, k] = t; }
                for (int r = 0; r < 3; r++)
                {
                    if (r == c) continue;
                    double f = m[r, c] / m[c, c];
                    for (int k = c; k < 4; k++) m[r, k] -= f * m[c, k];
                }
            }
            return new[] { m[0, 3] / m[0, 0], m[1, 3] / m[1, 1], m[2, 3] / m[2, 2] };
        }
    }
}
