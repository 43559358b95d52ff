/*
 * A two-pole, two-zero filter. LowPass and HighPass compute the coefficients, the constructor
 * divides them by a0, and Filter runs the difference equation. The last two inputs and outputs are
 * kept in fields, so each instance must filter one stream only.
 */
using System;

namespace ralvaTra.Signum.Server.Calc
{
    /// <summary>
    /// Second-order IIR section (RBJ cookbook), used by the aEEG and Pan-Tompkins calculators.
    /// </summary>
    internal class Biquad
    {
        private readonly double _b0, _b1, _b2, _a1, _a2;
        private double _x1, _x2, _y1, _y2;

        private Biquad(double b0, double b1, double b2, double a0, double a1, double a2)
        {
            _b0 = b0 / a0; _b1 = b1 / a0; _b2 = b2 / a0; _a1 = a1 / a0; _a2 = a2 / a0;
        }

        public static Biquad LowPass(double samplingRate, double frequency)
        {
            // alpha = sin(w)/√2 is sin(w)/(2Q) with Q = 1/√2, and w is the cutoff in radians per
            // sample. For example, 15 Hz at 256 Hz gives w ≈ 0.368.
            double w = 2 * Math.PI * frequency / samplingRate, alpha = Math.Sin(w) / Math.Sqrt(2), c = Math.Cos(w);
            return new Biquad((1 - c) / 2, 1 - c, (1 - c) / 2, 1 + alpha, -2 * c, 1 - alpha);
        }

        public static Biquad HighPass(double samplingRate, double frequency)
        {
            double w = 2 * Math.PI * frequency / samplingRate, alpha = Math.Sin(w) / Math.Sqrt(2), c = Math.Cos(w);
            return new Biquad((1 + c) / 2, -(1 + c), (1 + c) / 2, 1 + alpha, -2 * c, 1 - alpha);
        }

        public double Filter(double x)
        {
            double y = _b0 * x + _b1 * _x1 + _b2 * _x2 - _a1 * _y1 - _a2 * _y2;
            _x2 = _x1; _x1 = x; _y2 = _y1; _y1 = y;
            return y;
        }
    }
}
