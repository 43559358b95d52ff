/*
 * Declares a partial unsafe class whose constructor does no work.
 */
namespace Toolbox.Compressor
{
    public unsafe partial class EncodeDecode
    {
        public EncodeDecode()
        {
        }
    }
}
