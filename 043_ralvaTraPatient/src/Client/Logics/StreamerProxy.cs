/*
 * Connects to the exam data streamer over a named-pipe WCF channel, forwarding job-status queries
 * and pings. The channel sits in one cached field and is built lazily through a property that
 * rebuilds it when it is missing or faulted. A failed ping or Close aborts the channel and clears
 * the field, so the next call reconnects.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;
using System;
using System.ServiceModel;

namespace ralvaTra.Patient.Client.Logics
{
    public class StreamerProxy
    {
        /// <summary>
        /// Cached channel; null makes the next property access build a new one.
        /// </summary>
        protected IExamDataStreamer _examDataStreamer = null;

        public ExamDataStreamerJobStatus GetJobStatus(Guid jobId)
        {
            return _ExamDataStreamer.GetJobStatus(jobId);
        }

        public ExamDataStreamerJobStatus[] GetJobStatuses()
        {
            return _ExamDataStreamer.GetJobStatuses();
        }
        
        /// <summary>
        /// A faulted WCF channel cannot be reused, so it is replaced here before any call goes
        /// through it.
        /// </summary>
        protected virtual IExamDataStreamer _ExamDataStreamer
        {
            get
            {
                // Reset the channel factory connection
                if (_examDataStreamer == null || ((ICommunicationObject)_examDataStreamer).State == CommunicationState.Faulted)
                {
                    _examDataStreamer = _CreateStreamerNamedPipe();
                }
                return _examDataStreamer;
            }
        }

        /// <summary>
        /// Create a new communication channel to the local exam data streamer service.
        /// </summary>
        protected IExamDataStreamer _CreateStreamerNamedPipe()
        {
            var bindingsFactory = new BindingsFactory(scheme: BindingsFactory.Schemes.NamedPipe);

            // The static CreateChannel returns a proxy that also implements ICommunicationObject,
            // which the state cast and the Abort calls rely on.
            var channelFactory = ChannelFactory<IExamDataStreamer>.CreateChannel(
                binding: bindingsFactory.CreateStreamerBinding(),
                endpointAddress: new EndpointAddress(bindingsFactory.CreateStreamerEndpointUri())
            );

            return channelFactory;
        }

        /// <summary>
        /// Returns false instead of throwing on any exception. Abort rather than Close is used
        /// because Close on a faulted channel throws.
        /// </summary>
        public bool PingExamDataStreamer()
        {
            try
            {
                _ExamDataStreamer.Ping();
                return true;
            }
            catch (Exception)
            {
                _logger.Info("Aborting exam data streamer channel");
                if (_examDataStreamer is ICommunicationObject)
                {
                    (_examDataStreamer as ICommunicationObject).Abort();
                }

                _logger.Info("Forcing reconnect");
                _examDataStreamer = null;
                return false;
            }
        }

        /// <summary>
        /// Abort drops the channel at once, with no graceful close.
        /// </summary>
        public void Close()
        {
            _logger.Info("Aborting exam data streamer channel");
            if (_examDataStreamer is ICommunicationObject)
            {
                (_examDataStreamer as ICommunicationObject).Abort();
                _examDataStreamer = null;
            }
        }

        private static readonly ILog _logger = log4net.LogManager.GetLogger(typeof(StreamerProxy));
    }
}
