/*
 * Reads the MaxConcurrentTransfers app setting as an integer, and falls back to 1 when the setting
 * is missing or is not a valid integer.
 */
using System.Configuration;



namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics
{
    public static class Configuration
    {
        public static int MaxConcurrentTransfers
        {
            get
            {
                int maxConcurrentTransfers;
                if (!int.TryParse(ConfigurationManager.AppSettings["MaxConcurrentTransfers"],out maxConcurrentTransfers))
                {
                    // For example, a missing key or a value such as "abc" makes TryParse fail, so
                    // 1 is returned; a parsed value of 0 or a negative number is returned as it
                    // is.
                    maxConcurrentTransfers = 1;
                }
                return maxConcurrentTransfers;
            }
        }
    }
}
