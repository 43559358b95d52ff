/*
 * Checks whether this computer is set up as a recorder machine, based on the bed the proxy reports
 * for it. The constructor hooks two proxy events to run the check. A static data refresh that
 * covers beds runs it and warns when no bed is found. A property refresh for the server service or
 * archive reader also shows an info message when the check passes.
 */
namespace ralvaTra.Signum.ViewModels
{
  using ralvaTra.Localization;
  using Task = System.Threading.Tasks.Task;
  using ralvaTra.Patient.Data;
  using ralvaTra.Patient.Extensions;
  using ralvaTra.Patient.Extensions.Data;
  using ralvaTra.Patient.ViewModels;
  using ralvaTra.Signum.Data;
  using ralvaTra.Signum.LittleHelper;
  using System;
  using System.Threading.Tasks;
  using System.Windows;
  using Toolbox.Utils;
  using Toolbox.Utils.Interfaces;
  using Toolbox.Utils.UITools;

  public class RecorderStateManager : SignumStateManager
  {
    public ralvaTra.Patient.Extensions.IRecorder Recorder { get; private set; }

    /// <summary>
    /// Starts as Guid.Empty.
    /// </summary>
    private Guid _AccessCode { get; set; } = Guid.Empty;


    public RecorderStateManager(
      IPatientData patientData, PatientStateManagerProxy proxy, Guid instanceId) :
      base(patientData, proxy, instanceId)
    {
      proxy.StaticDataRefreshed += _StaticDataRefreshed;
      proxy.RefreshProperty += _RefreshProperty;
    }

    private void _RefreshProperty(
      object sender,
      PatientStateManager.RefreshPropertyEventArgs e)
    {
      if (e.LocalServiceHint == LocalServiceHint.ServerService ||
        e.LocalServiceHint == LocalServiceHint.ArchiveReader)
      {
        // The warning for a missing bed comes from the check itself, so this only adds the
        // positive message.
        if (_CheckForRecorderMachine())
        {
          ServiceContainer.Current
          .GetService<IMessageBoxService>()
          .ShowInfoMessage(
            "HomeRecorder Info",
            string.Format(
              "This Computer ({0}) has been set up as a Recorder machine!",
              Tools.GetLocalhostFQDN()));
        }
      }
    }

    public override LicenseClient LicenseClient => throw new NotImplementedException();

    private void _StaticDataRefreshed(object sender, PatientStateManager.StateManagerRefreshEventArgs e)
    {
      // Runs when the hint is All or has the Beds bit set, for example Beds combined with other
      // flags.
      if (e.RefreshHint == ralvaTra.Patient.ViewModels.RefreshHint.All ||
        (e.RefreshHint & ralvaTra.Patient.ViewModels.RefreshHint.Beds) == ralvaTra.Patient.ViewModels.RefreshHint.Beds)
      {
        _CheckForRecorderMachine();
      }
    }

    /// <summary>
    /// Returns true only when the proxy reports a bed for this computer. A null bed shows a
    /// warning, and an exception is stored in Error; both return false.
    /// </summary>
    private bool _CheckForRecorderMachine()
    {
      try
      {
        //get the device
        var cbi = _Proxy.GetCurrentComputerBed();
        if (cbi == null)
        {
          string fQDN = Tools.GetLocalhostFQDN();
          ServiceContainer.Current
            .GetService<IMessageBoxService>()
            .ShowWarningMessage(
              "HomeRecorder Warning!",
              string.Format("This Computer ({0}) is currently not set up as a Recorder machine!",
              fQDN));
          return false;
        }
        return true;
      }
      catch (Exception ex)
      {
        Error = ex;
      }
      return false;
    }

    protected override void _OnUpdateEvents(EventMarker[] eventMarkers, bool delete)
    {
      throw new NotImplementedException();
    }

    protected override Task _OnRefreshEvents()
    {
      throw new NotImplementedException();
    }
  }
}
