using System;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Print preview of the review: it prints the page shown in the reader, and announces each
    /// page it renders through PageRendered (the print event display follows it, not the pager).
    /// </summary>
    public class PrintMainViewModel : SignumViewModelBase
    {
        public PrintMainViewModel(ReaderStateManager state, IPatientData patientData, PatientStateManager patientState)
            : base(state, patientData, patientState)
        {
        }

        public event EventHandler<PagerEventArgs> PageRendered;

        /// <summary>
        /// Takes the reader's current page as the page to print.
        /// </summary>
        public void StartPrintPreview()
        {
            var pager = State.PagerManager;
            PageRendered?.Invoke(this, new PagerEventArgs(pager.PageStart, pager.PageDuration));
        }

        public override void Dispose()
        {
            PageRendered = null;
            base.Dispose();
        }
    }
}
