/*
 * Builds the view model for the Review application and lets it open exams for review, on its own
 * or when another process asks. The constructor takes the login view model from the patient state
 * and hooks its login events. It also creates the exam list and, if no other instance already
 * answers, hosts the open-exam pipe. LaunchReview requests exam access, works out the reader
 * address, connects and opens a reader state, and then hands that state to the exam container
 * service on the UI thread. Pipe requests run LaunchReview on a background thread through the
 * service container. Errors are passed to the shared error handler.
 */
namespace ralvaTra.Signum.ViewModels
{
  using ralvaTra.Localization;
  using ralvaTra.Patient.Data;
  using ralvaTra.Patient.Extensions;
  using ralvaTra.Patient.ViewModels;
  using ralvaTra.Signum.Data;
  using ralvaTra.Signum.LittleHelper;
  using log4net;
  using log4net.Appender;
  using ralvaTra.Patient.ViewModels.Services;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.ServiceModel;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using Toolbox.Utils;
  using Toolbox.Utils.Interfaces;
  using Toolbox.Utils.UITools;
  using Toolbox.VideoControl.PlaybackControl2;
  using ralvaTra.Signum.LittleHelper.VideoPreview;
  using ralvaTra.Signum.ViewModels.Settings;

  public class ReaderViewModel : SignumViewModelBase, ILaunchService, IDisposable
  {
    #region member variables

    /// <summary>
    /// Stays null when another instance already hosts the pipe or hosting failed; Dispose checks
    /// for that.
    /// </summary>
    private ServiceHost _examOpenPipeHost = null;
    private bool _isProcessingTabSelected = false;
    private static readonly ILog _logger = LogManager.GetLogger(typeof(ReaderViewModel));

    /// <summary>
    /// Backing field for _ErrorHandler, filled on first use.
    /// </summary>
    private IErrorHandler _errorHandler = null;

    #endregion member variables

    #region properties

    /// <summary>
    /// Current loginviewmodel.
    /// </summary>
    public LoginViewModel LoginViewModel { get; protected set; }

    /// <summary>
    /// List of exams to show in Review application.
    /// </summary>
    public ReviewExamListViewModel2 ReviewExamListViewModel { get; protected set; }

    private Boolean UnreleasedSoftware => false;

    /// <summary>
    /// Title of the Review application
    /// </summary>
    public virtual string Title
    {
      get
      {
        // Example: a loaded version string "X" and a build number "3.4.x.y" give "Review - X:
        // 3.4"; Version throws if the build number cannot be parsed.
        string type = _LoadString("VersionString");
        var q = new Version(Toolbox.Utils.Tools.BuildNumber);

            string titleString = string.Format("Review - {0}: {1}.{2}", type, q.Major, q.Minor);

            // The evaluation text is added only for acquire logins that have a non-blank string.
            if (LoginViewModel.IsAcquire && !string.IsNullOrWhiteSpace(LoginViewModel.EvaluationString))
            {
                titleString = string.Format("{0} - {1}", titleString, LoginViewModel.EvaluationString);
            }

            if (UnreleasedSoftware)
            {
                titleString = "UNRELEASED SOFTWARE " + titleString;
            }


            // The server version is added only after login, which is why the login events raise a
            // change for Title.
            if (LoginViewModel.IsLoggedIn && PatientState != null)
            {
                var version = PatientState.ServerVersion;
                titleString += String.Format(" - Server Version: {0}.{1}", version.Major, version.Minor);
            }

            return titleString;
      }
    }

    public override bool IsLightReader => false;

    /// <summary>
    /// True if exam-tab is in focus.
    /// </summary>
    public bool IsProcessingTabSelected
    {
      get { return _isProcessingTabSelected; }
      set
      {
        _isProcessingTabSelected = value;
        _SendPropertyChanged("IsProcessingTabSelected");
      }
    }

    /// <summary>
    ///  True if we are currently showing Offline exams.
    /// </summary>
    public bool IsShowingOfflineExams
    {
      // Reads and writes go through to the exam list view model, so this class keeps no copy of
      // the flag.
      get
      {
        return ReviewExamListViewModel.ShowOfflineExams;
      }
      set
      {
        ReviewExamListViewModel.ShowOfflineExams = value;
        _SendPropertyChanged("IsShowingOfflineExams");
        // Only switching offline exams on triggers a refresh; a refresh failure is stored in Error
        // instead of being thrown to the binding.
        if (value)
        {
          try
          {
            ReviewExamListViewModel.RefreshCommand.Execute(null);
          }
          catch (Exception ex)
          {
            Error = ex;
          }
        }
      }
    }

    public ralvaTra.Patient.ViewModels.PatientStateManager PatientState
    {
      get { return _PatientState; }
    }

    #endregion properties

    /// <summary>
    /// CTOR
    /// </summary>
    /// <param name="patientData"></param>
    /// <param name="patientState"></param>
    public ReaderViewModel(
      IPatientData patientData, PatientStateManagerProxy patientState) :
      base(patientData, patientState)
    {
      // -----------------
      // --- login VM
      // -----------------
      this.LoginViewModel = _CreateLoginViewModel();
      this.LoginViewModel.LoggedIn += _LoggedIn;
      this.LoginViewModel.LoggingOut += _LoggingOut;
      this.LoginViewModel.LoggedOut += _LoggedOut;

      // -----------------
      // --- sub VMs
      // -----------------
      ReviewExamListViewModel = new
        ReviewExamListViewModel2(patientData, patientState);


      // -----------------
      // --- server pipe
      // -----------------
      _CreateReaderNamedPipe();
    }

    private void _LoggedOut(object sender, EventArgs e)
    {
      _SendPropertyChanged("Title");
    }

    protected virtual void _LoggedIn(object sender, EventArgs e)
    {
      _SendPropertyChanged(nameof(Title));
    }

    /// <summary>
    /// Prepares Review for log out.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void _LoggingOut(object sender,
      LoginViewModel.LoggingOutEventArgs e)
    {
      // async -> wait
      AutoResetEvent waitHandle = new AutoResetEvent(false);
      // Closes all exams on the UI thread. If CloseAllExams reports false, e.Cancel tells the
      // login view model to stop the logout; the wait makes sure the handler returns only after
      // that decision is set.
      Application.Current.Dispatcher.Invoke(delegate
      {
        if (!_GetService<IExamContainerService>().CloseAllExams(e.CanCancel))
        {
          e.Cancel = true;
        }
        waitHandle.Set();
      });
      waitHandle.WaitOne();
    }

    /// <summary>
    /// Factory to create login vm.
    /// </summary>
    /// <returns></returns>
    protected LoginViewModel _CreateLoginViewModel()
    {
      return this._PatientState.LoginViewModel;
    }

    #region ILaunchService Members

    public bool CanLaunchRecord(params object[] states)
    {
      throw new NotImplementedException();
    }

    public bool CanLaunchRecord(out LaunchServiceStatus status, params object[] states)
    {
      throw new NotImplementedException();
    }

    public bool LaunchRecordWithExitAction(EventHandler exitAction, params object[] states)
    {
      throw new NotImplementedException();
    }

    public bool LaunchRecord(params object[] states)
    {
      throw new NotImplementedException();
    }

    private SignumStateManager State { get; set; }

    /// <summary>
    /// On failure, the method shows a message and returns, or passes the error to _HandleError. A
    /// NotReadyException is the only error that reaches the caller.
    /// </summary>
    public virtual void LaunchReview(params object[] states)
    {
      ReaderStateManager readerState = null;
      try
      {
        // The first state must be an Exam; an empty array or another type ends in the outer catch.
        Exam exam = states[0] as Exam;
        if (exam == null)
        {
          throw new InvalidProgramException(Strings.CannotLaunchReaderWithoutExamError);
        }

        ReaderParameters readerParams = new ReaderParameters(states);

        // Exams on a disconnected archive are skipped without a message.
        if (ApplicationLauncher.IsOnDisconnectedArchive(exam))
        {
          return;
        }

        string url = "";
        AccessInfo ai =
            _PatientState.RequestAccessInfo(
            exam.ExamId,
            (UInt32)ReferringApplicationIdentifier.Review,
            AccessApplicationTypes.Local);

        // An empty access code means access was refused, so the user is told and nothing else is
        // requested.
        if (ai.AccessCode == Guid.Empty)
        {
          _DisplayErrorMessageFromThread(_LoadString("OpenFailedString"), _LoadString("AccessToExamNotGrantedString"));

          return;
        }

        url = _ExtractURL(url, ai, exam.ExamId);

        // create readerstate
        ReaderBuilder rb = _CreateReaderBuilder();
        readerState = rb.Build();

        // The parameters built from all states are copied onto the new reader state before it
        // connects.
        readerState.ReaderParams.Copy(readerParams);

        // If the connection fails, _Connect throws; the access code is released and the reader
        // state disposed before the error is passed on.
        try
        {
          // Throws InvalidOperationException when ConnectToReaderService returns false.
          _Connect(url, ai, readerState);
        }
        catch
        {
          _PatientData.ReleaseAccess(ai.AccessCode);
          (readerState as IDisposable)?.Dispose();
          throw;
        }

        // try to open connection
        if (!readerState.Open(ai.AccessCode))
        {
          _PatientData.ReleaseAccess(ai.AccessCode);
          return;
        }

        // The exam still opens if it is corrupted or has missing data; the user is only told about
        // it.
        if (readerState?.CurrentExam != null)
        {
          // Corruption counts when either the status value or the status flags mark it.
          if (readerState.CurrentExam.VerificationStatusEnum == ExamDataVerificationStatus.Corrupted || (readerState.CurrentExam.VerificationStatusFlags & ExamDataVerificationStatusFlags.Corrupted) != 0)
          {
            _DisplayErrorMessageFromThread(Strings.CurruptedExamString, Strings.CorruptedDataUploadAgainString);
            // The paragraph breaks are replaced so the logged text stays on one line.
            var error = _LoadString("CorruptedDataUploadAgainString").Replace("\r\n\r\n", " ");
            _logger.Error(error);
          }
          else if ((readerState.CurrentExam.VerificationStatusFlags & ExamDataVerificationStatusFlags.Missing) != 0)
          {
            _DisplayInfoMessageFromThread(Strings.VideoVerificationString, Strings.VideoVerificationFailedString);
              _logger.Warn(Strings.VideoVerificationFailedString);
          }
        }

        // waithandle for save shutdwon of app
        AutoResetEvent wait = new AutoResetEvent(false);
        // Opening on the UI thread is waited for, so the launch does not return before the
        // container holds the reader state. CloseAndDispose is passed so that closing the exam
        // later also frees the state.
        Application.Current.Dispatcher.Invoke(delegate
        {
          // subscribe
          _GetService<IExamContainerService>().OpenExam(
            readerState,
            readerState.ViewModels.ExamInfoViewModel,
            readerState.CloseAndDispose);
          wait.Set();
        });
        wait.WaitOne();
      }
      catch (Exception ex)
      {
        _HandleError(ex);
      }
    }

    /// <summary>
    /// Because this runs inside LaunchReview's catch, rethrowing a NotReadyException lets it escape
    /// to the caller. All other errors only set the error handler.
    /// </summary>
    private void _HandleError(Exception exp)
    {
      if (exp is NotReadyException)
      {
        throw exp;
      }
      _ErrorHandler.Error = exp;
    }

    /// <summary>
    /// Shows the message on the UI thread; the caller may be on any thread.
    /// </summary>
    private void _DisplayErrorMessageFromThread(string caption, string message)
    {
      _DispatcherInvoke(() => _GetService<IMessageBoxService>().ShowErrorMessage(caption, message));
    }

    private void _DisplayInfoMessageFromThread(string caption, string message)
    {
      _DispatcherInvoke(() => _GetService<IMessageBoxService>().ShowInfoMessage(caption, message));
    }

    protected virtual ReaderBuilder _CreateReaderBuilder()
    {
      return new ReaderBuilder(_PatientData, _PatientState as PatientStateManagerProxy);
    }

    /// <summary>
    /// Connects to reader. It will try to launch reader if needed.
    /// </summary>
    /// <param name="url"></param>
    /// <param name="info"></param>
    /// <param name="readerState"></param>
    private void _Connect(string url, AccessInfo info, ReaderStateManager readerState)
    {
      bool reviewIsConnected =
        readerState.ConnectToReaderService(url, info.AccessCode);
      if (!reviewIsConnected)
      {
        throw new InvalidOperationException(Strings.ReviewCouldNotBeStartedError);
      }
    }

    /// <summary>
    /// If LocalApplicationPath is empty, the server is asked for the reader address. Otherwise the
    /// path must hold exactly one "/URL=" marker, and the text after it, with single quotes
    /// removed, is used. For example, "app /URL='abc'" gives "abc". A blank result throws.
    /// </summary>
    private string _ExtractURL(string url, AccessInfo info, Guid examId)
    {
      if (string.IsNullOrEmpty(info.LocalApplicationPath))
      {
        url = _PatientState.GetReaderServerAddress(examId);
      }
      else
      {
        string[] ssl = info.LocalApplicationPath.Split(new string[] { "/URL=" }, StringSplitOptions.None);
        if (ssl.Length != 2)
        {
          throw new NullReferenceException(Strings.ReaderServerUrlNotSetError);
        }

        url = ssl[1].Replace("\'", "");
      }

      if (string.IsNullOrWhiteSpace(url))
      {
        throw new NullReferenceException(Strings.ReaderServerUrlNotSetCorrectlyError);
      }

            return url;
    }

    public void LaunchApplication(params object[] states)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Resolved from the service container once and then cached. If the lookup returns null, it is
    /// tried again on each access.
    /// </summary>
    protected IErrorHandler _ErrorHandler
    {
      get
      {
        if (_errorHandler == null)
        {
          _errorHandler = ServiceContainer.Current.GetService<IErrorHandler>();
        }
        return _errorHandler;
      }
    }

    public Exception Error
    {
      get { return _ErrorHandler.Error; }
      set { _ErrorHandler.Error = value; }
    }

    /// <summary>
    /// Only the "Reader" hint is mapped to an executable name; any other hint throws.
    /// </summary>
    public virtual string GetApplicationName(string hint)
    {
      if (hint == "Reader")
      {
        return "Fenmerio.Review.exe";
      }
      throw new NotImplementedException();
    }

    protected virtual void _CreateReaderNamedPipe()
    {
      // -----------------------
      // --- kill double instances - yes this may happen!
      // -----------------------
      if (OpenExamHelper.Connect() != null)
      {
        _logger.Debug("Another instance of IOpenExam for this user.");
        return; // another instance is already actve for this user
      }

      try
      {
        _examOpenPipeHost =
          OpenExamHelper
          .CreateOpenExamPipe<_ReaderNamedPipeOpener>();
      }
      catch (Exception exp)
      {
        // Failure is only logged, so the view model is still constructed, just without the pipe.
        _logger.Error("IOpenExam pipe could not be created!", exp);
      }
    }

    /// <summary>
    /// Named pipe ready to server open exam requests from other signum processes.
    /// </summary>
    private class _ReaderNamedPipeOpener : IOpenExam
    {
      #region IOpenExam Members

      /// <summary>
      /// Only the id is set on the Exam. The work moves to a new thread so that the pipe call can
      /// return, and the outer wait cursor is shown only while that thread is being started.
      /// </summary>
      public void OpenExam(Guid id, ReaderParameters readerParams)
      {
        using (new WaitCursor())
        {
          Exam exam = new Exam { ExamId = id };

          // The nested class has no reference to the view model, so the launch service is looked
          // up in the service container.
          new Thread(() =>
          {
            using (new WaitCursor())
            {
              // temporarily show window topmost for better user experience
              Application.Current.Dispatcher.Invoke(() =>
              {
                // A minimized main window is restored first. The two half-second pauses keep it
                // topmost briefly, which brings it to the front before the exam opens.
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                {
                  Application.Current.MainWindow.WindowState = WindowState.Normal;
                }
              });
              Thread.Sleep(500);

              Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow.Topmost = true);
              Thread.Sleep(500);

              Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow.Topmost = false);

              try
              {
                ServiceContainer.Current
                  .GetService<ILaunchService>()
                  .LaunchReview(exam, readerParams);
              }
              catch (Exception exp)
              {
                // Errors from the background launch, including a rethrown NotReadyException, are
                // logged here, because nothing else on this thread would catch them.
                _logger.Error("Exam could not be opened from pipe request.", exp);
              }
            }
          }).Start();
        }
      }

      public bool IsAlive()
      {
        return true;
      }

      #endregion IOpenExam Members
    }

    /// <summary>
    /// Cleans up connections for review communication.
    /// </summary>
    public override void Dispose()
    {
      // Abort is used on the pipe host, and any error from it is logged, so that the login view
      // model and base cleanup still run.
      if (_examOpenPipeHost != null)
      {
        try
        {
          _examOpenPipeHost.Abort();
        }
        catch (Exception exp)
        {
          _logger.Error(exp);
        }
      }

      LoginViewModel?.Dispose();

      base.Dispose();
    }

    public bool LaunchRemoteControl(params object[] states)
    {
      return new ApplicationLauncher(_PatientData, _PatientState)
        .LaunchRemoteControl(states);
    }

    public bool LaunchRecordWithExitAction(EventHandler exitAction, out int processId, params object[] states)
    {
      throw new NotImplementedException();
    }

    public virtual bool IsSettingsEditorAvailable => false;

    public virtual SettingsViewModel SettingsViewModel => null;

    #endregion ILaunchService Members
  }
}
