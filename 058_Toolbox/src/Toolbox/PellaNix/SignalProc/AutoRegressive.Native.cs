// Members of AutoRegressive: model estimation and the model spectrum.
using System;

namespace Toolbox.PellaNix.SignalProc
{
    public unsafe partial class AutoRegressive
    {
        /// <summary>
        /// Model coefficients a0..a_order (a0 = 1) of x[n] + a1 x[n-1] + ... = e[n]
        /// </summary>
        public double[] Coefficients
        {
            // Returns a fresh copy on each call, so callers can change it without touching the
            // model's coefficients.
            get
            {
                double[] ret = new double[_order + 1];
                for (int i = 0; i <= _order; i++) ret[i] = _coeffs[i];
                return ret;
            }
        }

        /// <summary>
        /// Fits the model to the detrended input: method 2 by Burg's method, any other by the
        /// Yule-Walker (autocorrelation) equations.
        /// </summary>
        public void Estimate(double[] input)
        {
            // Only a reference to the input is kept. ItakuraDistance later reads this array rather
            // than the detrended copy, so changes the caller makes to it afterwards show up there.
            _input = input;
            int n = input.Length;
            double[] x = (double[])input.Clone();
            if (_detrend != Detrend.None)
            {
                // Removes the mean, or the least squares line centred at tMean. For x = 1, 2, 3
                // the mean is 2, tMean is 1 and the slope is 2 / 2 = 1, giving 0, 0, 0. With n =
                // 1, sxx is 0 and the slope stays 0.
                double mean = x.Mean(), slope = 0, tMean = (n - 1) / 2.0, sxx = 0;
                if (_detrend == Detrend.Linear)
                {
                    for (int i = 0; i < n; i++) { slope += (i - tMean) * (x[i] - mean); sxx += (i - tMean) * (i - tMean); }
                    slope = sxx == 0 ? 0 : slope / sxx;
                }
                for (int i = 0; i < n; i++) x[i] -= mean + slope * (i - tMean);
            }
            double[] a = new double[_order + 1];
            a[0] = 1;
            double err;
            if (_method == 2)
            {
                // f and b hold the forward and backward prediction errors; both start as the
                // signal itself.
                double[] f = (double[])x.Clone(), b = (double[])x.Clone();
                err = x.Energy() / n;
                for (int m = 1; m <= _order; m++)
                {
                    double num = 0, den = 0;
                    for (int i = m; i < n; i++) { num += f[i] * b[i - 1]; den += f[i] * f[i] + b[i - 1] * b[i - 1]; }
                    // Since |2fb| <= f^2 + b^2, |k| never exceeds 1, so err * (1 - k^2) cannot
                    // turn negative. An all-zero signal gives k = 0.
                    double k = den == 0 ? 0 : -2 * num / den;
                    // Runs from the top index down so that b[i - 1] still holds the previous
                    // stage's value when f[i] and b[i] are updated. An upward loop would read the
                    // new value instead.
                    for (int i = n - 1; i >= m; i--)
                    {
                        double fi = f[i];
                        f[i] = fi + k * b[i - 1];
                        b[i] = b[i - 1] + k * fi;
                    }
                    _Levinson(a, m, k);
                    err *= 1 - k * k;
                }
            }
            else
            {
                // Biased autocorrelation: every lag is divided by n, not by n - lag.
                double[] r = new double[_order + 1];
                for (int lag = 0; lag <= _order; lag++)
                    for (int i = lag; i < n; i++) r[lag] += x[i] * x[i - lag] / n;
                err = r[0];
                for (int m = 1; m <= _order; m++)
                {
                    // Levinson-Durbin step: the reflection coefficient comes from r[m] plus the
                    // current coefficients applied to earlier lags, divided by the current error.
                    double acc = r[m];
                    for (int i = 1; i < m; i++) acc += a[i] * r[m - i];
                    double k = err == 0 ? 0 : -acc / err;
                    _Levinson(a, m, k);
                    err *= 1 - k * k;
                }
            }
            // _reverseCoeffs holds the same coefficients in reverse order, so _reverseCoeffs[0] is
            // a_order and its last entry is 1.
            for (int i = 0; i <= _order; i++)
            {
                _coeffs[i] = a[i];
                _reverseCoeffs[i] = a[_order - i];
            }
            // The prediction error left after the last order stage becomes the model variance that
            // the spectrum scales by.
            _variance = err;
        }

        static void _Levinson(double[] a, int m, double k)
        {
            // The old coefficients are cloned because a[i] needs prev[m - i], which an in-place
            // update could already have changed. For m = 2, a[1] becomes prev[1] * (1 + k) and
            // a[2] becomes k.
            double[] prev = (double[])a.Clone();
            for (int i = 1; i < m; i++) a[i] = prev[i] + k * prev[m - i];
            a[m] = k;
        }

        /// <summary>
        /// Model power at lowerFreq, lowerFreq + freqStep, ... up to upperFreq (Hz).
        /// </summary>
        public double[] Spectrum(double lowerFreq, double upperFreq, double freqStep)
        {
            // The 1e-9 keeps rounding from dropping the last point. From 0 to 10 Hz in steps of
            // 0.5 this gives 20 + 1 = 21 values, ending exactly at 10.
            int count = (int)Math.Floor((upperFreq - lowerFreq) / freqStep + 1e-9) + 1;
            double[] ret = new double[count];
            for (int i = 0; i < count; i++)
                ret[i] = _Power((lowerFreq + i * freqStep) / _samplingrate);
            return ret;
        }

        /// <summary>
        /// variance / |A(e^-jw)|^2 at the frequency relative to the sampling rate.
        /// </summary>
        static double _Power(double* coeffs, double variance, int order, double freq)
        {
            // Sums a_i e^(-jwi) as real and imaginary parts. With only a0 = 1 the denominator is 1
            // and the power equals the variance at every frequency. A zero of A on the unit circle
            // makes the result infinite.
            double re = 0, im = 0, w = 2 * Math.PI * freq;
            for (int i = 0; i <= order; i++)
            {
                re += coeffs[i] * Math.Cos(w * i);
                im -= coeffs[i] * Math.Sin(w * i);
            }
            return variance / (re * re + im * im);
        }

        /// <summary>
        /// Itakura distance log(b'Rb / a'Ra) from this model (coefficients a, autocorrelation matrix R
        /// of its input) to the other model (coefficients b); 0 when both models are equal.
        /// </summary>
        public double ItakuraDistance(AutoRegressive other)
        {
            double[] a = Coefficients, b = other.Coefficients;
            // The autocorrelation is recomputed from this model's stored raw input, without the
            // detrending Estimate applied, using the same biased estimator.
            int n = _input.Length;
            double[] r = new double[_order + 1];
            for (int lag = 0; lag <= _order; lag++)
                for (int i = lag; i < n; i++) r[lag] += _input[i] * _input[i - lag] / n;
            // other's coefficients are indexed up to this model's order, so other must be of at
            // least this order. Both quadratic forms use the Toeplitz matrix R[i][j] = r[|i - j|].
            double ara = 0, brb = 0;
            for (int i = 0; i <= _order; i++)
                for (int j = 0; j <= _order; j++)
                {
                    ara += a[i] * r[Math.Abs(i - j)] * a[j];
                    brb += b[i] * r[Math.Abs(i - j)] * b[j];
                }
            return Math.Log(brb / ara);
        }
    }
}
