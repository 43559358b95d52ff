/*
 * Runs the main team monitor window. It holds the patient data source and the state proxy, owns
 * the operator view model, and exposes exit and full-screen commands that change the window width
 * and raise property notifications. Login shows the window contents on the UI dispatcher and
 * logout hides them, then nudges the main view's width so WPF lays it out again. Dispose tears
 * down the child view models and then the patient state connection, each in its own try so one
 * failure does not skip the rest. Exit runs that teardown before shutting the application down.
 */
using System;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Type = System.Type;

using ralvaTra.Monitoring.TeamMonitor.Controls;
using ralvaTra.Patient.CommonUI.CustomControls;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Acquire.ViewModels;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels
{
  public class MainViewModel : ViewModelBase
  {

    private readonly double _normalWidth;
    private bool _visible;
    private bool _isFullScreen;
    private double _mainWindowWidth;

    public IPatientData DataSource { get; private set; }
    public TeamMonitorPatientStateManagerProxy PatientState { get; private set; }
    public OperatorViewModel OperatorViewModel { get; set; }

    private static readonly ILog _logger = LogManager.GetLogger(typeof(MainViewModel));

    /// <summary>
    /// Delegates to the patient state proxy, so the login events subscribed in the constructor
    /// belong to the same instance that Dispose later disposes.
    /// </summary>
    public LoginViewModel LoginViewModel {
      get {
        return PatientState.LoginViewModel;
      }
    }

    public EventsViewModel EventsViewModel { get; private set; }
    public SignumStateManager State { get; protected set; }

    #region Commands

    public Command ExitCommand { get; }
    public Command EnterFullScreenCommand { get; }
    public Command ExitFullScreenCommand { get; }

    #endregion

    public MainViewModel(IPatientData patientData, TeamMonitorPatientStateManagerProxy patientState)
    {
      _normalWidth = 1024;

      this.DataSource = patientData;
      this.PatientState = patientState;

      MainWindowWidth = _normalWidth;


      this.ExitCommand = new Command(() => true, _ExecuteExit);

      // The can-execute predicates make the two full-screen commands mutually exclusive: exactly
      // one is enabled at a time, depending on IsFullScreen.
      this.EnterFullScreenCommand = new Command(() => !IsFullScreen, _ExecuteEnterFullScreen);
      this.ExitFullScreenCommand = new Command(() => IsFullScreen, _ExecuteExitFullScreen);

      this.OperatorViewModel = new OperatorViewModel(this);

      patientState.LoginViewModel.LoggedIn += _OnLoggedIn;
      patientState.LoginViewModel.LoggedOut += _OnLoggedOut;
    }

    public bool Visible
    {
      get
      {
        return _visible;
      }
      set
      {
        _visible = value;
        _SendPropertyChanged(nameof(Visible));
      }
    }

    public bool IsFullScreen
    {
      get
      {
        return _isFullScreen;
      }
      set
      {
        _isFullScreen = value;
        _OnSendPropertyChanged(nameof(IsFullScreen));
      }
    }

    public double MainWindowWidth
    {
      get
      {
        return _mainWindowWidth;
      }
      set
      {
        _mainWindowWidth = value;
        _OnSendPropertyChanged(nameof(MainWindowWidth));
      }
    }

    public Exception Error { get; set; }


    /// <summary>
    /// Disposes the view models and patient state before requesting shutdown, then returns true.
    /// </summary>
    public bool Exit()
    {
      this.Dispose();
      Application.Current.Shutdown();
      return true;
    }



    private void _ExecuteExit()
    {
      _Logger.Info(nameof(_ExecuteExit));

      if (Application.Current.MainWindow != null)
      {
        Application.Current.MainWindow.Close();
      }
    }

    private void _ExecuteEnterFullScreen()
    {
      try
      {
        // A NaN width means automatic sizing in WPF, so the bound window is no longer held to the
        // 1024 normal width.
        MainWindowWidth = Double.NaN;
        IsFullScreen = true;
      }
      catch (Exception ex)
      {
        Error = ex;
      }

    }
    private void _ExecuteExitFullScreen()
    {
      try
      {
        IsFullScreen = false;
        MainWindowWidth = _normalWidth;

      }
      catch (Exception ex)
      {
        Error = ex;
      }
    }


    private void _OnLoggedIn(object sender, EventArgs e)
    {
      // Invoke runs the handler synchronously on the UI dispatcher, because Visible raises
      // property-change notifications for the view.
      Application.Current.Dispatcher?.Invoke(() =>
      {
        try
        {
          _Logger.Info($"{nameof(_OnLoggedIn)}");

          _logger.Debug($"LoadUserSettings");
          // User settings are loaded before Visible is set, so if loading throws, the contents
          // stay hidden.
          UserConfiguration.CurrentConfiguration.LoadUserSetting(PatientState.LoginViewModel.LoggedInUser.UserSetting);

          Visible = true;
        }
        catch (Exception ex)
        {
          // State is never assigned in this class, so the error is logged and only stored when
          // State exists.
          (_logger).Error(ex);
          if (State != null)
          {
            State.Error = ex;
          }
        }
      });
    }

    private void _OnLoggedOut(object sender, EventArgs e)
    {
      Application.Current.Dispatcher?.Invoke(() =>
      {
        try
        {
          _Logger.Info($"{nameof(_OnLoggedOut)}");
          Visible = false;
          Fix_11735();
        }
        catch (Exception ex)
        {
          (_logger).Error(ex);
        }
      });
    }

    /// <summary>
    /// Finds the main view by the name PART_MAIN, waits 100 ms, shrinks its Width by one pixel,
    /// waits another 100 ms and restores the saved Width. For an ActualWidth of 1024 the view goes
    /// to 1023 and back, which forces a new layout pass. The lambda is async, so Invoke returns at
    /// the first await and the rest continues on the dispatcher.
    /// </summary>
    private void Fix_11735()
    {
      Application.Current.Dispatcher?.Invoke(async () =>
      {
        try
        {
          var mainView = UITools.FindChild<MainView>(Application.Current.MainWindow, "PART_MAIN");
          if (mainView == null)
          {
            return;
          }
          await Task.Delay(100);

          var oldWidth = mainView.Width;
          var actualWidth = mainView.ActualWidth;
          // Skips the nudge when the view has no real size yet, because an actual width of 1 or
          // less would give a Width of zero or below.
          if (actualWidth > 1 && !double.IsNaN(actualWidth))
          {
            mainView.Width = actualWidth - 1;
            await Task.Delay(100);
            mainView.Width = oldWidth;
          }
        }
        catch (Exception ex)
        {
          (_logger).Error(ex);
        }
      });
    }

    public override void Dispose()
    {
      using(new UITools.WaitCursor("Disposing View Models", false))
      {
        try
        {
          _Logger.Debug("Disposing OperatorViewModel");
          // The operator view model is disposed first, so exam polling stops before the login and
          // patient state it uses are torn down.
          OperatorViewModel?.Dispose();
        }
        catch (Exception ex)
        {
          _Logger.Error("Error disposing OperatorViewModel: " + ex);
        }

        try
        {
          LoginViewModel?.Dispose();
        }
        catch (Exception ex)
        {
          _Logger.Error("Error disposing LoginViewModel: " + ex);
        }

        try
        {
          _Logger.Debug("Disposing EventsViewModel");
          EventsViewModel?.Dispose();
        }
        catch (Exception ex)
        {
          _Logger.Error("Error disposing EventsViewModel: " + ex);
        }

        try
        {
          _Logger.Info("Exiting - PatientState.SetClosing, _CloseState");
          // Disconnect, SetClosing and the State calls share one try, so a failure in an earlier
          // step skips the later ones.
          PatientState.Disconnect();
          PatientState.SetClosing();
          State?.Close(false);

          _Logger.Debug("Disposing PatientState");
          State?.Dispose();
        }
        catch (Exception ex)
        {
          (_logger).Error(ex);
          if (State != null)
          {
            _Logger.Error("PatientState.SetClosing or _CloseState failed", ex);
            State.Error = ex;
          }
        }
      }
    }
  }
}
