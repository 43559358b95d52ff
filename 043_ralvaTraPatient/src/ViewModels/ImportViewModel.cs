/*
 * Imports a recorded exam file: it builds the file-dialog filter, offers the exam types that fit
 * the chosen file, previews the file, matches or creates the patient, and then registers the exam
 * and hands its data to the state manager. Setting SelectedExamType, which the AvailableExamTypes
 * getter can do by itself, runs _OpenPreview. That step opens the file into _examInfo, finds or
 * builds ExamToImport and resolves a patient. CanImport then gates ExecuteImport, which checks
 * disk space, lets _SetupImport insert or update the exam and move its workflow state, and passes
 * an ExamDataImportInfo to State. ExamToImport lives in the ImportExamViewModel that is shared
 * with the patient view model, _updateProperties gathers changed exam field names between preview
 * and import, and _Clear resets all of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Reports;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels
{
    /// <exclude />
    public class ImportViewModel : ImportViewModelBase
    {
        /// <summary>
        /// Splits the dialog filter into alternating description and pattern parts. Filter joins
        /// with it and GetSelectedFileFormat splits on it, so both must use the same character.
        /// </summary>
        private const char Separator = '|';

        /// <summary>
        /// The opened import file. Only _OpenPreview assigns it, so CanPlayVideo, _CheckDiskSpace,
        /// _SetupImport and GetImportedFiles all depend on a preview having run first.
        /// </summary>
        protected ImportExamFile _examInfo;
        /// <summary>
        /// Set to File in _ExecuteImport just before the _ShouldContinue hook. Whatever value it
        /// holds afterwards decides between a file import and a transfer to the server.
        /// </summary>
        protected TransferMethod _transferMethod;
        private int _importUnitsCost;
        private bool _isImportUnitsCostVisible = false;
        private bool _assignPatientEnabled;
        private ExamType _selectedExamType;
        private Site _selectedSite;
        /// <summary>
        /// Set by _OpenPreview or _SetupImport when no matching exam exists on the data source. The
        /// finally block of _ExecuteImport resets it after every attempt.
        /// </summary>
        private bool _newExam = false;
        /// <summary>
        /// Set when an existing exam accepts FENVEZA data. Like _newExam, it is reset in the
        /// finally block of _ExecuteImport.
        /// </summary>
        protected bool _importFENVEZAOnly = false;
        private bool _siteUIVisible;

        public ImportPatientViewModel ImportPatientViewModel { get; set; }
        public ImportExamViewModel ImportExamViewModel { get; set; }
        public Command ReAssignPatientCommand { get; private set; }
        /// <summary>
        /// Names of exam fields changed during preview and setup. _SetupImport sends them through
        /// UpdateExamProperties, and only _Clear empties the list.
        /// </summary>
        private List<string> _updateProperties = new List<string>();

        public ImportViewModel(IPatientData source, PatientStateManager state)
            : base(source, state)
        {
            // _GetPatientViewModel also creates ImportExamViewModel, so this call must come before
            // anything that reads the exam view model or subscribes to patient changes.
            ImportPatientViewModel = _GetPatientViewModel();
            ImportPatientViewModel.Patient = null;
            ImportPatientViewModel.PropertyChanged += _ImportPatientViewModelPropertyChanged;
            AssignPatientEnabled = false;
            // The command is enabled only while patient assignment is off and an exam is loaded.
            // Running it clears the patient view model and turns assignment back on.
            ReAssignPatientCommand = new Command(_CanReassign, _ExecuteReassign);
        }

        /// <summary>
        /// Creates the exam view model and shares it with the new patient view model. CanImport,
        /// _CanReassign and other members read ImportExamViewModel without a null check, so an
        /// override has to set it as well.
        /// </summary>
        protected virtual ImportPatientViewModel _GetPatientViewModel()
        {
            ImportExamViewModel = new ImportExamViewModel(_PatientDataSource, State);
            return new ImportPatientViewModel(_PatientDataSource, State, this.ImportExamViewModel);
        }

        private bool _CanReassign()
        {
            return !AssignPatientEnabled &&
                   ImportExamViewModel.Exam != null;
        }

        private void _ExecuteReassign()
        {
            ImportPatientViewModel.ExecuteClear();
            AssignPatientEnabled = true;
        }

        /// <summary>
        /// Setting a positive cost shows the cost display, and zero or a negative value hides it.
        /// For example, _Clear sets 0 and the display disappears.
        /// </summary>
        public int ImportUnitsCost
        {
            get { return _importUnitsCost; }
            set
            {
                _importUnitsCost = value;
                _SendPropertyChanged("ImportUnitsCost");
                if (value > 0)
                {
                    IsImportUnitsCostVisible = true;
                }
                else
                {
                    IsImportUnitsCostVisible = false;
                }
            }
        }

        public bool IsImportUnitsCostVisible
        {
            get { return _isImportUnitsCostVisible; }
            set
            {
                _isImportUnitsCostVisible = value;
                _SendPropertyChanged("IsImportUnitsCostVisible");
            }
        }

        public bool AssignPatientEnabled
        {
            get { return _assignPatientEnabled; }
            set
            {
                _assignPatientEnabled = value;
                _SendPropertyChanged("AssignPatientEnabled");
            }
        }

        /// <summary>
        /// Any non-null exam type starts a full preview through _OpenPreview, even when the same
        /// type is assigned again. Setting null only raises the change notification.
        /// </summary>
        public ExamType SelectedExamType
        {
            get { return _selectedExamType; }
            set
            {
                _selectedExamType = value;
                _SendPropertyChanged("SelectedExamType");
                if (SelectedExamType != null)
                {
                    _OpenPreview();
                }
            }
        }

        /// <summary>
        /// Reads _examInfo directly, so it can only be used after a preview has opened the file.
        /// </summary>
        public bool CanPlayVideo { get { return _examInfo.CanPlayVideo; } }

        /// <summary>
        /// Returns the import path's extension with its leading dot and original casing, such as
        /// ".EDF" for "rec.EDF". Callers therefore compare it with OrdinalIgnoreCase.
        /// </summary>
        private string _GetServerSupportedExtension()
        {
            return Path.GetExtension(ImportPath);
        }

        /// <summary>
        /// Yields no types when the user is logged out or the path is unset or missing on disk. The
        /// getter has a side effect: if the current selection is not in the result, it assigns the
        /// first result, and that triggers _OpenPreview.
        /// </summary>
        public ExamType[] AvailableExamTypes
        {
            get
            {
                if (!State.LoginViewModel.IsLoggedIn || ImportPath == null || !File.Exists(ImportPath))
                {
                    return new ExamType[] { };
                }

                List<FileFormat> fileFormats = new List<FileFormat>();

                var selectedFileFormat = GetSelectedFileFormat();

                IEnumerable<FileFormat> formatsForFilter;
                // A Nihon Kohden format picked in the dialog restricts matching to that one
                // format, because the file's extension alone is not used to decide in that case.
                if (selectedFileFormat != null && selectedFileFormat.FileFormatId == FixedFileformats.NihonKohden)
                {
                    formatsForFilter = new List<FileFormat> { selectedFileFormat };
                }
                else
                {
                    var ext = _GetServerSupportedExtension();
                    // Otherwise every known format whose extension equals the file's extension,
                    // ignoring case, is considered.
                    formatsForFilter = State.FileFormats.Where(f => f.FileExtension.Equals(ext, StringComparison.OrdinalIgnoreCase));
                }

                if (formatsForFilter.Count() > 0)
                {
                    fileFormats = formatsForFilter.ToList();
                }

                // Keyed by ExamTypeId, so an exam type reachable through several formats or
                // modalities is listed only once.
                Dictionary<Guid,ExamType> examTypes = new Dictionary<Guid, ExamType>();
                foreach (var format in fileFormats)
                {
                    // Finds the modalities that list this format, then keeps the enabled exam
                    // types belonging to any of those modalities.
                    var modalitiesForFormat = State.Modalities.Where(m => m.FileFormats.Select(f => f.FileFormatId).Contains(format.FileFormatId));
                    foreach (var examType in State.EnabledExamTypes.Where(e => modalitiesForFormat.Select(m => m.ModalityId).Contains(e.ModalityId)))
                    {
                        if (!examTypes.ContainsKey(examType.ExamTypeId))
                        {
                            // A format contributes exam types only when both its assembly name and
                            // class name are non-blank. Formats lacking either add nothing.
                            if (format.IFileFormatAssemblyName != null && format.IFileFormatAssemblyName.Trim().Length > 0 && format.IFileFormatClassName != null && format.IFileFormatClassName.Trim().Length > 0)
                            {
                                examTypes.Add(examType.ExamTypeId, examType);
                            }
                        }
                    }
                }

                var result = examTypes.Values.ToArray();

                if (result.Length > 0)
                {
                    if (SelectedExamType == null || !result.Contains(SelectedExamType))
                    {
                        SelectedExamType = result.First();
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// When the selected patient changes, the exam's visit id follows the patient's selected
        /// visit, becoming Guid.Empty when there is none. SelectedImportPatient is raised even when
        /// the patient was cleared.
        /// </summary>
        protected virtual void _ImportPatientViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedPatient")
            {
                if (ImportPatientViewModel.SelectedPatient != null)
                { 
                using (WaitCursor cur = new WaitCursor())
                {
                    if (ImportPatientViewModel.SelectedPatientVisit == null)
                    {
                        ExamToImport.VisitId = Guid.Empty;
                    }
                    else if (ExamToImport.VisitId != ImportPatientViewModel.SelectedPatientVisit.VisitId)
                    {
                        ExamToImport.VisitId = ImportPatientViewModel.SelectedPatientVisit.VisitId;
                    }
                    ImportExamViewModel.Visit = ImportPatientViewModel.SelectedPatientVisit;
                    // Announces the visit id to other listeners after the exam view model has its
                    // visit.
                    State.LocalPropertyChanged(LocalServiceHint.Visit, ExamToImport.VisitId);
                }
                }
                _SendPropertyChanged("SelectedImportPatient");
            }
        }

        /// <summary>
        /// Builds file dialog pairs of description and pattern joined by Separator. The first pair
        /// holds every FENVEZA pattern plus *.edf. Next comes one pair per readable format with a
        /// data-access assembly, then StratusFENVEZA for .keeg if no entry contains that extension.
        /// </summary>
        public override string Filter
        {
            get
            {
                string result = string.Empty;

                var kFENVEZA = FixedFileformats.FenmerioFENVEZAFormats;
                var kFENVEZAZipFormats = FixedFileformats.FenmerioFENVEZAZipFormats;

                // Prefixes each FENVEZA extension with "*" and joins them with semicolons. For
                // example, extensions .x and .y become "*.x;*.y".
                var kFENVEZAFilter = string.Join(";", kFENVEZA.Concat(kFENVEZAZipFormats).Select(x => "*" + x));

                kFENVEZAFilter += ";*.edf";

                // The combined pattern appears twice, once inside the description's parentheses
                // and once as the pattern, and the pair ends with a Separator so later pairs
                // append directly.
                var keegFormat = string.Format("FENVEZA Formats({0}){1}{2}{3}", kFENVEZAFilter, Separator, kFENVEZAFilter, Separator);
                List<string> filteredFileFormats = new List<string>();
                // Only formats that can be read are offered, taken from every modality's list of
                // formats.
                foreach (FileFormat iFormat in State.Modalities.SelectMany(m => m.FileFormats).Where(f => f.CanRead))
                {
                    // The de-duplication key is the lowercase extension plus the lowercase name,
                    // so a format shared by several modalities adds one pair.
                    string filteredFileFormatItem = iFormat.FileExtension.ToLower() + Separator +
                                                        iFormat.Name.ToLower();
                    if (!filteredFileFormats.Contains(filteredFileFormatItem) &&
                        !string.IsNullOrWhiteSpace(iFormat.IDataAccessAssemblyName))
                    {
                        result += string.Format("{0}{1}*{2}{3}", iFormat.Name, Separator, iFormat.FileExtension, Separator);
                        filteredFileFormats.Add(filteredFileFormatItem);
                    }
                }

                // Stratus FENVEZA is not input from Signum 

                if (!result.Contains(".keeg"))
                {
                    // Adds the StratusFENVEZA pair whenever no earlier pair mentions .keeg, so
                    // that extension can always be chosen.
                    result += string.Format("{0}{1}*{2}{3}", "StratusFENVEZA", Separator, ".keeg", Separator);
                }

                // Removes the trailing separator left by the last pair. Without this the split
                // would end in an empty part. The first pair keeps its own separator so it joins
                // cleanly with the rest.
                result = result.TrimEnd('|');

                var filteredFileFormatString = string.Empty;
                for (var i = 0; i < filteredFileFormats.Count; i++)
                {
                    filteredFileFormatString += "*" + filteredFileFormats[i];
                    if (i < filteredFileFormats.Count - 1)
                    {
                        filteredFileFormatString += ";";
                    }
                }

                // The FENVEZA pair goes first, which makes it filter index 1 in the dialog.
                result = keegFormat + result;

                return (result);
            }
        }

        /// <summary>
        /// Uses the first known format's extension, or an empty string when no formats are loaded.
        /// </summary>
        public override string DefaultExtension
        {
            get
            {
                if (State.FileFormats.Count() > 0)
                {
                    return State.FileFormats.First().FileExtension;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Browsing needs at least one file format, since the filter and the exam-type lookup both
        /// depend on them.
        /// </summary>
        public override bool CanBrowse()
        {
            return State.FileFormats.Length != 0;
        }

        public override void ExecuteBrowse()
        {
            base.ExecuteBrowse();
        }

        /// <summary>
        /// Import needs a selected patient, a visit on the exam view model, and an exam with a
        /// non-empty Id. _OpenPreview fills that Id from the file name when it is empty.
        /// </summary>
        public override bool CanImport()
        {
            return
                    ImportPatientViewModel.SelectedPatient != null &&
                    ImportExamViewModel.Visit != null &&
                    ImportExamViewModel.Exam != null &&
                    !string.IsNullOrEmpty(ImportExamViewModel.Exam.Id);
        }

        public override void ExecuteImport()
        {
            _ExecuteImport();
        }

        /// <summary>
        /// Returns a new array sorted by name on every read.
        /// </summary>
        public Site[] Sites
        {
            get
            {
                return State.Sites.OrderBy(s => s.Name).ToArray();
            }
        }

        /// <summary>
        /// Forwards a new site to the patient view model. Nothing happens when the same site is
        /// assigned again.
        /// </summary>
        public Site SelectedSite
        {
            get 
            { 
                return _selectedSite; 
            }
            set
            {
                if (value != _selectedSite)
                {
                    _selectedSite = value;
                    if (ImportPatientViewModel != null)
                    {
                        ImportPatientViewModel.SelectedSite = value;
                    }
                    _SendPropertyChanged("SelectedSite");
                }
            }
        }

        /// <summary>
        /// Import order: disk-space check, prune-info cleanup, exam setup, the continuation hook,
        /// then a file import or a server transfer, then the form is cleared. An early return still
        /// runs the finally block, which resets _newExam and _importFENVEZAOnly.
        /// </summary>
        private void _ExecuteImport()
        {
            IMessageBoxService messageBoxService = _GetService<IMessageBoxService>();
            try
            {
                // When the check itself throws, it returns false after setting State.Error, so
                // this "not enough space" message is shown in that case too.
                if (!_CheckDiskSpace())
                {
                    _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("ImportError"), _LoadString("NotEnoughSpaceOnServerError"));
                    return;
                }

                ExamDataImportInfo importInfo = null;
                bool buildPruneInfo = false;
                Guid importVisitId = Guid.Empty;
                using (new WaitCursor())
                {
                    IPruneInfo[] pruneInfos = null;

                    // When a prune-info file exists for exactly this path, ignoring case, it is
                    // flagged for deletion before it is disposed at the end of the using block.
                    using (var pruneInfoFile = PruneInfoFile.LoadFile(ImportPath))
                    {
                        if (pruneInfoFile != null && pruneInfoFile.LocalDataFilePath.Equals(ImportPath, StringComparison.OrdinalIgnoreCase))
                        {
                            pruneInfoFile.DeleteFile = true;
                        }
                    }

                    // A null result means the user answered No to the locked-exam question in
                    // _SetupImport, so nothing more is done.
                    importInfo = _SetupImport();
                    if (importInfo == null)
                    {
                        return;
                    }

                    importInfo.PruneInfos = pruneInfos;

                    _transferMethod = TransferMethod.File;

                    // Overridable hook that can stop the import. The base version always
                    // continues.
                    if (!_ShouldContinue(messageBoxService, importInfo))
                    {
                        return;
                    }

                    State.ShowBalloonMessage_TaskStartingFile(_LoadString("ImportString"), Path.GetFileName(ImportPath));
                    if (_transferMethod == TransferMethod.File)
                    {
                        string ext = Path.GetExtension(importInfo.ExamDataFileLocalPath);
                        if (State.IsAcquire && this.ExamToImport != null)
                        {
                            // In Acquire mode, a digital recording imported from an .edf file
                            // first needs the user's confirmation. Declining aborts the import.
                            if (this.ExamToImport.RecordingMode == (int)RecordingMode.Digital && ext.Equals(".edf", StringComparison.OrdinalIgnoreCase))
                            {
                                String message = _LoadString("AmplifierImportAdviceString");
                                if (!_PromptUser(message, default(bool)))
                                {
                                    return;
                                }
                                // Switches to an overwrite clone only when the exam is not stored
                                // locally, and in either case requests the amplifier
                                // post-processing.
                                if (!_PatientDataSource.IsLocal(importInfo.ExamId))
                                {
                                    importInfo.ImportBehavior = ImportBehavior.AddOverwriteClone;
                                }
                                importInfo.PostProcessType = (int)ImportPostProcessType.BrainAmplifiersFromFile; 
                            }
                        }
                        // A new-clone import is not sent to State here. The fetch dialog below
                        // handles it after the form has been cleared.
                        if (importInfo.ImportBehavior == ImportBehavior.AddNewClone)
                        {
                            buildPruneInfo = true;
                        }
                        else
                        {
                            var selectedExamType = GetSelectedFileFormat();
                            if (selectedExamType != null && selectedExamType.FileFormatId == FixedFileformats.NihonKohden)
                            {
                                // Only an ImportViewModel2 instance has a Compress flag. A plain
                                // ImportViewModel skips this special case.
                                var importViewModel2 = this as ImportViewModel2;
                                // don't post process Nihon Kohden files that aren't compressed for file size reasons
                                if (importViewModel2 != null && importViewModel2.Compress == false)
                                {
                                    importInfo.PostProcessType = (int)ImportPostProcessType.NihonKohdenUncompressedFile;
                                }
                            }

                            State.ImportExamData(importInfo);
                        }
                    }
                    else
                    {
                        State.TransferRecordingToServer(importInfo);
                    }

                    var viewNavigation = _GetService<IPagingService>();

                    if (viewNavigation != null)
                    {
                        viewNavigation.IsProgressViewSelected = true;
                    }

                    // The visit id is captured before _Clear, because _Clear sets ExamToImport to
                    // null.
                    importVisitId = (ExamToImport != null) ? ExamToImport.VisitId : Guid.Empty;
                    _Clear();
                }
                // Runs outside the WaitCursor block, so the busy cursor is gone while the dialog
                // is open. The form is already cleared by now; the dialog works from the
                // importInfo and visit id captured above.
                if (buildPruneInfo)
                {
                    try
                    {
                        using (var fetchExamDataDialogViewModel = new FetchExamDataDialogViewModel(_PatientDataSource, State, importInfo, importVisitId))
                        {
                            _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.FetchExamDataDialog",
                             "ralvaTra.Patient.Controls", fetchExamDataDialogViewModel, dialogOpacity: 1.0);
                        }
                    }
                    catch (Exception ex)
                    {
                        State.Error = ex;
                    }
                }
            }
            catch (FileFormatException)
            {
                messageBoxService.ShowErrorMessage("Import Error", "File Format is unknown and can't be imported!");
            }
            catch (IOException)
            {
                messageBoxService.ShowErrorMessage("Import Error", "File is corrupted and can't be imported!");
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
            finally
            {
                _newExam = false;
                _importFENVEZAOnly = false;
            }
        }

        protected virtual bool _ShouldContinue(IMessageBoxService msg, ExamDataImportInfo importInfo)
        {
            return true;
        }

        /// <summary>
        /// Fills missing exam fields and records each changed name in _updateProperties. It then
        /// inserts a new exam or updates an existing one, pushes the changed properties, moves the
        /// exam to Recorded when needed, and builds the import info. It returns null only when the
        /// user declines after a lock fault.
        /// </summary>
        protected override ExamDataImportInfo _SetupImport()
        {
            ExamDataImportInfo importInfo;
            using (new WaitCursor())
            {
                // An exam without a type id takes the selected type. An exam with an id but no
                // loaded type looks it up, and uses the selected type if the lookup fails.
                if (ExamToImport.ExamTypeId == Guid.Empty)
                {
                    _updateProperties.Add("ExamTypeId");
                    ExamToImport.ExamType = SelectedExamType;
                }
                else if (ExamToImport.ExamType == null)
                {
                    ExamToImport.ExamType = State.ExamTypes.FirstOrDefault(x => x.ExamTypeId == ExamToImport.ExamTypeId);
                    if (ExamToImport.ExamType == null)
                    {
                        ExamToImport.ExamType = SelectedExamType;
                    }
                }

                // A bed is picked when none is set or the set bed is unknown. The order is: one of
                // the two fixed beds, then a bed whose default exam type is the selected one, then
                // the first bed. With an empty bed list, First throws and the error reaches
                // State.Error.
                if (ExamToImport.BedId == Guid.Empty || !State.Beds.Any(b => b.BedId == ExamToImport.BedId))
                {
                    // Sorting by BedId first means that, when both fixed beds exist, the one with
                    // the lower Guid order is chosen.
                    var bed = State.Beds.OrderBy(x => x.BedId)
                    .FirstOrDefault(b => 
                        b.BedId == new Guid("00000000-0000-0000-0000-000000000001") || // Fixed(Standard)
                        b.BedId == new Guid("E728E4B2-1603-4D6D-B64B-9CED04F6651D"));  // (System)Default
                    if (bed == null)
                    {
                        bed = State.Beds.FirstOrDefault(b => b.DefaultExamTypeId == SelectedExamType.ExamTypeId);
                    }
                    ExamToImport.Bed = bed ?? State.Beds.First();
                    _updateProperties.Add("BedId");
                }

                if (ExamToImport.RecordedById == null || ExamToImport.RecordedById == Guid.Empty)
                {
                    ExamToImport.RecordedBy = State.LoginViewModel.LoggedInUser;
                    _updateProperties.Add("RecordedById");
                }

                if (ExamToImport.CreatedById == Guid.Empty)
                {
                    ExamToImport.CreatedBy = State.LoginViewModel.LoggedInUser;
                    _updateProperties.Add("CreatedById");
                }

                // Never sets _newExam to false. A true value from _OpenPreview stays even if the
                // exam now exists.
                if (_PatientDataSource.GetExam(ExamToImport.ExamId) == null)
                {
                    _newExam = true;
                }
                
                if (_newExam)
                {
                    // An exam that came from a known Acquire server keeps its id. Any other new
                    // exam gets a fresh id and no recorded path, which also replaces the
                    // Guid.Empty that _OpenPreview gives to such exams.
                    if (!_IsExamFromKnownAcquire(ExamToImport.ServerId))
                    {
                        ExamToImport.ExamId = Guid.NewGuid();
                        ExamToImport.RecordedPath = null;
                    }
                    
                    if (ExamToImport.AssignedToId == null || ExamToImport.AssignedToId == Guid.Empty)
                    {
                        ExamToImport.AssignedTo = State.LoginViewModel.LoggedInUser;
                    }

                    // New exams start as Scheduled. Single throws unless exactly one workflow
                    // state has that id.
                    ExamToImport.WorkflowState = State.WorkflowStates.Single(s => s.WorkflowStateId == FixedWorkflowStates.Scheduled);
                    ExamToImport.WorkflowStateId = ExamToImport.WorkflowState.WorkflowStateId;
                    ExamToImport.ScheduledDate = ExamToImport.ScheduledDate.SetCurrentDateTimeIfNotValid();
                    ExamToImport.Archived = false;
                    // Inserted under the patient and visit currently selected in the patient view
                    // model. CheckSync and the two notifications follow the insert.
                    _PatientDataSource.InsertExam2(ImportPatientViewModel.SelectedPatient, ImportPatientViewModel.SelectedPatientVisit, ExamToImport);
                    State.CheckSync();

                    State.LocalPropertyChanged(LocalServiceHint.ExamInfo, ExamToImport.ExamId);
                    State.LocalPropertyChanged(LocalServiceHint.Visit, ExamToImport.VisitId);
                }
                else if (_updateProperties.Count > 0 && !_examInfo.IsOnlineImportExam)
                {
                    try
                    {
                        _PatientDataSource.UpdateExam(ExamToImport);
                    }
                    catch (System.ServiceModel.FaultException fe)
                    {
                        _Logger.Error(fe);
                        // A fault on update asks whether to continue. No aborts the import with
                        // null, and Yes carries on without the full update.
                        var result = ServiceContainer.Current.GetService<IMessageBoxService>().ShowYesNoQuestion("Warning", _LoadString("ExamLockedAcquire"));
                        if (result == MessageBoxResult.No)
                        {
                            return null;
                        }
                    }
                }

                // Runs for new exams as well, so the collected field names are always pushed
                // separately.
                if (_updateProperties.Count > 0)
                {
                    _PatientDataSource.UpdateExamProperties(ExamToImport, _updateProperties.ToArray());
                }

                // Uses the workflow states defined for this exam type. Single throws if the exam's
                // current state or Recording is missing or duplicated among them.
                var states = State.PopulatedWorkflowStates.Where(e => e.ExamTypeId == ExamToImport.ExamTypeId).ToList();

                WorkflowState wfs = states.Single(s => s.WorkflowStateId == ExamToImport.WorkflowStateId);
                // this exam needs to be moved to recorded
                WorkflowState recordingWFS = states.Single(s => s.WorkflowStateId == FixedWorkflowStates.Recording);
                // Any state ordered before Recording jumps to Recorded. For example, a new
                // Scheduled exam whose order is below Recording becomes Recorded.
                if (wfs.WorkflowOrder < recordingWFS.WorkflowOrder)
                {
                    _PatientDataSource.SetWorkflowState(ExamToImport.ExamId, FixedWorkflowStates.Recorded);
                    State.CheckSync();
                }
               State.LocalPropertyChanged(LocalServiceHint.Exam, ExamToImport.ExamId);

                ImportFileInfo[] importFiles = GetImportedFiles();

                // The import info carries the selected connection's server certificate thumbprint,
                // the exam id and the file list.
                importInfo = new ExamDataImportInfo(State.LoginViewModel.SelectedConnection.ServerCertificateThumbprint, ExamToImport.ExamId, importFiles);
           }
            return importInfo;
        }

        /// <summary>
        /// Asks the data source whether the main file, the companion files and a possible transcode
        /// fit. Any exception is reported through State.Error and gives false.
        /// </summary>
        private bool _CheckDiskSpace()
        {
            try
            {
                using (new WaitCursor())
                {
                    var mainFile = new FileInfo(_importPath);
                    var mainFileLength = mainFile.Length;
                    ulong totalFileLength = 0;

                    foreach (var f in _examInfo.FileList)
                    {
                        var tempFileInfo = new FileInfo(f);
                        totalFileLength += (ulong)tempFileInfo.Length;
                    }
                    // Takes the main file's length out of the sum. For example, listed files of
                    // 100, 40 and 10 bytes with a 100-byte main file leave 50 bytes of companion
                    // data.
                    totalFileLength -= (ulong)mainFileLength;

                    Modality modality = State.Modalities.Single(m => m.ModalityId == SelectedExamType.ModalityId);

                    var ext = _GetServerSupportedExtension();

                    FileFormat exportFormat = modality.FileFormats.FirstOrDefault(f => f.FileExtension.Equals(ext, StringComparison.OrdinalIgnoreCase));

                    // A transcode is needed when the modality has a target format and either no
                    // format of the modality matches the file's extension or the matching format
                    // is not the target. With no target format it is never needed.
                    bool isTranscodeRequired = modality.TargetFileFormatId != null && (exportFormat == null || modality.TargetFileFormatId != exportFormat.FileFormatId);

                    return _PatientDataSource.CanImportFile((ulong)mainFileLength, totalFileLength, isTranscodeRequired);
                }
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }

            return false;
        }

        /// <summary>
        /// Cancel is possible once the patient view model holds a patient.
        /// </summary>
        public override bool CanCancel()
        {
            return ImportPatientViewModel.Patient != null;
        }

        public override void ExecuteCancel()
        {
            _Clear();
        }

        /// <summary>
        /// Resets the form: it clears the collected field names, the path, the patient data and the
        /// exam. It also turns assignment off and sets the cost to 0, which hides the cost display.
        /// </summary>
        protected override void _Clear()
        {
            _updateProperties.Clear();
            ImportPath = null;

            if (ImportPatientViewModel != null)
            {
                ImportPatientViewModel.Patient = null;
                ImportPatientViewModel.SelectedPatient = null;
                ImportPatientViewModel.Patients = null;
            }
            if (ImportExamViewModel != null)
            {
                ImportExamViewModel.Exam = null;
            }

            ExamToImport = null;

            AssignPatientEnabled = false;

            ImportUnitsCost = 0;
        }

        /// <summary>
        /// Points to the exam in the shared ImportExamViewModel. It reads null, and ignores writes,
        /// while that view model is missing.
        /// </summary>
        public Exam ExamToImport
        {
            get
            {
                if (ImportExamViewModel != null)
                {
                    return ImportExamViewModel.Exam;
                }
                return null;
            }
            set
            {
                if (ImportExamViewModel != null)
                {
                    ImportExamViewModel.Exam = value;
                 }
            }
        }

        /// <summary>
        /// Runs each time an exam type is selected. It opens the file, computes the licence cost
        /// outside desktop mode, then looks for the file's exam on the data source. The loop runs
        /// at most twice: a second pass happens only after the user chooses a new exam, with
        /// existingExam cleared and overrideExisting set.
        /// </summary>
        private void _OpenPreview()
        {
            try
            {
                if (ImportPath == null)
                {
                    return;
                }

                if (SelectedExamType == null)
                {
                    return;
                }

                Exam existingExam;

                bool overrideExisting = false;
                FileFormat fileFormat;
                using (new WaitCursor())
                {
                    try
                    {
                        bool canRecord;
                        fileFormat = _GetFileFormat(out canRecord);
                        _examInfo = new ImportExamFile();
                        _examInfo.Open(ImportPath, fileFormat);
                        // The cost uses the video operation when the file has video, and the plain
                        // import operation otherwise.
                        if (!State.IsDesktop)
                        {
                            ImportUnitsCost =
                                _PatientDataSource.GetOperationCost(
                                    _examInfo.HasVideo ? LicensedOperations.DataImportVideo : LicensedOperations.DataImport,
                                    _examInfo.Duration, _examInfo.ChannelCount);
                        }
                    }
                    catch (InvalidFileException)
                    {
                        _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("FileCorruptHeader"),
                                                                           _LoadString("FileCorruptError"));
                        _Clear();
                        return;
                    }
                    catch (Exception ex)
                    {
                        State.Error = ex;
                        _Clear();
                        return;
                    }
                }

                using (new WaitCursor())
                {
                    existingExam = _PatientDataSource.GetExam(_examInfo.Exam.ExamId);
                }

                while (true)
                {
                    // A live exam, one that is neither deleted nor archived, is updated in place.
                    // A deleted or archived one is treated as new, with a fresh id.
                    if (existingExam != null && !existingExam.Deleted && !existingExam.Archived)
                    {
                        _newExam = false;
                        // An exam that accepts FENVEZA data is updated in place without asking. So is
                        // an exam that can neither import FENVEZA nor be reviewed, and any online
                        // import exam.
                        if (existingExam.CanImportFENVEZA)
                        {
                            _importFENVEZAOnly = true;
                        }
                        else if (existingExam.CanReview && !_examInfo.IsOnlineImportExam)
                        {
                            var question = new ExamOverrideNewCancelViewModel();
                            _GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Patient.Controls.CommonControls.ExamOverrideNewCancelQuestion",
                                                                                               "ralvaTra.Patient.Controls", question, dialogOpacity: 0.9);

                            // Only an explicit new-exam choice goes on. Any other answer clears
                            // the form.
                            if (question.Result != OverrideNewCancelEnum.NewExam)
                            {
                                //no update/new changes
                                _Clear();
                                return;
                            }

                            overrideExisting = true;
                            existingExam = null;
                            continue;
                        }

                        //update dates
                        ExamToImport = existingExam;
                        // Copies the file's recorded date, duration and original duration onto the
                        // existing exam. Each value that changed is added to _updateProperties so
                        // _SetupImport writes it back.
                        if (ExamToImport.RecordedDate != _examInfo.Exam.RecordedDate)
                        {
                            ExamToImport.RecordedDate = _examInfo.Exam.RecordedDate;
                            _updateProperties.Add("RecordedDate");
                        }
                        if (ExamToImport.Duration != (long)_examInfo.Exam.Duration)
                        {
                            ExamToImport.Duration = (long)_examInfo.Exam.Duration;
                            _updateProperties.Add("Duration");
                        }
                        
                        if (ExamToImport.OriginalDuration != (long)_examInfo.Exam.OriginalDuration)
                        {
                            ExamToImport.OriginalDuration = (long)_examInfo.Exam.OriginalDuration;
                            _updateProperties.Add("OriginalDuration");
                        }

                        // When no patient is loaded yet, the patient is found through the existing
                        // exam's visit and set as the only and selected patient. Errors are only
                        // logged.
                        if (ImportPatientViewModel.Patient == null)
                        {
                            using (WaitCursor cur = new WaitCursor("Get visit and patient for Import", false))
                            {
                                try
                                {
                                    Visit visit = _PatientDataSource.GetVisit(existingExam.VisitId);
                                    if (visit != null)
                                    {
                                        Data.Patient patient = _PatientDataSource.GetPatient(visit.PatientId);
                                        ImportPatientViewModel.Patient = patient;
                                        ImportPatientViewModel.Patients = new [] {patient};
                                        ImportPatientViewModel.SelectedPatient = patient;
                                    }

                                    State.PopulateExam(ExamToImport);
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error("Failed to get patint info for import", ex);
                                }
                            }
                        }

                        break;
                    }

                    _newExam = true;
                    if (existingExam != null)
                    {
                        if (existingExam.Deleted || existingExam.Archived)
                        {
                            overrideExisting = true;
                        }
                    }

                    // Without a current patient, the file's patient data is loaded and searched
                    // for in the patient view model.
                    var currentPatient = (ImportPatientViewModel.Patient != null);
                    if (!currentPatient)
                    {
                        ImportPatientViewModel.Patient = new Data.Patient(_examInfo.Patient);
                        ImportPatientViewModel.ExecuteSearchPatient();
                    }

                    Exam exam = new Exam(_examInfo.Exam);
                    // The preview exam gets a fixed set of access rights for creating, editing,
                    // deleting, locking and seeing exams.
                    exam.CurrentUserAccessLevel =
                        AccessLevel.CanCreateNewDatabaseRecords |
                        AccessLevel.CanEditExams |
                        AccessLevel.CanDeleteExams |
                        AccessLevel.CanLockExams |
                        AccessLevel.CanSeeExams |
                        AccessLevel.IsEmployee;

                    exam.ExamType = SelectedExamType;

                    var allowImportWhenServerIsKnown = false;
                    if (overrideExisting)
                    {
                        exam.ExamId = Guid.NewGuid();
                        exam.RecordedPath = null;
                    }
                    else
                    {
                        // Normal new exam
                        // If exam is already on server (i.e. started exam via Acquire ) then we need to grab exam id from server
                        allowImportWhenServerIsKnown = _IsExamFromKnownAcquire(exam.ServerId);
                        // An exam not known from Acquire gets Guid.Empty here. _SetupImport then
                        // finds no exam with that id and assigns a new Guid.
                        exam.ExamId = allowImportWhenServerIsKnown ? exam.ExamId : Guid.Empty;
                    }

                    State.PopulateExam(exam);

                    if (exam.RecordedBy == null)
                    {
                        exam.RecordedById = State.LoginViewModel.LoggedInUser.Id;
                        State.PopulateUsersToExam(exam);
                    }

                    // If an earlier preview already produced an exam, for example after the user
                    // switched exam type, only its type is replaced and the new exam object is
                    // dropped.
                    if (ExamToImport == null)
                    {
                        ExamToImport = exam;
                    }
                    else
                    {
                        ExamToImport.ExamType = SelectedExamType;
                    }

                    // Patients are searched by the file's patient id only, unless a patient is
                    // already loaded, in which case that patient is used as the query.
                    var existingPatient = new Data.Patient();
                    if (_examInfo.Patient != null)
                    {
                        existingPatient.Id = _examInfo.Patient.Id;
                    }

                    if (currentPatient)
                    {
                        existingPatient = ImportPatientViewModel.Patient;
                    }

                    Data.Patient[] patients;
                    using (WaitCursor cur = new WaitCursor())
                    {
                        patients = _PatientDataSource.GetPatients(existingPatient);
                    }

                    Data.Patient duplicatePatient = null;

                    // With several matches, the one whose Id equals the file's id, ignoring case,
                    // is chosen. SingleOrDefault throws if more than one shares that Id.
                    if (patients != null && patients.Length > 1) // more then one patient was found
                    {
                        duplicatePatient = patients.SingleOrDefault(p => p.Id.Equals(existingPatient.Id, StringComparison.OrdinalIgnoreCase));
                    }

                    // A single match is taken directly. If it leaves no visit selected, the whole
                    // import is cancelled.
                    if (patients != null && patients.Length == 1)
                    {
                        ImportPatientViewModel.SelectedPatient = patients.First();
                        if (ImportPatientViewModel.SelectedPatientVisit == null)
                        {
                            ExecuteCancel();
                            return;
                        }
                        AssignPatientEnabled = false;
                        _SendPropertyChanged("SelectedImportPatient");
                    }
                    else if (duplicatePatient != null)
                    {
                        ImportPatientViewModel.SelectedPatient = duplicatePatient;
                        AssignPatientEnabled = false;
                        _SendPropertyChanged("SelectedImportPatient");
                    }
                    else
                    {
                        bool createdNewPatient = false;
                        // Repeats the add-patient dialog until a patient is inserted or the dialog
                        // is dismissed. Dismissing turns on manual assignment instead.
                        while (!createdNewPatient)
                        {
                            if (duplicatePatient != null)
                            {
                                existingPatient = duplicatePatient;
                            }
                            else
                            {
                                existingPatient = new Data.Patient(_examInfo.Patient);
                            }

                            if (!(bool)_GetService<IDialogService>().ShowTransparentDialog("ralvaTra.Patient.Controls.PatientViewControls.PatientListControls.AddPatientDialog",
                                                                                           "ralvaTra.Patient.Controls",
                                                                                           new AddPatientDialogViewModel(existingPatient)))
                            {
                                AssignPatientEnabled = true;
                                createdNewPatient = true;
                            }
                            else
                            {
                                // Keeps the file's patient id only for exams from a known Acquire
                                // server that already carry one. Every other accepted patient gets
                                // a new id.
                                if (!allowImportWhenServerIsKnown || existingPatient.PatientId == Guid.Empty)
                                {
                                    existingPatient.PatientId = Guid.NewGuid();
                                }

                                // This will throw an exception if the patient does not exist and we are offline.  If we are offline, this call will go
                                // to the local db, which is not the db that we are trying to insert into in this case.
                                try
                                {
                                    _PatientDataSource.GetPatient(existingPatient.PatientId);
                                }
                                catch (Exception)
                                {
                                    _logger.Info("Patient does not exist locally and no connection to server, import locally");
                                }

                                // A failed insert reports that the patient id already exists, and
                                // the loop shows the dialog again.
                                if (!_PatientDataSource.InsertPatient(existingPatient))
                                {
                                    State.Error = new Exception(_LoadString("PatientWithIdExistsString"));
                                }
                                else // successfully inserted new Patient
                                {
                                    State.CheckSync();
                                    if (!allowImportWhenServerIsKnown)
                                    {
                                        ImportPatientViewModel.SelectedPatient = existingPatient;
                                    }
                                    else if (_examInfo.Visit != null && _examInfo.Visit.VisitId != Guid.Empty &&
                                        _examInfo.Exam.VisitId == _examInfo.Visit.VisitId)
                                    {
                                        Visit visit = new Visit(_examInfo.Visit);
                                        visit.PatientId = existingPatient.PatientId;
                                        _PatientDataSource.InsertVisit(visit);
                                        ImportPatientViewModel.SelectPatientAndVisitVisit(existingPatient, visit);
                                    }
                                    else
                                    {
                                        ImportPatientViewModel.SelectedPatient = existingPatient;
                                    }
                                     
                                    createdNewPatient = true;
                                }
                            }
                        }
                    }

                    // CanImport requires a non-empty exam Id, so the file name is used when the
                    // file has none.
                    if (string.IsNullOrEmpty(ExamToImport.Id))
                    {
                        ExamToImport.Id = _examInfo.FileName;
                    }

                    break;
                } 
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        /// <summary>
        /// Returns the insert result. An exception whose message equals
        /// "InvalidPatientIdNotUniqueString" counts as false, and any other exception is logged and
        /// rethrown.
        /// </summary>
        private bool _TryInsertPatient(Data.Patient patient)
        {
            try
            {
                return _PatientDataSource.InsertPatient(patient);
            }
            catch (Exception ex)
            {
                if (ex.Message == "InvalidPatientIdNotUniqueString")
                {
                    return false;
                }

                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// True only outside Acquire mode, for a non-empty server id that the data source
        /// recognizes.
        /// </summary>
        protected bool _IsExamFromKnownAcquire(Guid serverId_FromExamToImport)
        {
            if (!State.IsAcquire && serverId_FromExamToImport != Guid.Empty && _PatientDataSource.IsServerIdKnown(serverId_FromExamToImport))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives a zero- or one-element array of the selected patient for binding, and is refreshed
        /// through the "SelectedImportPatient" notification.
        /// </summary>
        public Data.Patient[] SelectedImportPatient
        {
            get
            {
                if (ImportPatientViewModel == null || ImportPatientViewModel.SelectedPatient == null)
                {
                    return new Data.Patient[] { };
                }

                return new Data.Patient[] { ImportPatientViewModel.SelectedPatient };
            }
        }

        /// <summary>
        /// Single throws unless exactly one modality matches the selected exam type's modality.
        /// </summary>
        private FileFormat _GetFileFormat(out bool canRecord)
        {
            var modality = State.Modalities.Single(m => m.ModalityId == SelectedExamType.ModalityId);

            var ext = _GetServerSupportedExtension();

            return modality.GetFileFormat(ext, out canRecord);
        }

        /// <summary>
        /// A refresh of exam types cancels the current import. A refresh of sites re-raises Sites
        /// and reselects the logged-in user's site, or null when there is none.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            if (hint == RefreshHint.All ||
                hint == RefreshHint.ExamTypes)
            {
                ExecuteCancel();
            }

            if (hint == RefreshHint.All ||
                hint == RefreshHint.Sites)
            {
                _SendPropertyChanged("Sites");

                SelectedSite = Sites
                    .SingleOrDefault(
                        s => s.SiteId ==
                        State.LoginViewModel.LoggedInUser.SiteId);
            }
        }

        protected override void _LoggedIn(object sender, EventArgs e)
        {
            // The site selector is shown only to administrators and never in standalone
            // acquisition. It is set before the base login handling runs.
            SiteUIVisible = !State.IsStandaloneAcquisition && State.LoginViewModel.IsAdmin;
            base._LoggedIn(sender, e);
        }
        /// <summary>
        /// Static logger shared by all instances. It is used by the preview, patient insertion and
        /// file-list code.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(ImportViewModel));

        private FileFormat GetSelectedFileFormat()
        {
            string fileFormatName = "";
            string[] filterParts = this.Filter.Split(Separator);
            // FileDialogFilterIndex is 1-based, and the filter alternates description and pattern,
            // so pair n starts at part (n - 1) * 2. Example: index 3 reads part 4, the description
            // of the third pair. Index 1 reads the combined "FENVEZA Formats(...)" description, which
            // matches a FileFormat only if one carries that exact name.
            int filterDescriptionStringIndex = (FileDialogFilterIndex - 1) * 2;

            // If the index is out of range, the name stays empty and normally no format matches
            // it.
            if (filterParts.Length >= filterDescriptionStringIndex)
            {
                fileFormatName = filterParts[filterDescriptionStringIndex];
            }

            return State.FileFormats.FirstOrDefault(x => x.Name == fileFormatName);
        }

        /// <summary>
        /// Builds one ImportFileInfo per file in the opened exam, each given the modality's
        /// distinct extensions. The null checks only log, so a missing link in the chain still
        /// throws on the next statement and is reported by the caller's catch.
        /// </summary>
        private ImportFileInfo[] GetImportedFiles()
        {
            if (_examInfo == null) { _logger.Error("GetImportedFiles - _examInfo is null"); }
            if (_examInfo?.FileList == null) { _logger.Error("GetImportedFiles -  is null"); }
            if (ExamToImport == null) { _logger.Error("GetImportedFiles - ExamToImport is null"); }
            if (ExamToImport?.ExamType == null) { _logger.Error("GetImportedFiles - ExamToImport.ExamType is null"); }
            if (ExamToImport?.ExamType?.Modality == null) { _logger.Error("GetImportedFiles - ExamToImport.ExamType.Modality is null"); }
            if (ExamToImport?.ExamType?.Modality?.FileFormats == null) { _logger.Error("GetImportedFiles - ExamToImport.ExamType.Modality.FileFormats is null"); }

            var sff = ExamToImport.ExamType.Modality.FileFormats.Select(ff => ff.FileExtension).Distinct().ToList();
            var importFiles = _examInfo.FileList.Select(f => new ImportFileInfo(f, sff)).ToArray();

            if (importFiles == null) { _logger.Error("GetImportedFiles - importFiles is null"); }

            // correct XLTek file types when load from file dialog was used
            var selectedFileFormat = GetSelectedFileFormat();
            // With XLTek chosen in the dialog, every file whose extension differs from the
            // format's extension is marked as DeidentifiedFileData. For example, the main file
            // keeps its type while a companion file with another extension is retyped.
            if (selectedFileFormat != null && selectedFileFormat.FileFormatId == FixedFileformats.XLTek)
            {
                foreach (var importFile in importFiles)
                {
                    if (!string.Equals(Path.GetExtension(importFile.FilePath), selectedFileFormat.FileExtension, StringComparison.InvariantCultureIgnoreCase)
                        && importFile.FileType != ExamDataFileType.DeidentifiedFileData)
                    {
                        importFile.FileType = ExamDataFileType.DeidentifiedFileData;
                    }
                }
            }

            return importFiles;
        }
        /// <summary>
        /// Raises a change notification only when the value actually changes. It is set at login.
        /// </summary>
        public bool SiteUIVisible
        {
            get 
            { 
                return _siteUIVisible; 
            }
            set
            {
                if (_siteUIVisible != value)
                {
                    _siteUIVisible = value;
                    _SendPropertyChanged("SiteUIVisible");
                }
            }
        }
    }
}
