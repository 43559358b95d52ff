// The member of FloatExtensions used by other parts.
namespace Toolbox.PellaNix
{
    public static unsafe partial class FloatExtensions
    {
        /// <summary>Sets buffer[start .. start + length) to value.</summary>
        public static void SetC(this float[] buffer, float value, int start, int length)
        {
            for (int i = start; i < start + length; i++) buffer[i] = value;
        }
    }
}
