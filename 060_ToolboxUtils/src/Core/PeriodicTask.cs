using System;
using System.Threading;
using System.Threading.Tasks;

namespace Toolbox.Utils
{
    public static class PeriodicTask
    {
        /// <summary>
        /// Runs action every period until the token is cancelled; the returned task then ends
        /// quietly (no TaskCanceledException).
        /// </summary>
        public static async Task Run(Action action, TimeSpan period, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(period, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                action();
            }
        }
    }
}
