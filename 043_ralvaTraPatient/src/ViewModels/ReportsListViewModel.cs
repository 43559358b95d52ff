/*
 * Shows and manages the report results of a visit or exam and offers commands to import an outside
 * document as a report or to create a new one. Setting Visit, refresh events, refresh hints and
 * Refresh all lead to _FetchReports, which clears the list and appends results from the patient
 * data source on the dispatcher. Creating a report has the data source start generation and return
 * an id, then a background thread opens that report through the report view service while the list
 * is fetched again. Report types live in the shared State and are loaded by the constructor; both
 * the create command and the ReportTypes property read them from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Threading;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Reports;
using ralvaTra.Patient.ViewModels.Reports;

using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.ViewModels
{
    public class ReportsListViewModel : ReportsListViewModelBase
    {

        public Command ImportCommand { get; set; }
        public Command CreateReportCommand { get; set; }
        /// <summary>
        /// This class only adds to this list, through AddReportResultViewModel, so it holds every
        /// result view model opened from this list.
        /// </summary>
        public List<ReportResultViewModel> vReportResultViewModel { get; set; }




        /// <summary>
        /// Both commands are wired to private check and run methods. Report types are loaded only
        /// when State.IsAcquire is set. A failed load is logged and leaves State.ReportTypes as it
        /// was, so a null value there makes _CanCreateReport return false.
        /// </summary>
        public ReportsListViewModel(IPatientData source, PatientStateManager state)
            : base(source, state)
        {
            ImportCommand = new Command(new Command.OnCanExecuteDelegate(CanImport),
                                 new Command.OnExecuteDelegate(ExecuteImport));

            CreateReportCommand = new Command(new Command.OnCanExecuteDelegate(_CanCreateReport),
                                new Command.OnExecuteDelegate(_ExecuteCreateReport));

            vReportResultViewModel = new List<ReportResultViewModel>();

            if (State.IsAcquire)
            {
                try
                {
                    using (new WaitCursor("Waiting for reportTypes"))
                    {
                        State.ReportTypes = source.GetReportTypes();
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
        }

        protected override void _RefreshReportList(Object sender, EventArgs e)
        {
            _FetchReports();
        }

        /// <summary>
        /// Delete access is taken from the Visit when one is set, and otherwise from the current
        /// user's access to the Exam. With neither set, opening is refused. HasFlag needs every bit
        /// of Delete, and the base check must pass as well.
        /// </summary>
        protected override bool _CanOpen()
        {
            bool hasAccess = false;

            if (Visit != null)
                hasAccess = Visit.AccessLevel.HasFlag(AccessLevel.Delete);
            else if (Exam != null)
                hasAccess = Exam.CurrentUserAccessLevel.HasFlag(AccessLevel.Delete);
            else
                return false;

            return (hasAccess && base._CanOpen());
        }

        #region PublicProperties

        Visit _visit;
        /// <summary>
        /// A null value leaves IsReadOnly and IsAnonymous at their previous values. ShowReportTab
        /// is raised too because it depends on Visit. Reports are fetched again on every set.
        /// </summary>
        public Visit Visit
        {
            get
            {
                return _visit;
            }

            set
            {
                _visit = value;

                if (value != null)
                {
                    IsReadOnly = value.ReadOnly;
                    IsAnonymous = value.Anonymous;
                }

                _SendPropertyChanged("Visit");
                _SendPropertyChanged("ShowReportTab");


                _FetchReports();
            }
        }




        public bool ShowReportTab
        {
            get
            {
                return Visit != null;
            }
        }

        /// <summary>
        /// Nothing runs while State is null or the acquire application is active. Otherwise the
        /// work is queued on the dispatcher with overrideIsAquire set.
        /// </summary>
        protected override void _FetchReports()
        {
            if (State == null || State.IsAquireApplication)
                return;

            _DispatcherBeginInvoke(new Action(() =>
           {
               try
               {
                   _ClearReports();

                   // A Visit whose Exams is null is treated like no Visit, so results come from
                   // Exam alone. If there is no Exam either, the list stays cleared.
                   if (Visit == null || Visit.Exams == null)
                   {
                       if (Exam != null)
                           _AppendReports(this._PatientDataSource.GetReportResults(Exam.ExamId));

                       return;
                   }

                   _AppendReports(this._PatientDataSource.GetReportResultsVisit(Visit.VisitId));
               }
               catch (Exception exception)
               {
                   // On a fetch error the list is set to null, which leaves the selection
                   // unchanged.
                   ReportResults = null;

                   _logger.Error(exception);
               }
           }), overrideIsAquire: true);
        }



        ReportResultView[] _reportResults;
        /// <summary>
        /// Assigning the same array reference returns early and raises no notification.
        /// </summary>
        public ReportResultView[] ReportResults
        {
            get
            {
                return _reportResults;
            }

            set
            {
                if (_reportResults == value)
                    return;

                _reportResults = value;

                if (_reportResults != null)
                {
                    // With nothing selected, the first result is chosen, which is null for an
                    // empty array. Otherwise the result with the same ReportResultId is selected
                    // again. For example, if result A is selected and the new array lacks A, the
                    // selection becomes null.
                    if (SelectedReportResult == null)
                        SelectedReportResult = _reportResults.FirstOrDefault();

                    else
                        SelectedReportResult = _reportResults.FirstOrDefault(u => u.ReportResultId == SelectedReportResult.ReportResultId);
                }


                _SendPropertyChanged("ReportResults");

            }
        }

        #endregion


        /// <summary>
        /// Word must be installed before the add-report dialog is shown. The dialog's view model
        /// reaches this list through WrapReport. Errors are logged and stored in State.Error.
        /// </summary>
        private void _ExecuteCreateReport()
        {
            try
            {
                if (!ReportHelper.IsWordInstalled())
                {
                    IMessageBoxService messageService = _GetService<IMessageBoxService>();
                    messageService.ShowWarningMessage(_LoadString("WordNotInstalled"), _LoadString("CantCreateWordReport"), null);
                    return;
                }

                IDialogService dialogService = _GetService<IDialogService>();

                const string dialog = "ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.AddReportDialogContent";
                const string assembly = "ralvaTra.Patient.Controls";

                WrapReport wrapReportViewModel = new WrapReport(this);
                AddReportViewModel viewModel = new AddReportViewModel(_PatientDataSource, State, wrapReportViewModel);
                object result = dialogService.ShowTransparentDialog(dialog, assembly, viewModel, 0.9);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                State.Error = e;
            }
        }

        /// <summary>
        /// All four checks must pass. HasFlag on the combined value needs both Anonymize and Read,
        /// so a user with Read alone gets false. Any exception counts as false.
        /// </summary>
        private bool _CanCreateReport()
        {
            try
            {
                if (Exam == null || State.ReportTypes == null)
                    return false;

                if (!Exam.CurrentUserAccessLevel.HasFlag(AccessLevel.Anonymize | AccessLevel.Read))
                    return false;

                if (State.ReportTypes.Length <= 0)
                    return false;

                if (!_CanSystemImportReportFile())
                    return false;

                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

 
        /// <summary>
        /// Both the create and import commands rely on this check, and it blocks them during
        /// bedside acquisition.
        /// </summary>
        private bool _CanSystemImportReportFile()
        {
            if (State.IsBedsideAcquisition)
                return false;

            return true;
        }
        /// <summary>
        /// Import also needs a current Exam and a list that is not read-only.
        /// </summary>
        public bool CanImport()
        {
            if (_CanSystemImportReportFile() == false)
                return false;

            if (Exam is null || IsReadOnly)
                return false;

            return true;
        }

        /// <summary>
        /// One file of any type is chosen. It is stored as an external report result on the current
        /// Exam, with its contents uploaded separately.
        /// </summary>
        public void ExecuteImport()
        {
            try
            {
                IFileDialogService fdt = ServiceContainer.Current.GetService<IFileDialogService>();
                string filter = "Any Document (*.*)|*.*";

                const bool multiSelect = false;
                string[] fileNames = fdt.ShowOpenFileDialog(filter, "*", multiSelect, "*.*", string.Empty);

                // An empty selection returns before anything is read or stored.
                if (fileNames.Count() == 0)
                    return;

                using (new WaitCursor(false))
                {
                    FileInfo fi = new FileInfo(fileNames[0]);

                    var ralvaTraUser = State.LoginViewModel.LoggedInUser;

                    // The new result gets a fresh id and the file's name. It takes the external
                    // report type id, an empty template, the logged-in user as creator, and local
                    // time for both timestamps.
                    ReportResult result = new ReportResult();
                    result.ReportResultId = Guid.NewGuid();
                    result.ReportName = fi.Name;
                    result.ExternalPath = "";
                    result.ReportTypeId = ReportHelper.ExternarReportTypeId;
                    result.ExamId = Exam.ExamId;
                    result.CreationDate = DateTime.Now;
                    result.Template = new byte[0];
                    result.CreatedBy = ralvaTraUser.UserId;
                    result.LastChanged = DateTime.Now;

                    using (FileStream fs = File.OpenRead(fileNames[0]))
                    {
                        fs.Seek(0, SeekOrigin.Begin);

                        // The limit is 10,000,000 bytes. A 12,000,000-byte file shows an error and
                        // returns before anything is inserted or uploaded.
                        if (fs.Length > 10000000)
                        {
                            IMessageBoxService messageService = _GetService<IMessageBoxService>();
                            messageService.ShowErrorMessage(_LoadString("ReportAttachementCaptionString"),
                                                            _LoadString("ReportAttachementToLargeString"), null);
                            return;
                        }


                        // Because of the limit above, the length always fits the int cast.
                        byte[] myFile = new byte[fs.Length];
                        fs.Read(myFile, 0, (int)fs.Length);
                        fs.Close();

                        // The result is inserted first. The bytes are then uploaded under its
                        // ReportResultId along with the file's extension.
                        _PatientDataSource.InsertReportResult(result);
                        _PatientDataSource.UploadDocument(result.ReportResultId, myFile, fi.Extension);
                    }

                    // Raising the Exam hint reaches _RefreshProperty, which matches any Exam hint
                    // and fetches the list again.
                    State.LocalPropertyChanged(LocalServiceHint.Exam, Exam.ExamId);
                }
            }

            catch (Exception e)
            {
                _logger.Error(e);
                State.Error = e;
            }
        }

        /// <summary>
        /// Only types that are not external and not the type excluded by ReportHelper are listed.
        /// An empty State.ReportTypes gives null, not an empty array.
        /// </summary>
        public ReportType[] ReportTypes
        {
            get
            {
                if (State.ReportTypes.Count() > 0)
                    return State.ReportTypes.Where(u => u.IsExternal == false).Where(k => k.ReportTypeId != ReportHelper.ReportTypeNotToShow()).ToArray();

                return null;
            }
        }

        /// <summary>
        /// A given type with a non-empty id is used, but the predefined type is swapped for its
        /// native variant when Word is missing. Without such a type, the first non-external type is
        /// used.
        /// </summary>
        private void _CreateNewReport(ReportType type, string name)
        {
            try
            {
                Guid reportResultId;
                ReportType reportType;
                if (type != null && type.ReportTypeId != Guid.Empty)
                {
                    if (type.Name == ReportHelper.PredefinedReportTypeName && ReportHelper.IsWordInstalled() == false)
                        type = State.ReportTypes.FirstOrDefault(u => u.ReportTypeId == ReportHelper.PredefinedReportTypeNativeId);

                    reportType = type;
                }
                else
                    reportType = State.ReportTypes.FirstOrDefault(u => !u.IsExternal);

                // A Word-only type without Word installed shows an error and returns before any
                // generation starts.
                if (reportType.IsWordOnly.GetValueOrDefault(false) && !ReportHelper.IsWordInstalled())
                {
                    IMessageBoxService messageService = _GetService<IMessageBoxService>();
                    messageService.ShowErrorMessage(_LoadString("MSWord2010HeaderString"),
                                                    _LoadString("MSWord2010ONlyString"),
                                                    null);
                    return;
                }

                // The data source starts generation and returns the new result id through the out
                // parameter.
                this._PatientDataSource.StartNewReportGeneration(reportType.ReportTypeId, Exam.ExamId, name, 0, out reportResultId);

                // Building runs on its own named thread with the boxed id, while the list is
                // fetched again on this thread.
                var thread = new Thread(_GenerateReport) { Name = "Building report thread" };
                thread.Start(reportResultId);
                
                this._FetchReports();
                
            }
            catch (Exception e)
            {
                _logger.Error(e);
                State.Error = e;
            }
        }

        /// <summary>
        /// The argument must be the boxed Guid passed by _CreateNewReport. When no report view
        /// service is registered, nothing is opened and no error is raised.
        /// </summary>
        private void _GenerateReport(object reportResultId)
        {
            try
            {
                using (new WaitCursor(true))
                {
                    Guid theReportResultId = (Guid)reportResultId;

                    // A WordOnly result type is treated as a Word report. Word is checked again here
                    // for the type the data source actually recorded.
                    bool isWordReport = this._PatientDataSource.GetReportResultType(theReportResultId) == (byte)ReportResultType.WordOnly;

                    if (isWordReport && !ReportHelper.IsWordInstalled())
                    {
                        IMessageBoxService messageService = _GetService<IMessageBoxService>();
                        messageService.ShowErrorMessage(_LoadString("MSWord2010HeaderString"),
                                                        _LoadString("MSWord2010ONlyString"),
                                                        null);
                        return;
                    }

                    var reportViewService = ServiceContainer.Current.GetService<IReportViewService>();
                    if (reportViewService != null)
                        reportViewService.New(theReportResultId, this, isWordReport);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                State.Error = e;
            }
        }

        public void RefreshReportTypes()
        {
            this._StaticDataRefreshed(RefreshHint.ReportTypes);
        }

        /// <summary>
        /// Only an exact Users hint clears Exam, and it does not fetch by itself.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            if (hint == RefreshHint.Users)
                Exam = null;

            // Types and reports are refreshed when the hint carries ReportTypes, which All and
            // RefreshReportTypes both do.
            if ((hint & RefreshHint.ReportTypes) == RefreshHint.ReportTypes)
            {
                _SendPropertyChanged("ReportTypes");
                _FetchReports();
                return;
            }
        }

        /// <summary>
        /// Any Exam hint refreshes whatever its id. A Report hint refreshes only when its id equals
        /// the current Exam's ExamId. The base handler runs in both cases.
        /// </summary>
        protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)
        {
            if ((hint & LocalServiceHint.Exam) == LocalServiceHint.Exam ||
                ((hint & LocalServiceHint.Report) == LocalServiceHint.Report && Exam != null && Exam.ExamId == uniqueId))
            {
                Refresh();
            }

            base._RefreshProperty(hint, uniqueId);
        }

        public void Refresh()
        {
            _FetchReports();
        }


        /// <summary>
        /// The same checks that enable the create command guard this entry point.
        /// </summary>
        public void AddReport(ReportType type, string name)
        {
            if (_CanCreateReport())
                _CreateNewReport(type, name);
        }


        /// <summary>
        /// The list keeps the result view models it opened.
        /// </summary>
        public override ReportResultViewModel AddReportResultViewModel()
        {
            var model = base.AddReportResultViewModel();
            vReportResultViewModel.Add(model);
            return model;
        }

        /// <summary>
        /// A failed delete is stored in State.Error but not logged. The list is not fetched here.
        /// </summary>
        public void ExecuteDelete(Guid reportResultId)
        {
            try
            {
                this._PatientDataSource.DeleteReportResult(reportResultId);
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }



        /// <summary>
        /// All instances of this class share one log4net logger.
        /// </summary>
        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ReportsListViewModel));
    }
}
