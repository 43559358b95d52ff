// Stands in for the Intel IPP headers (ipptypes.h) and the native structs of the PellaNix mixed-mode
// assembly (libsvm's svm_model/svm_node, LLSRegression, CHalfWaveDecompose) that the decompiled
// wrapper Toolbox.PellaNix names. Only the members the wrapper uses.
using System;

public enum IppStatus
{
    ippStsMaxLenHuffCodeErr = -63,
    ippStsFreqTableErr = -64,
    ippStsNullPtrErr = -8,
    ippStsSizeErr = -6,
    ippStsNoErr = 0,
    NoErr = 0
}

public enum IppRoundMode { ippRndZero = 0, ippRndNear = 1, ippRndFinancial = 2 }

public enum IppWinType { ippWinBartlett, ippWinBlackman, ippWinHamming, ippWinHann, ippWinRect, ippWinKaiser }

public enum IppBool { ippFalse = 0, ippTrue = 1 }

public enum IppsIIRFilterType { ippButterworth, ippChebyshev1 }

public enum IppHintAlgorithm { ippAlgHintNone, ippAlgHintFast, IppAlgHintAccurate }

/// <summary>FFT spec: only the order is kept; the transform itself is done by MathNet.</summary>
public struct FFTSpec_R_64f { public int Order; }

public struct FFTSpec_C_64f { public int Order; }

/// <summary>Direct-form FIR state: taps and a circular delay line of the same length.</summary>
public unsafe struct FIRState_64f { public double* Taps; public double* DlyLine; public int TapsLen; public int Pos; }

/// <summary>IIR state: order, taps b0..bN a0..aN (normalized by a0) and the transposed direct-form delay line.</summary>
public unsafe struct IIRState_64f { public int Order; public double* Taps; public double* DlyLine; }

/// <summary>libsvm svm_node: index -1 ends a vector.</summary>
public struct svm_node { public int index; public double value; }

/// <summary>libsvm svm_parameter.</summary>
public unsafe struct svm_parameter
{
    public int svm_type, kernel_type, degree;
    public double gamma, coef0, cache_size, eps, C;
    public int nr_weight;
    public int* weight_label;
    public double* weight;
    public double nu, p;
    public int shrinking, probability;
}

/// <summary>libsvm svm_model (176 bytes).</summary>
public unsafe struct svm_model
{
    public svm_parameter param;
    public int nr_class, l;
    public svm_node** SV;
    public double** sv_coef;
    public double* rho, probA, probB;
    public int* label, nSV;
    public int free_sv;
}

/// <summary>PellaNix native linear least squares regressor (40 bytes); only its width and height are used.</summary>
public struct LLSRegression { public int Width; public int Height; }

/// <summary>PellaNix native half-wave decomposer (216 bytes): its settings and read position; its samples are kept by Signalproc.</summary>
public struct CHalfWaveDecompose { public double SamplingRate, LowerHz, UpperHz, AmplitudeThresholdRatio; public int Position; }

/// <summary>libsvm svm_problem.</summary>
public unsafe struct svm_problem { public int l; public double* y; public svm_node** x; }
