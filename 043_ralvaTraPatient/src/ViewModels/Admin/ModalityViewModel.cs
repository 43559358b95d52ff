/*
 * Edits the settings of one modality, which are kept in an XML file on the client for the selected
 * connection. Choosing a modality in the list puts an editable copy into SelectedModality. That
 * setter loads the modality's XML file into ModalityFileViewModel, or writes a default file when
 * loading fails. The Browse commands fill the record, review and import application paths from a
 * file dialog. Save writes the file model back and then clears both selections. Cancel, Save and
 * Browse are all disabled while State.IsBedside is set.
 */
using System;

using System.Windows;
using System.Reflection;

using System.IO;

using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

using ralvaTra.Patient.Data;
using ralvaTra.Signum.LittleHelper;

using ralvaTra.Signum.FileFormats.Signum;

namespace ralvaTra.Patient.ViewModels.Admin
{
    public class ModalityViewModel : PatientViewModelBase
    {
        #region Command - Save
        public Toolbox.Utils.Command SaveCommand { get; private set; }

        /// <summary>
        /// Cancel is enabled only outside bedside mode and only while an editable copy exists.
        /// </summary>
        public bool CanCancel()
        {
            return ((!State.IsBedside) && (this.SelectedModality != null));
        }
        public void ExecuteCancel()
        {
            // Clearing the list selection next also runs the SelectedModality setter with null a
            // second time, which does no file work but raises the change again.
            this.SelectedModality = null;
            this.ListSelectedModality = null;
        }
        #endregion
        #region Command - Cancel
        public Toolbox.Utils.Command CancelCommand { get; private set; }
        #endregion

        /// <summary>
        /// Reads straight through to State, so the list only updates on screen when
        /// _StaticDataRefreshed raises the change.
        /// </summary>
        public Modality[] Modalities { get { return State.Modalities; } }

        #region Command - Browse
        public Toolbox.Utils.Command BrowseRecordCommand { get; set; }
        public Toolbox.Utils.Command BrowseReviewCommand   { get; set; }
        public Toolbox.Utils.Command BrowseImportCommand { get; set; }
        #endregion

        #region Properties & MemberVariable - ModalityFileViewModel
        public ModalityFileViewModel  ModalityFileViewModel { get; private set; }
        #endregion

        #region Properties & MemberVariables - ListSelectedModality, SelectedModality
        /// <summary>
        /// The list item the user picked, while the other field holds the separate copy that the
        /// editor binds to.
        /// </summary>
        private Modality _listSelectedModality = null;
        private Modality _selectedModality = null;

        public Modality ListSelectedModality
        {
            get { return _listSelectedModality; }
            set
            {
                _listSelectedModality = value;
                base._SendPropertyChanged("ListSelectedModality");
                if (_listSelectedModality != null)
                {
                    // Editing a copy leaves the list entry unchanged until the file is saved. The
                    // setter has already raised SelectedModality, so the next line raises it a
                    // second time.
                    this.SelectedModality = Tools.Copy(this.ListSelectedModality);
                    base._SendPropertyChanged("SelectedModality");
                }
                else
                {
                    this.SelectedModality = null;
                }
            }
        }
        public Modality SelectedModality
        {
            get { return _selectedModality; }
            set
            {
                _selectedModality = value;
                try
                {
                    if (_selectedModality != null)
                    {
                        // Refreshed on every non-null selection so the import settings match the
                        // chosen modality before its file is loaded.
                        this.ModalityFileViewModel.IsImportSettingsAvailable = ralvaTra.Patient.Data.Modalities.IsImportSettingsAvailable(_selectedModality.ModalityId);
                        string fileName = _selectedModality.ClientModalityXmlFileName(State.LoginViewModel.SelectedConnection);
                        // When LoadFile returns false, a default file is created and saved under
                        // the same name, so the next selection of this modality can load it.
                        if (!this.ModalityFileViewModel.LoadFile(fileName))
                        {
                            try
                            {
                                ModalityXmlFileHelper helper = new ModalityXmlFileHelper(this.State.IsAcquire);
                                helper.CreateEmptyFile(fileName, _selectedModality, false);
                                helper.Open(fileName);
                                // Only the Routine and Acquire modalities get a record application
                                // set here. It is placed next to the entry assembly, so an entry
                                // assembly in folder D gives D\fenmerio.acquire.pro.exe or
                                // D\fenmerio.acquire.exe.
                                if (_selectedModality.ModalityId == ralvaTra.Patient.Data.Modalities.Routine)
                                {
                                    helper.RecordNode.ApplicationPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "fenmerio.acquire.pro.exe");
                                }
                                else if (_selectedModality.ModalityId == ralvaTra.Patient.Data.Modalities.Acquire)
                                {
                                    helper.RecordNode.ApplicationPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "fenmerio.acquire.exe");
                                }
                                // Only the record path is copied into the file view model. The
                                // newly written file is not loaded through LoadFile.
                                this.ModalityFileViewModel.RecordApplication = helper.RecordNode.ApplicationPath;
                                helper.Save();
                            }
                            catch
                            {
                                // A failure while creating the default file only shows a message.
                                // Other exceptions in this setter go to State.Error instead.
                                base._GetService<IMessageBoxService>().ShowErrorMessage(base._LoadString("XMLFileWriteCaptionError"), base._LoadString("XMLFileWriteBodyError"), (Window)null);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    this.State.Error = exc;
                }
                // Raised even when loading or creating the file failed, so bindings always see the
                // new selection.
                base._SendPropertyChanged("SelectedModality");
            }
        }
        #endregion

        #region ctor
        public ModalityViewModel(IPatientData source, PatientStateManager state)
            : base(source, state, true)
        {
            this.CancelCommand = new Toolbox.Utils.Command(CanCancel, ExecuteCancel);
            this.SaveCommand = new Toolbox.Utils.Command(CanSave, ExecuteSave);
            this.BrowseRecordCommand = new Toolbox.Utils.Command(_CanBrowse, _ExecuteBrowseRecord);
            this.BrowseReviewCommand = new Toolbox.Utils.Command(_CanBrowse, _ExecuteBrowseReview);
            this.BrowseImportCommand = new Toolbox.Utils.Command(_CanBrowse, _ExecuteBrowseImport);

            // The file view model must exist before any modality is selected, because the
            // SelectedModality setter uses it without a null check.
            this.ModalityFileViewModel = new ModalityFileViewModel(State.IsAcquire);
            this.ModalityFileViewModel.IsStandaloneAcquisition = state.IsStandaloneAcquisition;
        }
        #endregion
        #region Methodes - _StaticDataRefresh
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            base._SendPropertyChanged("Modalities");
        }
        #endregion

        #region Methods - BrowseCommand CanExecute & Executes
        /// <summary>
        /// CanBrowse
        /// </summary>
        private bool _CanBrowse()
        {
            if (State.IsBedside)
            {
                return false;
            }
            // Browsing needs a selected connection and a selected modality, since both are needed
            // to locate the modality file.
            if (this.State == null || this.State.LoginViewModel == null || this.State.LoginViewModel.SelectedConnection == null || this.SelectedModality == null) return false;
            // Enabled only once the modality's file exists for this connection, for example after
            // the setter has created the default file.
            return (this.SelectedModality.ModalityFileExists(this.State.LoginViewModel.SelectedConnection, State.IsAcquire));
        }

        /// <summary>
        /// Execute Record
        /// </summary>
        private void _ExecuteBrowseRecord()
        {
            IFileDialogService fileDialogService = base._GetService<IFileDialogService>();
            var browsedFileNames = fileDialogService.ShowOpenFileDialog("Application (.exe)|*.exe", "*.exe", false, String.Empty, String.Empty);
            // Returns unless exactly one file was chosen, so cancelling the dialog keeps the
            // current path.
            if ((browsedFileNames == null) || (browsedFileNames.Length != 1)) return;
            this.ModalityFileViewModel.RecordApplication = browsedFileNames[0];
        }

        /// <summary>
        /// Execute Review
        /// </summary>
        private void _ExecuteBrowseReview()
        {
            IFileDialogService fileDialogService = base._GetService<IFileDialogService>();
            var browsedFileNames = fileDialogService.ShowOpenFileDialog("Application (.exe)|*.exe", "*.exe", false, String.Empty, String.Empty);
            if ((browsedFileNames == null) || (browsedFileNames.Length != 1)) return;
            // Same flow as the record browse, but it fills the review application path.
            this.ModalityFileViewModel.ReviewApplication = browsedFileNames[0];
        }

        /// <summary>
        /// Execute Import
        /// </summary>
        private void _ExecuteBrowseImport()
        {
            IFileDialogService fileDialogService = base._GetService<IFileDialogService>();
            var browsedFileNames = fileDialogService.ShowOpenFileDialog("Application (.exe)|*.exe", "*.exe", false, String.Empty, String.Empty);
            if ((browsedFileNames == null) || (browsedFileNames.Length != 1)) return;
            // Same flow again, filling the import application path.
            this.ModalityFileViewModel.ImportApplication = browsedFileNames[0];
        }

        #endregion

        #region Methods - Command Methods

        /// <summary>
        /// CanSave: not on bedside, a modality with a name must be selected
        /// </summary>
        public bool CanSave()
        {
            // IsNullOrWhiteSpace also rejects empty names, so a name made only of spaces keeps
            // Save disabled.
            return ((!State.IsBedside) && ((this.SelectedModality != null) && (!String.IsNullOrEmpty(this.SelectedModality.ModalityName)) && (!String.IsNullOrWhiteSpace(this.SelectedModality.ModalityName))));
        }

        public void ExecuteSave()
        {
            IMessageBoxService msgBox = base._GetService<IMessageBoxService>();
            try
            {
                // Writes to the same file name that the SelectedModality setter loaded or created
                // for this connection.
                this.ModalityFileViewModel.Save(this.SelectedModality.ClientModalityXmlFileName(State.LoginViewModel.SelectedConnection));
            }
            catch
            {
                // The selections below are cleared even after a failed write, so edits that were
                // not saved are dropped.
                msgBox.ShowErrorMessage(base._LoadString("XMLFileWriteCaptionError"), base._LoadString("XMLFileWriteBodyError"), (Window)null);                
            }
            // Clearing both selections closes the editor; the list selection goes through its own
            // setter, which sets SelectedModality to null again.
            SelectedModality = null;
            this.ListSelectedModality = null;
        }

        #endregion
    }
}
