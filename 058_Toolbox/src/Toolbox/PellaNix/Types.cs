// Types the PellaNix wrapper names, in the namespaces its files and its callers look them up.
namespace Toolbox.PellaNix
{
    /// <summary>Vector norms (IPP ippNormInf, ippNormL1, ippNormL2).</summary>
    public enum NormType
    {
        Inf,
        L1,
        L2
    }

    public enum WaveletType
    {
        Haar,
        Daubechies
    }

    /// <summary>Full: repeated split of the approximation (one detail band per level); Packet: every band split again.</summary>
    public enum WaveletStructure
    {
        Full,
        WaveletPacket
    }

    public enum WaveletDirection
    {
        Forward,
        Inverse
    }
}

namespace Toolbox.PellaNix.ICA
{
    /// <summary>Settings of a sparsifying transform applied before ICA.</summary>
    public interface ISparsifier
    {
    }
}

namespace Toolbox.PellaNix.SignalProc
{
    /// <summary>Same members as IPP's window choices used by Fir64f and Fft64f.</summary>
    public enum WindowType
    {
        None,
        Bartlett,
        BlackmanStd,
        BlackmanOpt,
        Hamming,
        Hann,
        Kaiser
    }

    /// <summary>Trend removed from each block before analysis.</summary>
    public enum Detrend
    {
        None,
        Mean,
        Linear
    }

    public enum IIRFilterType
    {
        Butterworth = 0,
        Chebyshev1,
        // no IPP design: GenLowPass/GenHighPass fall back to Butterworth for these
        Elliptic,
        Bessel,
        RbJ
    }
}

namespace Toolbox.PellaNix.SVM
{
    /// <summary>libsvm svm_type values.</summary>
    public enum SvmType
    {
        C_SVC,
        NU_SVC,
        ONE_CLASS,
        EPSILON_SVR,
        NU_SVR
    }

    /// <summary>libsvm kernel_type values.</summary>
    public enum KernelType
    {
        LINEAR,
        POLY,
        RBF,
        SIGMOID,
        PRECOMPUTED
    }
}

namespace Toolbox.PellaNix
{
    /// <summary>Rounding of the double to integer conversions (IPP ippRndZero, ippRndNear).</summary>
    public enum RoundMode
    {
        Zero,
        Round,
        AwayFromZero
    }
}
