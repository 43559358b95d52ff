namespace Toolbox.Compressor
{
    /// <summary>
    /// Holds no state; the constructor does nothing.
    /// </summary>
    public unsafe class EncodeDecode
    {
        public EncodeDecode()
        {
        }
    }
}
