using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Callbacks of the local patient service (<see cref="ILocalPatientAppInfo"/>) to the
	/// applications that subscribed to it.
	/// </summary>
	public interface ILocalServiceCallback
	{
		[OperationContract]
		void LoginPropertyChanged(string name);

		/// <summary>
		/// Tells what changed (hint) and for which item (uniqueId, Guid.Empty when none).
		/// </summary>
		[OperationContract]
		void LocalPropertyChanged(LocalServiceHint hint, Guid uniqueId);

		[OperationContract]
		void Ping();

		[OperationContract]
		void UpdateTasks(TaskInfo[] tasks);

		[OperationContract]
		void HideTasks(Guid[] taskIds);

		[OperationContract]
		Task ShowBalloonMessageAsync(BalloonMessage info);

		[OperationContract]
		void RemoteLoginFault(int faultType, string message);

		/// <summary>
		/// Returns true when the client handled the fault.
		/// </summary>
		[OperationContract]
		bool ReportServiceFault(ServiceFaultType faultType);
	}

	/// <summary>
	/// What a <see cref="ILocalServiceCallback.LocalPropertyChanged"/> notification is about.
	/// </summary>
	public enum LocalServiceHint
	{
		ArchiveReader,
		BedType,
		ChangeWorkflow,
		Create,
		CurrentExamStateChanged,
		DataInserted,
		DataUpdated,
		DeleteExam,
		DeleteUserGroup,
		DictationInfoUpdated,
		DocumentsPnoChanged,
		Exam,
		ExamAdded,
		ExamDelete,
		ExamDeleted,
		ExamImages,
		ExamInfo,
		ExamNew,
		ExamProperties,
		ExamRemoteControlStateChanged,
		ExamUpdated,
		ExamWorkflowChanged,
		ExamWorkflowStateChanged,
		ExamsTab,
		FileChanged,
		Import,
		InsertBed,
		InsertExam,
		InsertExamType,
		InsertUserGroup,
		MODIFY_VISIT,
		ModalityScheduler,
		MoveExam,
		NavigateToNewVisitView,
		NavigateToPatientSearch,
		NewExamAvailable,
		NewFileStreamAdded,
		NewPatientAvailable,
		NewVisitAvailable,
		NewWorkflowState,
		RefreshExam,
		RefreshExamList,
		RefreshPatientExam,
		RefreshPatientList,
		RefreshVisitData,
		Report,
		ScheduleExam,
		ServerService,
		SignumData,
		TaskIsFinished,
		Update,
		UpdateBed,
		UpdateExam,
		UpdateExamType,
		UpdateUser,
		UpdateUserGroup,
		UpdatedExamAvailable,
		Visit,
		VisitChanged,
		WorkflowState,
	}

	public enum ServiceFaultType
	{
		CriticalSyncError
	}

	/// <summary>
	/// Progress of one server task, as pushed to the clients.
	/// </summary>
	[DataContract]
	public class TaskInfo
	{
		[DataMember]
		public Guid ExamId { get; set; }

		[DataMember]
		public double Progress { get; set; }
	}
}
