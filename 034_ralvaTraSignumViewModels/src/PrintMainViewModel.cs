using System;
using System.Printing;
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
        /// Raised when a print setting changed, so the preview is built again.
        /// </summary>
        public event EventHandler Refreshed;

        private DateTime _printStart;
        private PageOrientation _selectedOrientation = PageOrientation.Landscape;
        private Toolbox.Utils.Command _closePrintViewCommand;

        /// <summary>
        /// Takes the reader's current page as the page to print.
        /// </summary>
        public void StartPrintPreview()
        {
            var pager = State.PagerManager;
            _printStart = pager.PageStart;
            PageRendered?.Invoke(this, new PagerEventArgs(pager.PageStart, pager.PageDuration));
        }

        /// <summary>Page counter of the page being printed ("3/12").</summary>
        public PrintPageInfo PageInfo { get; } = new PrintPageInfo();

        public TimeSpan PageDuration
        {
            get { return State.PagerManager.PageDuration; }
        }

        public PageOrientation SelectedOrientation
        {
            get { return _selectedOrientation; }
            set
            {
                if (_selectedOrientation == value) return;
                _selectedOrientation = value;
                _SendPropertyChanged("SelectedOrientation");
                Refreshed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Leaves the print view for the trace view.</summary>
        public Toolbox.Utils.Command ClosePrintViewCommand
        {
            get { return _closePrintViewCommand ?? (_closePrintViewCommand = new Toolbox.Utils.Command(() => true, () => State.CurrentView = SignumView.Trace)); }
        }

        /// <summary>
        /// Shows the page that starts position (recorded time from the exam start) in the print.
        /// </summary>
        public void SeekToPosition(TimeSpan position)
        {
            PageRendered?.Invoke(this, new PagerEventArgs(State.Segments.RecordedSeconds2DateTime(position), PageDuration));
        }

        /// <summary>Shows the page the print was started from.</summary>
        public void PushData()
        {
            PageRendered?.Invoke(this, new PagerEventArgs(_printStart, PageDuration));
        }

        /// <summary>Resets the page counter once a preview is thrown away.</summary>
        public void Clear()
        {
            PageInfo.SetPagesInfo(0, 0);
        }

        public override void Dispose()
        {
            PageRendered = null;
            Refreshed = null;
            base.Dispose();
        }
    }
}

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Which page of how many is being printed.
    /// </summary>
    public class PrintPageInfo : Toolbox.Utils.NotifyPropertyChanged
    {
        public int CurrentPage { get; private set; }
        public int TotalPages { get; private set; }

        public void SetPagesInfo(int currentPage, int totalPages)
        {
            CurrentPage = currentPage;
            TotalPages = totalPages;
            _SendPropertyChanged("CurrentPage");
            _SendPropertyChanged("TotalPages");
        }
    }
}
