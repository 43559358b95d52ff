/*
 * Hosts the streaming server as a Windows service whose lifecycle comes from ralvaTraServiceBase,
 * which in turn calls _CreateServerLogics to build the logics object, here capped by the
 * configured maximum number of concurrent transfers.
 */
using System.ComponentModel;
using log4net;
using ralvaTra.Server.Logics.Common;
using Signum.HomeRecorder.Streaming.Server.Logics;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server
{
  internal class HomeRecorderStreamingServer : ralvaTraServiceBase
  {
    private IContainer components;
    private readonly ILog _logger = LogManager.GetLogger(typeof(HomeRecorderStreamingServer));
    #region Constructor

    public HomeRecorderStreamingServer()
    {
      _logger.Info("Starting Signum.HomeRecorder.Streaming.Server");
      // The OR adds TLS 1.1, 1.2 and 1.3 to whatever protocols are already enabled rather than
      // replacing them.
      System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;
      InitializeComponent();
    }

    #endregion

    #region Protected Methods

    protected override void _CreateServerLogics()
    {
        _logics = new HomeRecorderStreamingServerLogics(Logics.Configuration.MaxConcurrentTransfers);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Private Methods

    private void InitializeComponent()
    {
      this.ServiceName = "Fenmerio.HomeRecorder.Streaming.Server";
    }


    #endregion
  }
}
