/*
 * Reads the maximum number of concurrent transfers from the application settings, using 1 when the
 * setting is missing or not an integer.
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
                if (!int.TryParse(ConfigurationManager.AppSettings["MaxConcurrentTransfers"], out maxConcurrentTransfers))
                {
                    // An absent key gives null, which TryParse rejects, so null, empty or "abc"
                    // all become 1; "0" or "-2" parse and are returned as they are.
                    maxConcurrentTransfers = 1;
                }
                return maxConcurrentTransfers;
            }
        }
    }
}
