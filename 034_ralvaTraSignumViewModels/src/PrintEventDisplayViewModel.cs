/*
 * Event display used for printing. It detaches from the pager and player events used by
 * EventDisplayViewModel and instead refreshes its visible events each time the print view model
 * renders a page.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using System;

namespace ralvaTra.Signum.ViewModels
{
    public class PrintEventDisplayViewModel : EventDisplayViewModel
    {
        private PrintMainViewModel _print;

        public PrintEventDisplayViewModel(SignumStateManager state, IPatientData patientData, PatientStateManager patientState, IDisplayBase display, PrintMainViewModel print) : base(state, patientData, patientState)
        {
            // Detached before subscribing to the print source, so a page rendered by the pager
            // does not also refresh this display.
            this._PagerManager.PageRendered -= _PagerManagerPageRendered;
            this.State.PlayerManager.PlayerStopped -= this._PlayerManagerPlayerStopped;

            this._print = print;
            this._print.PageRendered += this._PagerManagerPageRendered;
        }

        protected override void _PagerManagerPageRendered(object sender, PagerEventArgs e)
        {
            try
            {
                // The window runs from the page start to the start plus the duration. For a start
                // of 60 and a duration of 30, events between 60 and 90 are refreshed. Errors go to
                // State.Error.
                this._RefreshVisibleEvents(e.PageStart, e.PageStart + e.PageDuration);
            }
            catch (Exception exc)
            {
                this.State.Error = exc;
            }
        }
    }
}
