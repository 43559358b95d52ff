/*
 * Adapts the patient client source to the acquisition station, whose login state can hold a local
 * connection and, optionally, a remote server connection. Most members cast _LoginState to
 * AcquireLoginState and branch on whether a dual connection is expected (ShouldBeDualConnection)
 * or established (IsDualConnection). After a successful local login, the remote login is attempted
 * asynchronously, and login faults are reported through ClientLogics. Reader URLs are chosen by
 * whether an exam is local and whether the local recorder is currently recording it.
 */
using System;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Server;
using log4net;
using System.ServiceModel;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.LittleHelper.Wcf;
using ralvaTra.Signum.Data;
using System.Runtime.Caching;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Acquire.ViewModels.PatientClientLogics
{
	/// <summary>
	/// PerSession with ConcurrencyMode.Multiple gives one instance per WCF session, whose calls may
	/// run in parallel without a synchronization context.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class AcquireClientSource : PatientClientSource
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(AcquireClientSource));
		/// <summary>
		/// The exam id is set on the login state only for the duration of Login, then reset to
		/// Guid.Empty so that later logins do not carry it.
		/// </summary>
		public override void LoginCheckPrivileges(Guid connectionId/*unused, must login to self for privileges*/,
		                                          string username, string password, Guid examID)
		{
			(_LoginState as AcquireLoginState).CheckPrivilegesForExamID = examID;
			Login(null, username, password, true);
			(_LoginState as AcquireLoginState).CheckPrivilegesForExamID = Guid.Empty;
		}

		/// <summary>
		/// Throws InvalidCastException if the login state's patient data is not a DualPatientData.
		/// </summary>
		private DualPatientData PatientData => (DualPatientData)_LoginState.PatientData;

		public override string CheckLicensewWarning()
		{
			return PatientData.CheckNeedForLicenseWarning();
		}
		public override IPatientData DataSource
		{
			get { return base.DataSource; }
			set { base.DataSource = value; }
		}

		public AcquireClientSource()
		{
			_logger.Debug("Constructing");
		}

		public AcquireClientSource(string userName)
			: base(userName)
		{
		}

		override protected ClientLogicsFactory _GetClientLogicsFactory()
		{
			// The factory lives in a static field of the base class, so every instance shares the
			// first one created.
			return PatientClientSource._clientLogicsFactory ?? (PatientClientSource._clientLogicsFactory = new AcquireClientLogicsFactory());
		}

		override protected bool _IsDesktop
		{
			get { return false; }
		}

		/// <summary>
		/// Stops the task manager on logout only when a dual connection was expected but never
		/// established.
		/// </summary>
		override protected bool _StopTaskManagerOnLogout()
		{
			var state = (AcquireLoginState) _LoginState;
			return state.ShouldBeDualConnection && !state.IsDualConnection;
		}

		public void LoginRemoteOnly(IConnection connection, string username, string password)
		{
			((AcquireLoginState) _LoginState).LoginRemoteOnly(connection, username, password);
		}

		/// <summary>
		/// The connection argument is ignored; the login state always receives null.
		/// </summary>
		protected override void _OnLogin(IConnection connection, string username, string password, bool bypassMinimumClientVersion)
		{
			_LoginState.Login(null, username, password, bypassMinimumClientVersion);
		}

		public override bool IsAcquire() { return true; }
		public override bool ShouldBeDualConnection() { return (ClientLogics.LoginState as AcquireLoginState).ShouldBeDualConnection; }

		protected override IConnection _GetDefaultConnection()
		{
			var state = ClientLogics.LoginState as AcquireLoginState;
			// When dual, the remote connection is the default; otherwise the current one is.
			return state.IsDualConnection ? state.RemoteConnection : state.CurrentConnection;
		}

		protected override IConnection _GetServerConnction()
		{
			return (ClientLogics.LoginState as AcquireLoginState).RemoteConnection;
		}

		/// <summary>
		/// async void: the base handler runs first, and callers cannot await this method or observe
		/// its exceptions, so all failures are caught and logged here.
		/// </summary>
		protected async override void _OnPostSuccessfulLogin()
		{
			base._OnPostSuccessfulLogin();
			var state = (AcquireLoginState)_LoginState;
			if (!state.ShouldBeDualConnection)
				return;

			try
			{
				await state.AttemptRemoteConnectionAsync();
				// The streamer connection is closed only after the remote connection succeeds.
				ClientLogics.TaskManager.CloseStreamerConnection();
			}
			catch (FaultException<LoginFault> fx)
			{
				_logger.ErrorFormat("Failed to login to remote server, reason = {0}", fx.Detail.Reason);

				try
				{
					// The return after reporting skips nothing further; if reporting itself
					// throws, that error is only logged.
					ClientLogics.RemoteLoginFailed((int)fx.Detail.Reason, fx.Detail.Description);
					return;
				}
				catch (Exception e)
				{
					_logger.Error(e);
				}
			}
			catch (OperationCanceledException e)
			{
				_logger.Error("Remote Server Not found", e);
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		/// <summary>
		/// With an empty id or no data source, the main-client named-pipe URL is used; a local exam
		/// goes to the recorder only while the recorder is recording it; remote exams use the base
		/// URL.
		/// </summary>
		public override string GetReaderServerUrl(Guid examId)
		{
			if (examId == Guid.Empty || DataSource == null)
				return _GetPatientClientAcquireReaderServerUrl();

			if (DataSource.IsLocal(examId))
			{
				if (!_IsRecordingLocally(examId))
					return _GetPatientClientAcquireReaderServerUrl();

				return _GetRecorderReaderServerUrl();
			}

			return base.GetReaderServerUrl(examId);
		}

		static string _GetRecorderReaderServerUrl()
		{
			return RecorderBindings.LocalReaderEndpoint.Uri.ToString();
		}

		static string _GetPatientClientAcquireReaderServerUrl()
		{
			return new BindingsFactory(BindingsFactory.Schemes.NamedPipe, true).CreateReaderEndpointUri((int)Patient.Extensions.AccessApplicationTypes.MainClient).ToString();
		}

		bool _IsRecordingLocally(Guid examId)
		{
			IRecorderInfo recorderService = null;
			try
			{
				// The channel factory is cached process-wide and rebuilt only when missing or
				// faulted.
				var factory = MemoryCache.Default["RecorderInfoChannelFactory"] as ChannelFactory<IRecorderInfo>;
				if (factory == null || factory.State == CommunicationState.Faulted)
				{
					factory = new ChannelFactory<IRecorderInfo>(RecorderBindings.CreateRecorderBinding(true, "RecorderInfoNamedPipe"), RecorderBindings.RecorderInfoEndpoint);
					factory.Open();
					MemoryCache.Default["RecorderInfoChannelFactory"] = factory;
				}

				recorderService = factory.CreateChannel();
				var recorderInfo = recorderService.GetRecorderInfo();
				// A null recorder info makes the lifted comparison false.
				return recorderInfo?.CurrentExamId == examId;
			}
			catch (Exception e)
			{
				_logger.Error("Failed to connect to recorder service", e);
				// Dropping the cached factory forces the next call to build a new one.
				MemoryCache.Default.Remove("RecorderInfoChannelFactory");
			}
			finally
			{
				(recorderService as ICommunicationObject).CloseCommunicationObject();
			}

			return false;
		}

		public override string GetRemoteServerUrl(out string identity)
		{
			identity = _GetDefaultConnection().Identity;
			// Guid.Empty routes the base lookup to the default server URL.
			return base.GetReaderServerUrl(Guid.Empty);
		}

		public override void SyncExamDataToServer(System.Guid examId)
		{
			// An exam that the task manager is transferring is skipped.
			if (ClientLogics.TaskManager.IsTransferringExam(examId))
			{
				// don't syncronize the metadata to server, the exam is most likely been moved to server by the client
				return;
			}

			var loginState = _LoginState as AcquireLoginState;
			if (!loginState.IsDualConnection)
				return;

			if ((loginState.PatientData as DualPatientData).RemotePatientData == null)
				return;

			// The trigger sync is sent even when the exam cannot be transferred; only transferable
			// exams get their data synced.
			SendTriggerSync();

			if (!loginState.PatientData.GetExam(examId).CanTransfer)
				return;

			ClientLogics.TaskManager.SyncExamDataToServer(examId);
		}

		public override Guid RequestRemoteControlAccessInfo(Guid examId, int requestedAccessLevel, AccessApplicationTypes type)
		{
			var loginState = _LoginState as AcquireLoginState;
			if (!loginState.IsDualConnection)
				return Guid.Empty;

			// The access expires ten days after the current local time.
			var expDate = DateTime.Now + TimeSpan.FromDays(10);

			// Navigating between studies communicates directly to server using remote cookie id
			return (loginState.PatientData as DualPatientData).RemotePatientData.RequestAccessWithGivenExpirationDate(examId, requestedAccessLevel, expDate);
		}

		public override string GetExamRecordingPath(Guid examId)
		{
			return _ExecuteServerMethod(DataSource.GetExamRecordingPath, examId);
		}

		public override bool IsDualDonnection()
		{
			return (_LoginState as AcquireLoginState).IsDualConnection;
		}

		public override System.Guid RequestRemoteConfigCacheAccess()
		{
			if (!IsDualDonnection())
				throw new InvalidOperationException("Remote Config Cache only available when connected to a remote server");

			return (((DualPatientData)DataSource).RemotePatientData).RequestAccess(Guid.Empty, 0);
		}

		public override bool EnableUpgradeService()
		{
			return false;
		}

		public override void CheckUpdateRecordingExams()
		{
			// A missing data source makes this a no-op.
			if (DataSource == null)
				return;

			DataSource.CheckUpdateRecordingExams();
		}
	}
}
