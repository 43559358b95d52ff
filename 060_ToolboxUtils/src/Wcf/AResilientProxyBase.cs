using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using log4net;

namespace Toolbox.Utils.Wcf
{
    /// <summary>
    /// Base of the WCF client proxies that survive lost connections. A call made through
    /// _PerformResilientAction that fails with a communication error or a timeout gets a new
    /// channel and is tried again, once a second, until actionTimeout has passed; then the last
    /// error is thrown. Faults sent by the service are not retried. _ExecuteRemoteMethod alone
    /// calls the method once; the action given to _PerformResilientAction reads _Target again on
    /// every try, so a retry goes to the new channel.
    /// </summary>
    public abstract class AResilientProxyBase<TContract, TParameters> where TContract : class
    {
        private static readonly TimeSpan _retryInterval = TimeSpan.FromSeconds(1);

        protected ILog _logger;
        protected EndpointAddress _endpointAddress;
        protected TParameters _parameters;
        protected TContract _Target;

        private readonly TimeSpan _actionTimeout;
        private ChannelFactory<TContract> _channelFactory;

        protected AResilientProxyBase(EndpointAddress endpointAddress, double actionTimeoutSeconds, TParameters parameters)
        {
            _logger = LogManager.GetLogger(GetType());
            _endpointAddress = endpointAddress;
            _actionTimeout = TimeSpan.FromSeconds(actionTimeoutSeconds);
            _ProcessParamters(parameters);
            _CreateNewChannel();
        }

        protected abstract ChannelFactory<TContract> _GetNewChannelFactory();

        protected virtual void _ProcessParamters(TParameters parameters)
        {
            _parameters = parameters;
        }

        protected void _CreateNewChannel()
        {
            _channelFactory = _GetNewChannelFactory();
            _Target = _channelFactory.CreateChannel();
        }

        /// <summary>
        /// Closes the channel and its factory; one that cannot close cleanly is aborted.
        /// </summary>
        protected void _CloseChannel()
        {
            _Close(_Target as ICommunicationObject);
            _Close(_channelFactory);
            _Target = null;
            _channelFactory = null;
        }

        private static void _Close(ICommunicationObject communicationObject)
        {
            if (communicationObject == null)
                return;
            try
            {
                if (communicationObject.State == CommunicationState.Faulted)
                    communicationObject.Abort();
                else
                    communicationObject.Close();
            }
            catch (Exception)
            {
                communicationObject.Abort();
            }
        }

        protected void _PerformResilientAction(Action action)
        {
            _PerformResilientAction<object>(() => { action(); return null; });
        }

        protected TResult _PerformResilientAction<TResult>(Func<TResult> action)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    return action();
                }
                catch (Exception e) when ((e is CommunicationException && !(e is FaultException)) || e is TimeoutException)
                {
                    if (watch.Elapsed >= _actionTimeout)
                        throw;
                    _logger.Warn("Call to " + _endpointAddress?.Uri + " failed, retrying with a new channel", e);
                    Thread.Sleep(_retryInterval);
                    _CloseChannel();
                    try
                    {
                        _CreateNewChannel();
                    }
                    catch (Exception createError)
                    {
                        _logger.Warn("Creating a new channel failed", createError);
                    }
                }
            }
        }

        protected void _ExecuteRemoteMethod(Action method) { method(); }
        protected void _ExecuteRemoteMethod<T1>(Action<T1> method, T1 a1) { method(a1); }
        protected void _ExecuteRemoteMethod<T1, T2>(Action<T1, T2> method, T1 a1, T2 a2) { method(a1, a2); }
        protected void _ExecuteRemoteMethod<T1, T2, T3>(Action<T1, T2, T3> method, T1 a1, T2 a2, T3 a3) { method(a1, a2, a3); }
        protected void _ExecuteRemoteMethod<T1, T2, T3, T4>(Action<T1, T2, T3, T4> method, T1 a1, T2 a2, T3 a3, T4 a4) { method(a1, a2, a3, a4); }

        protected TResult _ExecuteRemoteMethod<TResult>(Func<TResult> method) { return method(); }
        protected TResult _ExecuteRemoteMethod<T1, TResult>(Func<T1, TResult> method, T1 a1) { return method(a1); }
        protected TResult _ExecuteRemoteMethod<T1, T2, TResult>(Func<T1, T2, TResult> method, T1 a1, T2 a2) { return method(a1, a2); }
        protected TResult _ExecuteRemoteMethod<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> method, T1 a1, T2 a2, T3 a3) { return method(a1, a2, a3); }
        protected TResult _ExecuteRemoteMethod<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> method, T1 a1, T2 a2, T3 a3, T4 a4) { return method(a1, a2, a3, a4); }
    }
}
