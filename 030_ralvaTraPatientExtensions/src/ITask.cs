/*
 * Contract for a host-driven task on an exam. The host sets ids and parameters, then starts,
 * pauses or stops the task and reads its progress, status and error text.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Extensions
{
	public interface ITask
	{
		#region public API

		Guid? ExamId { set; }
		string Parameters { set; }
		void Start();
		void Resume();

		void Abort();
		bool CanAbort { get; }

		void Cancel();

		int Progress { get; }
		
		[ComVisible(false)]
		TaskStatus Status { get; }
		string ErrorMessage { get; }

		#endregion

		#region can be private

		void Pause(AutoResetEvent notify);
		void UnPause();
		bool SupressWorkMessage { get; }

		Guid TaskId { set; }
		Guid UserId { set; }
		Guid? AccessCode { set; }

		#endregion

		/// <summary>
		/// When this Func event has several subscribers, raising it returns only the last handler's
		/// service.
		/// </summary>
		event Func<IPatientServiceInfo> GetPatientService;
	}
}
