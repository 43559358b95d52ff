using System;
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
