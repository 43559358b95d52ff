internal class Statistics
{
    public unsafe void Calculate(double** observations, int dim, int count)
    {
        // largest element count whose size in bytes still fits into 32 bit
        const uint maxElements = uint.MaxValue / sizeof(double);

        // Byte sizes are clamped so that a size too large for 32 bits reaches NewArray32BitSize as uint.MaxValue
        // instead of wrapping around.
        long matrixElements = (long)dim * dim;
        uint matrixBytes;
        if (matrixElements <= maxElements)
            matrixBytes = (uint)(matrixElements * sizeof(double));
        else
            matrixBytes = uint.MaxValue;
        Module1.NewArray32BitSize(matrixBytes);

        int vectorBytes;
        if ((uint)dim <= maxElements)
            vectorBytes = dim * sizeof(double);
        else
            vectorBytes = -1;
        // The -1 turns into uint.MaxValue in the cast, matching the clamp used for the matrix
        // size.
        Module1.NewArray32BitSize((uint)vectorBytes);
    }
}
