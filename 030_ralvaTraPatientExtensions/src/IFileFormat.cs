using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ralvaTra.Patient.Extensions
{
	#region Interface Definitions

	[ComVisible(false)]
	public interface IFileFormat : IExamInfoProvider, INotifyPropertyChanged
	{
		/// <summary>
		/// Identifies the recorded exam that the file holds.
		/// </summary>
		Guid RecordedExamId { get; }

		// these methods are for the Reader
		void Import();

		FileImportStatus Status { get; }
		/// <summary>
		/// Reports import progress while Status changes; property changes are raised through
		/// INotifyPropertyChanged.
		/// </summary>
		double Progress { get; }

		double BitRate { get; }
		int MinPacketSize { get; set; }

		TimeSpan TransmissionTime { get; }

		// these methods are for the Recorder
		IRecorder Recorder { set; }
		TimeSpan DataFrameDuration { get; }
	}
	#endregion
}
