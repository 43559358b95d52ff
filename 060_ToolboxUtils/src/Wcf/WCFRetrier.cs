using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Toolbox.Utils.Wcf
{
    public static class WCFRetrier
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WCFRetrier));
        private static readonly TimeSpan _retryInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Runs action on a pool thread until it succeeds or the token is cancelled, trying again
        /// every second after a communication error or timeout. onConnectionLost runs once at the
        /// first failure and onConnectionRestored once when a later try succeeds. Other errors
        /// are thrown to the caller.
        /// </summary>
        public static async Task TryDo(Action action, CancellationToken cancellationToken, Action onConnectionLost, Action onConnectionRestored)
        {
            bool lost = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Run(action);
                    if (lost)
                        onConnectionRestored?.Invoke();
                    return;
                }
                catch (Exception e) when ((e is CommunicationException && !(e is FaultException)) || e is TimeoutException)
                {
                    _logger.Warn("WCF call failed, retrying", e);
                    if (!lost)
                    {
                        lost = true;
                        onConnectionLost?.Invoke();
                    }
                }
                try
                {
                    await Task.Delay(_retryInterval, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }
    }
}
