/*
 * Exposes the patient, visit and exam details, channel count, duration and video flag of a
 * recording that is opened from a path and later closed.
 */
using System;
using System.Runtime.InteropServices;

namespace ralvaTra.Patient.Extensions
{
	[ComVisible(false)]
	public interface IExamInfoProvider
	{
		PatientInfo Patient { get; }
		VisitInfo Visit { get; }
		ExamInfo Exam { get; }

		int ChannelCount { get; }
		TimeSpan Duration { get; }

		bool HasVideo { get; }

		bool Open(string path);
		string FileName { get; }
		string[] FileList { get; }
		void Close();
	}
}
