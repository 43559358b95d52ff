// Stands in for the IPP signal-processing functions (ippInit, ipps FFT/FIR/IIR/window functions) and the
// PellaNix native half-wave decomposer entry points that the decompiled wrapper calls through
// NativeMethods, Signalproc and Native. The FFT hands on to MathNet.Numerics; filter design and
// filtering follow the IPP definitions (windowed-sinc FIR taps, bilinear Butterworth/Chebyshev I IIR
// taps laid out as b0..bN, a0..aN).
using System;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

public static unsafe class NativeMethods
{
    public static IppStatus ippInit() { return IppStatus.ippStsNoErr; }
    public static void* AllocateArray(ulong size) { return Heap.Alloc(size); }
    public static void FreeArray(void* p) { Heap.Free(p); }

    public static IppStatus ippsFFTInitAlloc_R_64f(FFTSpec_R_64f** spec, int order, int flag, IppHintAlgorithm hint)
    {
        *spec = (FFTSpec_R_64f*)Heap.Alloc((ulong)sizeof(FFTSpec_R_64f));
        (*spec)->Order = order;
        return 0;
    }

    public static IppStatus ippsFFTFree_R_64f(FFTSpec_R_64f* spec) { Heap.Free(spec); return 0; }
    public static IppStatus ippsFFTFree_C_64f(FFTSpec_C_64f* spec) { Heap.Free(spec); return 0; }

    /// <summary>Forward real FFT of 2^order values, unscaled, into CCS format (re0, im0, ..., reN/2, imN/2).</summary>
    public static IppStatus ippsFFTFwd_RToCCS_64f(double* src, double* dst, FFTSpec_R_64f* spec, byte* buffer)
    {
        int n = 1 << spec->Order;
        var data = new Complex[n];
        for (int i = 0; i < n; i++) data[i] = new Complex(src[i], 0);
        Fourier.Forward(data, FourierOptions.Matlab);
        for (int k = 0; k <= n / 2; k++) { dst[2 * k] = data[k].Real; dst[2 * k + 1] = data[k].Imaginary; }
        return 0;
    }

    public static IppStatus ippsWinHamming_64f_I(double* srcDst, int len) { return Dsp.ApplyWindow(IppWinType.ippWinHamming, srcDst, len); }
    public static IppStatus ippsWinHann_64f_I(double* srcDst, int len) { return Dsp.ApplyWindow(IppWinType.ippWinHann, srcDst, len); }
    public static IppStatus ippsWinBartlett_64f_I(double* srcDst, int len) { return Dsp.ApplyWindow(IppWinType.ippWinBartlett, srcDst, len); }
    public static IppStatus ippsWinBlackmanStd_64f_I(double* srcDst, int len) { return Dsp.ApplyWindow(IppWinType.ippWinBlackman, srcDst, len); }

    /// <summary>Blackman window with the optimal alpha -0.5 / (1 + cos(2 pi / (len - 1))).</summary>
    public static IppStatus ippsWinBlackmanOpt_64f_I(double* srcDst, int len)
    {
        double alpha = -0.5 / (1 + Math.Cos(2 * Math.PI / (len - 1)));
        for (int n = 0; n < len; n++)
        {
            double c = Math.Cos(2 * Math.PI * n / (len - 1));
            srcDst[n] *= (alpha + 1) / 2 - 0.5 * c - alpha / 2 * Math.Cos(4 * Math.PI * n / (len - 1));
        }
        return 0;
    }
}

public static unsafe class Signalproc
{
    public static void* @new(ulong size) { return Heap.Alloc(size); }
    public static void delete(void* p, ulong size) { Heap.Free(p); }

    // samples added to each decomposer since its last reset, and the read position
    static readonly System.Collections.Generic.Dictionary<IntPtr, System.Collections.Generic.List<double>> _halfWaveSamples =
        new System.Collections.Generic.Dictionary<IntPtr, System.Collections.Generic.List<double>>();

    public static CHalfWaveDecompose* HalfWaveConstruct(CHalfWaveDecompose* p)
    {
        *p = default(CHalfWaveDecompose);
        HalfWaveReset(p);
        return p;
    }

    public static void HalfWaveDestruct(CHalfWaveDecompose* p) { lock (_halfWaveSamples) _halfWaveSamples.Remove((IntPtr)p); }

    public static void HalfWaveReset(CHalfWaveDecompose* p)
    {
        lock (_halfWaveSamples) _halfWaveSamples[(IntPtr)p] = new System.Collections.Generic.List<double>();
        p->Position = 0;
    }

    public static void HalfWaveAdd(CHalfWaveDecompose* p, double* samples, int len)
    {
        lock (_halfWaveSamples)
            for (int i = 0; i < len; i++) _halfWaveSamples[(IntPtr)p].Add(samples[i]);
    }

    /// <summary>
    /// Next complete half-wave (samples between two zero crossings) whose duration lies within half a
    /// period of the frequency range and whose peak reaches AmplitudeThresholdRatio times the RMS of the
    /// added samples. Gives its energy (sum of squares / sampling rate) and duration in seconds; false
    /// when none is left.
    /// </summary>
    public static bool HalfWaveGetNext(CHalfWaveDecompose* p, double* energy, double* duration)
    {
        System.Collections.Generic.List<double> x;
        lock (_halfWaveSamples) x = _halfWaveSamples[(IntPtr)p];
        double rms = 0;
        foreach (double v in x) rms += v * v;
        rms = x.Count == 0 ? 0 : Math.Sqrt(rms / x.Count);
        int start = p->Position;
        // the samples before the first crossing do not form a complete half-wave
        if (start == 0)
            while (start < x.Count && (x[start] >= 0) == (x[0] >= 0)) start++;
        while (start < x.Count)
        {
            int end = start;
            double sum = 0, peak = 0;
            while (end < x.Count && (x[end] >= 0) == (x[start] >= 0))
            {
                sum += x[end] * x[end];
                peak = Math.Max(peak, Math.Abs(x[end]));
                end++;
            }
            if (end == x.Count)
                break;
            double d = (end - start) / p->SamplingRate;
            p->Position = start = end;
            bool inRange = (p->UpperHz <= 0 || d >= 0.5 / p->UpperHz) && (p->LowerHz <= 0 || d <= 0.5 / p->LowerHz);
            if (inRange && peak >= p->AmplitudeThresholdRatio * rms)
            {
                *energy = sum / p->SamplingRate;
                *duration = d;
                return true;
            }
        }
        return false;
    }

    public static void HalfWaveSetSamplingRate(CHalfWaveDecompose* p, double samplingRate) { p->SamplingRate = samplingRate; }
    public static void HalfWaveSetFrequencyRange(CHalfWaveDecompose* p, double lowerHz, double upperHz) { p->LowerHz = lowerHz; p->UpperHz = upperHz; }
    public static void HalfWaveSetAmplitudeThresholdRatio(CHalfWaveDecompose* p, double ratio) { p->AmplitudeThresholdRatio = ratio; }

    public static IppStatus ippsZero_64f(double* dst, int len) { for (int i = 0; i < len; i++) dst[i] = 0; return 0; }

    public static IppStatus ippsFIRGenLowpass_64f(double rFreq, double* taps, int len, IppWinType win, IppBool normalize)
    {
        return Dsp.GenFir(taps, len, win, normalize, 0, rFreq, false);
    }

    public static IppStatus ippsFIRGenHighpass_64f(double rFreq, double* taps, int len, IppWinType win, IppBool normalize)
    {
        return Dsp.GenFir(taps, len, win, normalize, rFreq, 0.5, false);
    }

    public static IppStatus ippsFIRGenBandpass_64f(double rLow, double rHigh, double* taps, int len, IppWinType win, IppBool normalize)
    {
        return Dsp.GenFir(taps, len, win, normalize, rLow, rHigh, false);
    }

    public static IppStatus ippsFIRGenBandstop_64f(double rLow, double rHigh, double* taps, int len, IppWinType win, IppBool normalize)
    {
        return Dsp.GenFir(taps, len, win, normalize, rLow, rHigh, true);
    }

    public static IppStatus ippsFIRInitAlloc_64f(FIRState_64f** state, double* taps, int len, double* dlyLine)
    {
        if (len <= 0) return IppStatus.ippStsSizeErr;
        FIRState_64f* s = (FIRState_64f*)Heap.Alloc((ulong)sizeof(FIRState_64f));
        s->TapsLen = len;
        s->Taps = (double*)Heap.Alloc((ulong)len * 8);
        s->DlyLine = (double*)Heap.Alloc((ulong)len * 8);
        for (int i = 0; i < len; i++) s->Taps[i] = taps[i];
        *state = s;
        return ippsFIRSetDlyLine_64f(s, dlyLine);
    }

    /// <summary>Loads the delay line (the last inputs, most recent last); null clears it.</summary>
    public static IppStatus ippsFIRSetDlyLine_64f(FIRState_64f* state, double* dlyLine)
    {
        for (int i = 0; i < state->TapsLen; i++) state->DlyLine[i] = dlyLine == null ? 0 : dlyLine[i];
        state->Pos = 0;
        return 0;
    }

    public static IppStatus ippsFIR_64f(double* src, double* dst, int len, FIRState_64f* state)
    {
        int n = state->TapsLen;
        double* d = state->DlyLine;
        for (int i = 0; i < len; i++)
        {
            // d is circular; Pos is the slot of the oldest sample, overwritten by the newest
            d[state->Pos] = src[i];
            state->Pos = (state->Pos + 1) % n;
            double sum = 0;
            for (int k = 0; k < n; k++)
                sum += state->Taps[k] * d[(state->Pos + n - 1 - k) % n];
            dst[i] = sum;
        }
        return 0;
    }

    public static IppStatus ippsFIRFree_64f(FIRState_64f* state)
    {
        Heap.Free(state->Taps);
        Heap.Free(state->DlyLine);
        Heap.Free(state);
        return 0;
    }
}

public static unsafe class Native
{
    public static void* Alloc(ulong size) { return Heap.Alloc(size); }
    public static void Free(void* p) { Heap.Free(p); }
    public static IppStatus ippStaticInit() { return 0; }

    public static IppStatus ippsIIRGenLowpass_64f(double rFreq, double ripple, int order, double* taps, IppsIIRFilterType type)
    {
        return Dsp.GenIir(rFreq, ripple, order, taps, type, false);
    }

    public static IppStatus ippsIIRGenHighpass_64f(double rFreq, double ripple, int order, double* taps, IppsIIRFilterType type)
    {
        return Dsp.GenIir(rFreq, ripple, order, taps, type, true);
    }

    public static IppStatus ippsIIRInitAlloc_64f(IIRState_64f** state, double* taps, int order, double* dlyLine)
    {
        if (order <= 0 || taps[order + 1] == 0) return IppStatus.ippStsSizeErr;
        IIRState_64f* s = (IIRState_64f*)Heap.Alloc((ulong)sizeof(IIRState_64f));
        s->Order = order;
        s->Taps = (double*)Heap.Alloc((ulong)(2 * (order + 1)) * 8);
        s->DlyLine = (double*)Heap.Alloc((ulong)order * 8);
        double a0 = taps[order + 1];
        for (int i = 0; i < 2 * (order + 1); i++) s->Taps[i] = taps[i] / a0;
        *state = s;
        return ippsIIRSetDlyLine_64f(s, dlyLine);
    }

    /// <summary>Loads the order-long delay line; null resets it to zeros.</summary>
    public static IppStatus ippsIIRSetDlyLine_64f(IIRState_64f* state, double* dlyLine)
    {
        for (int i = 0; i < state->Order; i++) state->DlyLine[i] = dlyLine == null ? 0 : dlyLine[i];
        return 0;
    }

    /// <summary>Transposed direct form II.</summary>
    public static IppStatus ippsIIR_64f(double* src, double* dst, int len, IIRState_64f* state)
    {
        int n = state->Order;
        double* b = state->Taps;
        double* a = state->Taps + n + 1;
        double* z = state->DlyLine;
        for (int i = 0; i < len; i++)
        {
            double x = src[i];
            double y = b[0] * x + z[0];
            for (int k = 1; k < n; k++)
                z[k - 1] = b[k] * x - a[k] * y + z[k];
            z[n - 1] = b[n] * x - a[n] * y;
            dst[i] = y;
        }
        return 0;
    }

    public static IppStatus ippsIIRFree_64f(IIRState_64f* state)
    {
        Heap.Free(state->Taps);
        Heap.Free(state->DlyLine);
        Heap.Free(state);
        return 0;
    }
}

internal static unsafe class Dsp
{
    internal static double Window(IppWinType win, int n, int len)
    {
        if (len < 2) return 1;
        double x = 2 * Math.PI * n / (len - 1);
        switch (win)
        {
            case IppWinType.ippWinBartlett: return 1 - Math.Abs(2.0 * n / (len - 1) - 1);
            case IppWinType.ippWinBlackman: return 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x);
            case IppWinType.ippWinHamming: return 0.54 - 0.46 * Math.Cos(x);
            case IppWinType.ippWinHann: return 0.5 - 0.5 * Math.Cos(x);
            case IppWinType.ippWinKaiser: return _BesselI0(KaiserBeta * Math.Sqrt(1 - Math.Pow(2.0 * n / (len - 1) - 1, 2))) / _BesselI0(KaiserBeta);
            default: return 1;
        }
    }

    const double KaiserBeta = 5.0;

    // Modified Bessel function of the first kind, order 0, by its power series.
    static double _BesselI0(double x)
    {
        double sum = 1, term = 1;
        for (int k = 1; k < 25; k++)
        {
            term *= (x / (2 * k)) * (x / (2 * k));
            sum += term;
        }
        return sum;
    }

    internal static IppStatus ApplyWindow(IppWinType win, double* srcDst, int len)
    {
        for (int n = 0; n < len; n++) srcDst[n] *= Window(win, n, len);
        return 0;
    }

    static double _Ideal(double r, double m)
    {
        return m == 0 ? 2 * r : Math.Sin(2 * Math.PI * r * m) / (Math.PI * m);
    }

    /// <summary>
    /// Windowed-sinc taps passing rLow..rHigh (relative to the sampling rate); stop inverts the band.
    /// Normalizing scales the gain at the band centre (DC for low-pass and band-stop, Nyquist for
    /// high-pass) to 1.
    /// </summary>
    internal static IppStatus GenFir(double* taps, int len, IppWinType win, IppBool normalize, double rLow, double rHigh, bool stop)
    {
        if (len < 1) return IppStatus.ippStsSizeErr;
        if (rLow < 0 || rHigh > 0.5 || rLow >= rHigh) return (IppStatus)(-7);
        double mid = (len - 1) / 2.0;
        for (int n = 0; n < len; n++)
        {
            double m = n - mid;
            double h = _Ideal(rHigh, m) - _Ideal(rLow, m);
            if (stop) h = (m == 0 ? 1 : 0) - h;
            taps[n] = h * Window(win, n, len);
        }
        if (normalize == IppBool.ippTrue)
        {
            double f = stop || rLow == 0 ? 0 : (rHigh >= 0.5 ? 0.5 : (rLow + rHigh) / 2);
            Complex g = Complex.Zero;
            for (int n = 0; n < len; n++) g += taps[n] * Complex.Exp(new Complex(0, -2 * Math.PI * f * n));
            double mag = g.Magnitude;
            if (mag > 0) for (int n = 0; n < len; n++) taps[n] /= mag;
        }
        return 0;
    }

    /// <summary>
    /// Butterworth or Chebyshev I (ripple in dB) prototype, moved to the cutoff rFreq (relative to the
    /// sampling rate) by the prewarped bilinear transform. Gain is 1 at DC (low-pass) or Nyquist
    /// (high-pass), Chebyshev filters of even order sitting at the bottom of the ripple there.
    /// </summary>
    internal static IppStatus GenIir(double rFreq, double ripple, int order, double* taps, IppsIIRFilterType type, bool high)
    {
        if (order < 1) return IppStatus.ippStsSizeErr;
        if (rFreq <= 0 || rFreq >= 0.5) return (IppStatus)(-7);
        double wc = 2 * Math.Tan(Math.PI * rFreq);
        double edgeGain = 1;
        var poles = new Complex[order];
        if (type == IppsIIRFilterType.ippChebyshev1)
        {
            double eps = Math.Sqrt(Math.Pow(10, ripple / 10) - 1);
            double mu = Asinh(1 / eps) / order;
            for (int k = 0; k < order; k++)
            {
                double th = Math.PI * (2 * k + 1) / (2 * order);
                poles[k] = new Complex(-Math.Sinh(mu) * Math.Sin(th), Math.Cosh(mu) * Math.Cos(th));
            }
            if (order % 2 == 0) edgeGain = 1 / Math.Sqrt(1 + eps * eps);
        }
        else
        {
            for (int k = 0; k < order; k++)
                poles[k] = Complex.Exp(new Complex(0, Math.PI * (2 * k + order + 1) / (2 * order)));
        }
        var zp = new Complex[order];
        var zz = new Complex[order];
        for (int k = 0; k < order; k++)
        {
            Complex p = high ? wc / poles[k] : poles[k] * wc;
            zp[k] = (2 + p) / (2 - p);
            zz[k] = high ? Complex.One : -Complex.One;
        }
        double[] b = _Poly(zz), a = _Poly(zp);
        // evaluate at z = 1 (DC) or z = -1 (Nyquist) and scale the numerator to the wanted gain
        double zEdge = high ? -1 : 1, nb = 0, na = 0, zn = 1;
        for (int i = 0; i <= order; i++) { nb += b[i] * zn; na += a[i] * zn; zn *= zEdge; }
        double scale = edgeGain * Math.Abs(na / nb);
        for (int i = 0; i <= order; i++) { taps[i] = b[i] * scale; taps[order + 1 + i] = a[i]; }
        return 0;
    }

    static double Asinh(double x) { return Math.Log(x + Math.Sqrt(x * x + 1)); }

    /// <summary>Coefficients (highest power first, as powers of z^-1) of prod (1 - r z^-1).</summary>
    static double[] _Poly(Complex[] roots)
    {
        var c = new Complex[roots.Length + 1];
        c[0] = Complex.One;
        for (int k = 0; k < roots.Length; k++)
            for (int i = k + 1; i >= 1; i--)
                c[i] -= roots[k] * c[i - 1];
        var r = new double[c.Length];
        for (int i = 0; i < c.Length; i++) r[i] = c[i].Real;
        return r;
    }
}
