/*
 * Polls the data source for monitoring exams while a user is logged in, and shows them in a
 * display view model whose kind follows each result's record type. Login starts a periodic task on
 * a fresh cancellation source. Logout cancels that source, disposes the display and closes
 * transparent dialogs. A server fault switches to a 5-second retry loop, and the volatile
 * _refetchingExams flag makes periodic ticks and inspection-triggered fetches stand aside until a
 * fetch succeeds. Display changes run on the UI dispatcher, and the cancellation source is checked
 * again there, so a fetch that finishes after logout does nothing.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using log4net;
using Toolbox.Utils;
using ralvaTra.Patient.CommonUI.CustomControls;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels
{
  public class OperatorViewModel : TeamMonitorViewModelBase
  {
    private CancellationTokenSource _monitoringCts;
    /// <summary>
    /// Set while a fault retry is pending. It is read from the periodic task, the retry tasks and
    /// the UI thread, hence volatile.
    /// </summary>
    private volatile bool _refetchingExams = false;
    private readonly ILog _logger = LogManager.GetLogger(typeof(OperatorViewModel));
    private DisplayViewModel _display;
    private bool _serverConnectionLost;

    public OperatorViewModel(MainViewModel mainViewModel) : base(mainViewModel)
    {
      MainViewModel.LoginViewModel.LoggedIn += _LoginViewModelOnLoggedIn;
      MainViewModel.LoginViewModel.LoggedOut += _LoginViewModelOnLoggedOut;
      MainViewModel.LoginViewModel.LoggingOut += _LoginViewModelOnLoggingOut;
    }

    public DisplayViewModel Display
    {
      get
      {
        return _display;
      }
      set
      {
        // Also raises HasDisplay and the two type flags, because they are computed from Display.
        _display = value;
        _SendPropertyChanged(nameof(Display));
        _SendPropertyChanged(nameof(HasDisplay));
        _SendPropertyChanged(nameof(IsDisplayIntermittent));
        _SendPropertyChanged(nameof(IsDisplayRealTime));
      }
    }

    public bool ServerConnectionLost {
      get
      {
        return _serverConnectionLost;
      }
      set
      {
        _serverConnectionLost = value;
        _SendPropertyChanged(nameof(ServerConnectionLost));
      }
    }

    public bool HasDisplay
    {
      get
      {
        return Display != null;
      }
    }

    public bool IsDisplayIntermittent
    {
      get
      {
        // A null Display makes both this and IsDisplayRealTime false.
        return Display?.MonitoringType == Signum.Data.MonitoringDataTypeEnum.Intermittent;
      }
    }

    public bool IsDisplayRealTime
    {
      get
      {
        return Display?.MonitoringType == Signum.Data.MonitoringDataTypeEnum.RealTime;
      }
    }

    private void _LoginViewModelOnLoggedOut(object sender, EventArgs eventArgs)
    {

    }

    private void _LoginViewModelOnLoggingOut(object sender, LoginViewModel.LoggingOutEventArgs loggingOutEventArgs)
    {
      Application.Current.Dispatcher?.Invoke(() =>
      {
        try
        {
          _StopMonitoring();
          Display?.Dispose();
          Display = null;
          _CloseTransparentWindows();
        }
        catch (Exception ex)
        {
          _logger.Error(ex);
        }
      });
    }

    private void _LoginViewModelOnLoggedIn(object sender, EventArgs eventArgs)
    {
      Application.Current.Dispatcher?.Invoke(() =>
      {
        _StartMonitoring();
      });

    }

    private void _StartMonitoring()
    {
      // A new source is created for each login; the previous one was cancelled and disposed by
      // _StopMonitoring during logout.
      _monitoringCts = new CancellationTokenSource();

      var examsRequesFrequency = _GetMonitoringExamsFrequency();

      PeriodicTask.Run(() =>
      {
        // Periodic ticks are skipped while the fault retry loop owns fetching.
        if (_refetchingExams)
        {
          return;
        }
        FetchExams();
      },
      TimeSpan.FromSeconds(examsRequesFrequency),
      _monitoringCts.Token);
    }

    private void FetchExams()
    {
      if (_monitoringCts == null || _monitoringCts.IsCancellationRequested)
      {
        return;
      }
      
        
      try
        {
        var monitoringExams = MainViewModel.DataSource.GetMonitoringExams();
        ServerConnectionLost = false;
        _refetchingExams = false;

        // We have no space for more then 4 rows in real time
        if (monitoringExams.MonitoringExams.Count > 4)
        {
          monitoringExams.RecordType = (int) Signum.Data.MonitoringDataTypeEnum.Intermittent;
        }

        Application.Current.Dispatcher?.Invoke(() =>
        {
          // Checked again because logout may have cancelled monitoring during the server call.
          if (_monitoringCts.IsCancellationRequested)
          {
            return;
          }
          try
          {

            // The display is recreated only when it is missing or its type differs from the record
            // type; otherwise the existing one just refreshes.
            if (Display == null || Display.MonitoringType != (Signum.Data.MonitoringDataTypeEnum) monitoringExams.RecordType)
            {
              Display?.Dispose();
              Display = DisplayFactory.Create((Signum.Data.MonitoringDataTypeEnum) monitoringExams.RecordType, MainViewModel);
              Display.InspectionAdded += DisplayOnInspectionAdded;
            }

            Display.RefreshExams(monitoringExams);

          }
          catch (Exception ex)
          {
            _logger.Error(ex);
          }
        }
        );

      }
      catch (FaultException ex)
      {
        _logger.Warn(ex);
        ServerConnectionLost = true;
        _refetchingExams = true; // stop periodic fetch temporarily
        // Each failed retry lands here again and schedules another one. Fetching therefore repeats
        // every 5 seconds until it succeeds, which clears the flag and lets the periodic task
        // resume, or until _StopMonitoring clears the flag.
        Task.Run(async () =>
        {
          await Task.Delay(5000).ConfigureAwait(false);

          if (_refetchingExams)
          {
            FetchExams();
          }
        }
        );
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
      }

    }

    private void DisplayOnInspectionAdded(object sender, EventArgs e)
    {
      // grace period for server to update exam list before re-fetching
      // so it gets updated list
      Task.Run(async () =>
        {
          await Task.Delay(2000).ConfigureAwait(false);

          // Skipped while a fault retry is pending, since that loop will fetch anyway.
          if (!_refetchingExams)
          {
            FetchExams();
          }
        }
      );
    }

    private void _StopMonitoring()
    {
      _refetchingExams = false;
      // A second call finds the source already cancelled and returns, so the source is not
      // cancelled or disposed twice.
      if (_monitoringCts == null || _monitoringCts.IsCancellationRequested)
      {
        return;
      }
      _monitoringCts.Cancel();
      _monitoringCts.Dispose();
    }


    private int _GetMonitoringExamsFrequency()
    {
      // A missing or non-integer setting falls back to 60 seconds; a value of 30 polls every 30
      // seconds.
      if (!int.TryParse(ConfigurationManager.AppSettings["MonitoringExamsRequestFrequencyInSeconds"], out int southPanelUpdateFrequency))
      { // default 60
        southPanelUpdateFrequency = 60;
      }
      return southPanelUpdateFrequency;
    }

    public override void Dispose()
    {
      _StopMonitoring();
      Display?.Dispose();
      Display = null;
    }

    private void _CloseTransparentWindows()
    {
      Application.Current.Dispatcher?.Invoke(() =>
      {
        try
        {
          foreach (Window window in Application.Current.Windows)
          {
            // Only windows whose exact type is TransparentDialog are closed; derived window types
            // are left open.
            if (window.GetType() != typeof(TransparentDialog))
            {
              continue;
            }
            window.Close();
          }
        }
        catch
        {
          //try to close all transparentwindows but doesn't matter if it fails
        }
      });
    }

  }
}
