/*
 * Names two derivative kernels, Sobel and Scharr, with explicit numeric values.
 */
using Toolbox.PellaNix;

namespace Toolbox.PellaNix.ImageProc
{
    public enum DerivativeType
    {
        Sobel = 2,
        Scharr = 1
    }
}
