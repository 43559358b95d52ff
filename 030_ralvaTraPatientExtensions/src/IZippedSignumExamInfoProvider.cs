using System.Runtime.InteropServices;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// An exam info provider over a zipped exam (.ieegz), which also tells whether the archive
	/// came from an online import.
	/// </summary>
	[ComVisible(false)]
	public interface IZippedSignumExamInfoProvider : IExamInfoProvider
	{
		bool IsOnlineImportExam { get; }
	}
}
