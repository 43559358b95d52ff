/*
 * Registers the streaming server as a delayed automatic Windows service running as LocalSystem,
 * and starts it right after installation instead of waiting for the next boot.
 */
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Signum.HomeRecorder.Streaming.Server
{
  [System.ComponentModel.RunInstaller(true)]
  public partial class HomeRecorderStreamingServerInstaller : Installer
  {
    #region Constructor

    public HomeRecorderStreamingServerInstaller()
    {
      InitializeComponent();
    }

    #endregion
    protected override void OnAfterInstall(IDictionary savedState)
    {
      base.OnAfterInstall(savedState);
      // Uses the same service name the installer just registered.
      using (var sc = new ServiceController(ServiceInstaller.ServiceName, System.Environment.MachineName))
      {
        sc.Start();
      }
    }
  }
}
