/*
 * Talks to an exam data streamer service over a WCF named-pipe channel, which is created lazily
 * and replaced when it has faulted. Job status queries and pings go through the lazy property. A
 * failed ping aborts the channel and clears the field, so the next call connects again.
 */
using System;
using System.ServiceModel;

using log4net;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.Client.Logics
{
  public class StreamerProxy
  {
    #region .ctor

    public StreamerProxy()
    {
    }

    #endregion

    #region Public interface

    public ExamDataStreamerJobStatus GetJobStatus(Guid jobId)
    {
      return _ExamDataStreamer.GetJobStatus(jobId);
    }

    #endregion

    #region Domain data streamer

    protected IExamDataStreamer _examDataStreamer = null;

    protected virtual IExamDataStreamer _ExamDataStreamer
    {
      get
      {
        // A faulted channel cannot be reused, so a new one replaces it here. Channels from
        // ChannelFactory implement ICommunicationObject, which makes the cast valid.
        if (_examDataStreamer == null || ((ICommunicationObject)_examDataStreamer).State == CommunicationState.Faulted)
        {
          _examDataStreamer = _CreateStreamerNamedPipe();
        }
        return _examDataStreamer;
      }
    }

    protected IExamDataStreamer _CreateStreamerNamedPipe()
    {
      var bindingsFactory = new BindingsFactory(BindingsFactory.Schemes.NamedPipe, true, false);
      return ChannelFactory<IExamDataStreamer>.CreateChannel(bindingsFactory.CreateStreamerBinding(true), new EndpointAddress(bindingsFactory.CreateStreamerEndpointUri()));
    }

    public bool PingExamDataStreamer()
    {
      // Any exception from Ping, including a timeout or a missing server, makes this return false.
      try
      {
        _ExamDataStreamer.Ping();
        return true;
      }
      catch (System.Exception)
      {
        _logger.Info("Aborting exam data streamer channel");
        if (_examDataStreamer is ICommunicationObject)
        {
          (_examDataStreamer as ICommunicationObject).Abort();
        }

        _logger.Info("Forcing reconnect");
        // With the field cleared, the next use of _ExamDataStreamer builds a new channel.
        _examDataStreamer = null;
        return false;
      }

    }

    #endregion


    #region Logging

    private static ILog _logger = LogManager.GetLogger(typeof(StreamerProxy));

    #endregion

  }
}
