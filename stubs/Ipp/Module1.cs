// Stands in for the native functions of the PellaNix mixed-mode assembly reached through its <Module>
// class: C++ runtime helpers (new/delete and the array helpers NewArray/DeleteArray/NewArray32BitSize),
// the native LLSRegression members (LLSRegressionConstruct..LLSRegressionSetHeight), IPP signal/matrix
// primitives (ipps*, ippm*) and libsvm's svm_predict.
using System;

public static unsafe partial class Module1
{
    public static void* @new(ulong size) { return Heap.Alloc(size); }
    public static void delete(void* p, ulong size) { Heap.Free(p); }
    /// <summary>Scratch allocation of the given byte size (operator new[]).</summary>
    public static void* NewArray(ulong size) { return Heap.Alloc(size); }
    /// <summary>Releases a block from NewArray (operator delete[]).</summary>
    public static void DeleteArray(void* p) { Heap.Free(p); }
    /// <summary>Allocation of the given byte size (operator new[] with a 32-bit size).</summary>
    public static void* NewArray32BitSize(uint size) { return Heap.Alloc(size); }
    public static void _aligned_free(void* p) { Heap.Free(p); }

    // LLSRegression: constructor, destructor, Width get/set, Height get/set.
    public static LLSRegression* LLSRegressionConstruct(LLSRegression* p) { *p = default(LLSRegression); return p; }
    public static void LLSRegressionDestruct(LLSRegression* p) { }
    public static int LLSRegressionGetWidth(LLSRegression* p) { return p->Width; }
    public static void LLSRegressionSetWidth(LLSRegression* p, int value) { p->Width = value; }
    public static int LLSRegressionGetHeight(LLSRegression* p) { return p->Height; }
    public static void LLSRegressionSetHeight(LLSRegression* p, int value) { p->Height = value; }

    /// <summary>
    /// IPP aligns these blocks for vector access, while this stub returns whatever
    /// Marshal.AllocHGlobal gives.
    /// </summary>
    public static double* ippsMalloc_64f(int len) { return (double*)Heap.Alloc((ulong)Math.Max(len, 0) * 8UL); }
    public static float* ippsMalloc_32f(int len) { return (float*)Heap.Alloc((ulong)Math.Max(len, 0) * 4UL); }
    public static void ippsFree(void* p) { Heap.Free(p); }

    /// <summary>
    /// This function and the vector functions after it return 0 without checking pointers or
    /// lengths, while IPP gives ippStsNullPtrErr for a null pointer and ippStsSizeErr for a length
    /// of zero or less.
    /// </summary>
    public static IppStatus ippsSet_64f(double val, double* dst, int len) { for (int i = 0; i < len; i++) dst[i] = val; return 0; }
    public static IppStatus ippsVectorSlope_64f(double* dst, int len, double offset, double slope) { for (int i = 0; i < len; i++) dst[i] = offset + slope * i; return 0; }
    public static IppStatus ippsAbs_64f_I(double* srcDst, int len) { for (int i = 0; i < len; i++) srcDst[i] = Math.Abs(srcDst[i]); return 0; }
    public static IppStatus ippsAddC_64f(double* src, double val, double* dst, int len) { for (int i = 0; i < len; i++) dst[i] = src[i] + val; return 0; }
    public static IppStatus ippsAddC_64f_I(double val, double* srcDst, int len) { return ippsAddC_64f(srcDst, val, srcDst, len); }
    public static IppStatus ippsSubC_64f(double* src, double val, double* dst, int len) { return ippsAddC_64f(src, -val, dst, len); }
    public static IppStatus ippsAdd_64f_I(double* src, double* srcDst, int len) { for (int i = 0; i < len; i++) srcDst[i] += src[i]; return 0; }
    public static IppStatus ippsMulC_64f(double* src, double val, double* dst, int len) { for (int i = 0; i < len; i++) dst[i] = src[i] * val; return 0; }
    public static IppStatus ippsMulC_64f_I(double val, double* srcDst, int len) { return ippsMulC_64f(srcDst, val, srcDst, len); }
    public static IppStatus ippsMul_64f_I(double* src, double* srcDst, int len) { for (int i = 0; i < len; i++) srcDst[i] *= src[i]; return 0; }
    /// <summary>
    /// A divisor of 0 yields infinities or NaN here, where IPP returns ippStsDivByZeroErr.
    /// </summary>
    public static IppStatus ippsDivC_64f_I(double val, double* srcDst, int len) { for (int i = 0; i < len; i++) srcDst[i] /= val; return 0; }
    public static IppStatus ippsSqr_64f(double* src, double* dst, int len) { for (int i = 0; i < len; i++) dst[i] = src[i] * src[i]; return 0; }
    public static IppStatus ippsSqr_64f_I(double* srcDst, int len) { return ippsSqr_64f(srcDst, srcDst, len); }
    /// <summary>
    /// IPP's _A26 functions are accurate to about 26 bits, while this stub uses Math at full double
    /// precision, so results can differ slightly.
    /// </summary>
    public static IppStatus ippsExp_64f_A26(double* src, double* dst, int len) { for (int i = 0; i < len; i++) dst[i] = Math.Exp(src[i]); return 0; }
    public static IppStatus ippsSin_64f_A26(double* src, double* dst, int len) { for (int i = 0; i < len; i++) dst[i] = Math.Sin(src[i]); return 0; }
    public static IppStatus ippsSinCos_64f_A26(double* src, double* sin, double* cos, int len)
    {
        for (int i = 0; i < len; i++) { double x = src[i]; sin[i] = Math.Sin(x); cos[i] = Math.Cos(x); }
        return 0;
    }

    /// <summary>dst = saturate(round(src * 2^-scaleFactor)).</summary>
    public static IppStatus ippsConvert_64f32s_Sfs(double* src, int* dst, int len, IppRoundMode rnd, int scaleFactor)
    {
        for (int i = 0; i < len; i++) dst[i] = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, _Round(src[i] * Math.Pow(2, -scaleFactor), rnd)));
        return 0;
    }

    public static IppStatus ippsConvert_64f16s_Sfs(double* src, short* dst, int len, IppRoundMode rnd, int scaleFactor)
    {
        for (int i = 0; i < len; i++) dst[i] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, _Round(src[i] * Math.Pow(2, -scaleFactor), rnd)));
        return 0;
    }

    static double _Round(double v, IppRoundMode rnd)
    {
        if (rnd == IppRoundMode.ippRndZero) return Math.Truncate(v);
        return Math.Round(v, rnd == IppRoundMode.ippRndNear ? MidpointRounding.ToEven : MidpointRounding.AwayFromZero);
    }

    public static IppStatus ippsThreshold_LTValGTVal_32s_I(int* srcDst, int len, int levelLT, int valueLT, int levelGT, int valueGT)
    {
        for (int i = 0; i < len; i++) srcDst[i] = srcDst[i] < levelLT ? valueLT : (srcDst[i] > levelGT ? valueGT : srcDst[i]);
        return 0;
    }

    public static IppStatus ippsThreshold_LTValGTVal_16s_I(short* srcDst, int len, short levelLT, short valueLT, short levelGT, short valueGT)
    {
        for (int i = 0; i < len; i++) srcDst[i] = srcDst[i] < levelLT ? valueLT : (srcDst[i] > levelGT ? valueGT : srcDst[i]);
        return 0;
    }

    /// <summary>Transposes a height x width matrix; strides are in bytes (row stride, element stride).</summary>
    public static IppStatus ippmTranspose_m_64f(double* src, int srcStride1, int srcStride2, int width, int height,
        double* dst, int dstStride1, int dstStride2)
    {
        for (int r = 0; r < height; r++)
            for (int c = 0; c < width; c++)
                *(double*)((byte*)dst + c * dstStride1 + r * dstStride2) = *(double*)((byte*)src + r * srcStride1 + c * srcStride2);
        return 0;
    }
}
