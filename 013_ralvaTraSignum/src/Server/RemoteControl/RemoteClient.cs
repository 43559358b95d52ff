using System;
using System.Collections.Generic;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Server.RemoteControl
{
	/// <summary>
	/// Recorder-service session of a remote client of an exam: it joins the exam's
	/// RemoteControllerLogics on creation and leaves on dispose; commands go both ways through
	/// PushAndPull. Recording operations belong to the recorder itself and are not offered here.
	/// </summary>
	public class RemoteClient : ARemoteControl, IRecorderServer
	{
		private RemoteClientType _remoteClientType = RemoteClientType.SignumClient;

		public RemoteClient(RemoteControllerLogics logics, Guid accessCode)
			: this(logics, accessCode, true)
		{
		}

		protected RemoteClient(RemoteControllerLogics logics, Guid accessCode, bool joinAsClient)
			: base(logics, accessCode)
		{
			if (joinAsClient)
				logics.AddClient(accessCode, this);
		}

		/// <summary>A client reconnecting with the same access code replaces its old session.</summary>
		public Guid ClientIdentifier { get { return _accessCode; } }

		public override bool IsClient()
		{
			return true;
		}

		public void SetRemoteClientType(RemoteClientType remoteClientType)
		{
			_remoteClientType = remoteClientType;
		}

		public RemoteClientType GetRemoteClientTypes()
		{
			return _remoteClientType;
		}

		public void StartNewExam(PatientInfo patient, VisitInfo visit, ExamInfo exam) { throw new NotSupportedException(); }

		public void StartNewExamWithAccess(PatientInfo patient, VisitInfo visit, ExamInfo exam, string access = null) { throw new NotSupportedException(); }

		public void StopAll(bool continueAmbulatoryRecording) { throw new NotSupportedException(); }

		public bool IsExam() { return false; }

		public byte[] GetInfo(Guid infoType) { return null; }

		public bool IsAmplifier() { return false; }

		public void SetPacket(byte[] info) { throw new NotSupportedException(); }

		public byte[] GetData() { return null; }

		public IEnumerable<Guid> GetRequiredPacketIds() { return new Guid[0]; }

		public override void Dispose()
		{
			_logics?.RemoveClient(this);
			base.Dispose();
		}
	}

	/// <summary>
	/// Session of the controlling side of an exam: it becomes the exam's controller on creation;
	/// on dispose the clients are told the controller left.
	/// </summary>
	public class RemoteController : RemoteClient
	{
		public RemoteController(RemoteControllerLogics logics, Guid accessCode)
			: base(logics, accessCode, false)
		{
			logics.SetController(this);
		}

		public override bool IsClient()
		{
			return false;
		}

		public override void Dispose()
		{
			if (_logics != null && _logics.IsMyController(this))
				_logics.NotifyControllerDisconnect();
			_logics = null;
			base.Dispose();
		}
	}
}
