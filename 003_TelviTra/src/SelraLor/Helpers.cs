/*
 * Joins a thread by polling. It checks IsAlive every period_mS until timeout_mS has been covered
 * and logs the outcome. If the thread still runs, it calls Abort, and the caller's reference is
 * cleared either way.
 */
using log4net;

namespace SelraLor
{
    using System.Threading;

    public static class Helpers
    {
        private static ILog _logger = LogManager.GetLogger(typeof(Helpers));



        /// <summary>
        /// Waits for a thread to end defined timeout, otherwise aborts the thread
        /// </summary>
        /// <param name="thread"></param>
        /// <param name="period_mS"></param>
        /// <param name="timeout_mS"></param>
        public static void WaitForThreadExitOrAbort(ref Thread thread, int period_mS = 50, int timeout_mS = 300)
        {
            if (thread != null)
            {
                _logger.Info($"Wait for thread [{thread.Name}] to end.");
                // With the defaults of 50 and 300, the thread is checked six times, sleeping at
                // most 300 ms in total.
                for (int waitedFor = 0; waitedFor < timeout_mS; waitedFor += period_mS)
                {
                    if (!thread.IsAlive)
                    {
                        _logger.Info($"Thread [{thread.Name}] has ended.");
                        break;
                    }
                    Thread.Sleep(period_mS);
                }

                if (thread.IsAlive)
                {
                    _logger.Error($"Waiting for thread [{thread.Name}] to end timed out. Aborting thread.");
                    thread.Abort();
                }
                // Cleared through ref, so the caller's variable is null afterwards.
                thread = null;
            }
        }
    }
}
