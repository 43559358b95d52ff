/*
 * Immutable event data for a task update: localizable title and message, status, task and exam
 * ids, task type and a server task-type GUID, all set once by the constructor.
 */
using System;
using ralvaTra.Branding;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Event argument for data streamer notification events
	/// </summary>
	public class NewInfoEventArgs : EventArgs
	{
		public ILocalizable Title { get; private set; }

		public ILocalizable Message { get; private set; }

		public TaskStatus TaskStatus { get; private set; }

		public Guid TaskId { get; private set; }

		public Guid ExamId { get; private set; }

		public TaskType TaskType { get; private set; }

		public Guid ServerTaskTypeId { get; private set; }

		/// <summary>
		/// Arguments are stored as given without null checks, so Title or Message may be null.
		/// </summary>
		public NewInfoEventArgs(ILocalizable title, ILocalizable message, TaskStatus status, Guid taskId, Guid examId,
			TaskType taskType, Guid serverTaskTypeId)
		{
			Title = title;
			Message = message;
			TaskStatus = status;
			TaskId = taskId;
			ServerTaskTypeId = serverTaskTypeId;
			ExamId = examId;
			TaskType = taskType;
		}
	}
}
