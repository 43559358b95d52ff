using System;
using System.Linq;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using log4net;

namespace ralvaTra.Acquire.ViewModels
{
	/// <summary>
	/// Callbacks from the patient server may run concurrently and off the UI thread, so handlers
	/// reached from here must marshal UI work themselves.
	/// </summary>
	[System.ServiceModel.CallbackBehavior(ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class AcquirePatientStateManagerProxy : PatientStateManager
	{
		#region ----
		public AcquirePatientStateManagerProxy(IPatientData source)
			: base(source)
		{
		}

		public Guid RequestRemoteControlAccessCode(Guid examId, int accessLevel, AccessApplicationTypes accessApplicationTypes)
		{
			return _PatientClient.RequestRemoteControlAccessInfo(examId, accessLevel, accessApplicationTypes);
		}

		internal bool IsTransferringExam(Guid examId)
		{
			return _PatientClient.IsTransferringExam(examId);
		}

		internal void CancelTransfer(Guid examId)
		{
			_PatientClient.CancelTransfer(examId);
		}

		public Guid AutoStartExamId { get; set; }

		/// <summary>
		/// Set when this Acquire remote-controls another one: its recorder endpoint, the exam access code,
		/// and the host (and DNS identity) of its reader and video services.
		/// </summary>
		public string AcquireRemoteEndpoint { get; set; }
		public Guid AcquireAccessCode { get; set; }
		public string RemoteAcquireServiceHost { get; set; }
		public string RemoteAcquireIdentity { get; set; }

		public bool ShouldBeDualConnection => _PatientClient.ShouldBeDualConnection();

		public override bool IsDualConnection => _PatientClient?.IsDualDonnection() == true;

		/// <summary>
		/// Asks the patient client again whether the wanted remote (dual) connection is up.
		/// </summary>
		public bool CheckRefreshDualConnection()
		{
			return ShouldBeDualConnection && IsDualConnection;
		}

		/// <summary>
		/// The Acquire patient client's id is its desktop server id.
		/// </summary>
		public override Guid? DesktopServerId => _PatientClient?.GetClientId();

		public Bed GetBedById(Guid bedId)
		{
			return Beds?.FirstOrDefault(b => b.BedId == bedId);
		}

		/// <summary>
		/// Completes when the state is (or next becomes) ready.
		/// </summary>
		public System.Threading.Tasks.Task GettingReadyTask
		{
			get
			{
				var ready = new System.Threading.Tasks.TaskCompletionSource<bool>();
				Action onReady = null;
				onReady = () => { Ready -= onReady; ready.TrySetResult(true); };
				Ready += onReady;
				if (IsReady)
					onReady();
				return ready.Task;
			}
		}

		internal void FinalizeRecordingExams()
		{
			((IPatientData)_PatientClient).CheckUpdateRecordingExams();
		}

		protected override LoginViewModel _CreateLoginViewModel()
		{
			return new AcquireLoginViewModel(this, _PatientData);
		}

		/// <summary>
		/// Guid.Empty until an exam id is reported; it is still sent on every successful connect.
		/// </summary>
		private Guid _recordingExamId = Guid.Empty;

		public void NotifyRecordingExamId(Guid examId)
		{
			_recordingExamId = examId;
		}

		/// <summary>
		/// A reconnect creates a new server session, so the last recording exam id is pushed again;
		/// otherwise the server would lose track of the exam being recorded.
		/// </summary>
		protected override bool _ConnectToPatientClient(int? timeoutSecs = null)
		{
			if (base._ConnectToPatientClient(timeoutSecs))
			{
				_PatientClient.NotifyRecordingExamId(_recordingExamId);
				return true;
			}
			return false;
		}

		public override bool IsAquireApplication => true;

		#endregion ----

	}
}
