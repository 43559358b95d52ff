using System;
using ralvaTra.Patient.Client.Logics;

namespace ralvaTra.Patient.Desktop.Logics
{
    /// <summary>
    /// Export of an exam the workstation fetches from the server it is joined with: the export task
    /// is awaited and the file downloaded as for any client.
    /// </summary>
    public class DesktopExamExport : ExamExport
    {
        public DesktopExamExport(ClientLogics clientLogics, Guid examId, Guid taskId, string source, string destination, bool unzip)
            : base(clientLogics, examId, taskId, source, destination, unzip)
        {
        }
    }
}
