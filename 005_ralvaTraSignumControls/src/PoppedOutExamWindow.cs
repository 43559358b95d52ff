using System.ComponentModel;
using System.Windows;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls
{
    /// <summary>
    /// Window an exam tab is popped out into; closing it closes the exam, unless the exam's close
    /// method refuses (e.g. the user cancels on pending changes).
    /// </summary>
    public class PoppedOutExamWindow : Window
    {
        private readonly ExamContainerService.CloseExamDelegate _closeExam;

        public PoppedOutExamWindow(ExamContainerService.CloseExamDelegate closeExam)
        {
            _closeExam = closeExam;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !_closeExam(true);
            base.OnClosing(e);
        }
    }
}
