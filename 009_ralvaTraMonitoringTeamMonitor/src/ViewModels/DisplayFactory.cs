using ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays;
using ralvaTra.Signum.Data;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels
{
  public class DisplayFactory
  {
    /// <summary>
    /// Any record type other than RealTime gets the intermittent display.
    /// </summary>
    public static DisplayViewModel Create(MonitoringDataTypeEnum monitoringExamsRecordType, MainViewModel mainViewModel)
    {
      if (monitoringExamsRecordType == MonitoringDataTypeEnum.RealTime)
      {
        return new DisplayRealtimeViewModel(mainViewModel);
      }

      return new DisplayIntermittentViewModel(mainViewModel);

    }
  }
}
