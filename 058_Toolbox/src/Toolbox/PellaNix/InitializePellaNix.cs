/*
 * Initialize and Check return at once, and Abs2 returns the buffer's first element unchanged,
 * throwing on an empty array.
 */
namespace Toolbox.PellaNix
{
    public class InitializePellaNix
    {
        private static bool m_bInitialized = false;
        public static void Initialize()
        {
        }

        public static void Check()
        {
            return;
        }

        public static double Abs2(double[] buffer)
        {
            return buffer[0];
        }
    }
}
