namespace Signum.HomeRecorder.Streaming.Server
{
  public partial class HomeRecorderStreamingServerInstaller
  {
    #region Private/Protected Fields

    System.ComponentModel.IContainer components;
    System.ServiceProcess.ServiceInstaller ServiceInstaller;
    System.ServiceProcess.ServiceProcessInstaller ServiceProcessInstaller;

    #endregion

    #region Protected Methods
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Private Methods
    void InitializeComponent()
    {
      ServiceInstaller = new System.ServiceProcess.ServiceInstaller();
      ServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();

      // 
      // ServiceInstaller
      // 
      ServiceInstaller.DelayedAutoStart = true;
      ServiceInstaller.DisplayName = "Fenmerio.HomeRecorder.Streaming.Server";
      ServiceInstaller.ServiceName = "Fenmerio.HomeRecorder.Streaming.Server";
      ServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

      // 
      // ServiceProcessInstaller
      // 
      ServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
      ServiceProcessInstaller.Password = null;
      ServiceProcessInstaller.Username = null;
      Installers.AddRange(new System.Configuration.Install.Installer[]
                            {
                             ServiceInstaller,
                             ServiceProcessInstaller
                            });
    }
    #endregion
  }
}
