/*
 * Loads, edits and saves the import settings of this wizard step. _LoadValues reads the standalone
 * flag, then loads or creates the XML modality file for the Acquire and Routine modalities. It
 * derives an online transfer mode from the Acquire file and lets the configuration database
 * override it. Setting OnlineTransferBehavior writes matching flags into both
 * ModalityFileViewModel instances. _OnExecuteNavigateNext saves those instances to the paths that
 * _LoadValues found, so _LoadValues has to run first.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Server.Data;
using ralvaTra.Patient.ViewModels.Admin;
using ralvaTra.Server.Config.Wizard.ViewModels;
using ralvaTra.Patient.Server.Config.ViewModels;
using IODir = System.IO.Directory;

namespace ralvaTra.Acquire.Config.Wizard.ViewModels
{
    public class SelectImportBehaviorStepViewModel : ServerConfigWizardViewModelBase
    {
        private bool _isAutomaticImportEnabled;
        private OnlineTransferBehaviorModes _onlineTransferBehavior;
        /// <summary>
        /// Set by _LoadOrCreateModalityfile inside _LoadValues and read again by
        /// _OnExecuteNavigateNext as the target path of Save.
        /// </summary>
        private string _acquireModalityFilePath;
        private string _routineModalityFilePath;

        public override Uri ViewPath
        {
            get { return new Uri(@"pack://application:,,,/ralvaTra.Acquire.Controls;component/Config/Wizard/Pages/SelectImportBehaviorStepPage.xaml"); }
        }

        public bool IsAutomaticImportEnabled
        {
            get => _isAutomaticImportEnabled;
            set
            {
                _isAutomaticImportEnabled = value;
                _SendPropertyChanged(nameof(IsAutomaticImportEnabled));
            }
        }

        /// <summary>
        /// Setting a mode pushes matching flags into both modality view models. Off clears only
        /// ImportOnRecord and leaves OnlineImport and FENVEZAOnly as they were.
        /// </summary>
        public OnlineTransferBehaviorModes OnlineTransferBehavior
        {
            get => _onlineTransferBehavior;
            set
            {
                _onlineTransferBehavior = value; _SendPropertyChanged(nameof(OnlineTransferBehavior));
                switch (_onlineTransferBehavior)
                {
                    case OnlineTransferBehaviorModes.Off:
                        AcquireModalityFileViewModel.ImportOnRecord = false;
                        RoutineModalityFileViewModel.ImportOnRecord = false;
                        break;
                    case OnlineTransferBehaviorModes.FENVEZAOnly:
                        AcquireModalityFileViewModel.ImportOnRecord = true;
                        AcquireModalityFileViewModel.OnlineImport   = true;
                        AcquireModalityFileViewModel.FENVEZAOnly        = true;
                        RoutineModalityFileViewModel.ImportOnRecord = true;
                        RoutineModalityFileViewModel.OnlineImport   = true;
                        RoutineModalityFileViewModel.FENVEZAOnly        = true;
                        break;
                    case OnlineTransferBehaviorModes.FENVEZAAndVideo:
                        AcquireModalityFileViewModel.ImportOnRecord = true;
                        AcquireModalityFileViewModel.OnlineImport   = true;
                        AcquireModalityFileViewModel.FENVEZAOnly        = false;
                        RoutineModalityFileViewModel.ImportOnRecord = true;
                        RoutineModalityFileViewModel.OnlineImport   = true;
                        RoutineModalityFileViewModel.FENVEZAOnly        = false;
                        break;
                    // Any other value still changes the stored field and raises the notification,
                    // but leaves both modality view models as they were.
                    default:
                        break;
                }
            }
        }

        public ModalityFileViewModel AcquireModalityFileViewModel { get; private set; }
        public ModalityFileViewModel RoutineModalityFileViewModel { get; private set; }

        /// <summary>
        /// Both modality view models are built here with the same wizard-kind flag, because the
        /// OnlineTransferBehavior setter writes into them and needs them to exist.
        /// </summary>
        public SelectImportBehaviorStepViewModel(ServerConfigWizardStateManager state) : base(state)
        {
            AcquireModalityFileViewModel = new ModalityFileViewModel(state.IsAcquireConfigWizard);
            RoutineModalityFileViewModel = new ModalityFileViewModel(state.IsAcquireConfigWizard);
        }

        /// <summary>
        /// Each modality file is written to the path it was loaded from or created at before base
        /// navigation moves on.
        /// </summary>
        protected override void _OnExecuteNavigateNext()
        {
            AcquireModalityFileViewModel.Save(_acquireModalityFilePath);
            RoutineModalityFileViewModel.Save(_routineModalityFilePath);

            base._OnExecuteNavigateNext();
        }

        protected override void _LoadValues()
        {
            // State has to be a DesktopConfigWizardStateManager, or this cast throws an
            // InvalidCastException.
            bool standalone = ((DesktopConfigWizardStateManager)State).MainServerStepViewModel.Standalone;
            // A standalone acquisition turns automatic import off. With standalone true, the mode
            // check below falls to Off, and both files get ImportOnRecord false.
            IsAutomaticImportEnabled                          = standalone == false;
            AcquireModalityFileViewModel.IsStandaloneAcquisition = standalone;
            RoutineModalityFileViewModel.IsStandaloneAcquisition = standalone;

            using (var ent = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                // First throws an InvalidOperationException when the database has no row with this
                // modality id.
                var acquireModality = ent.Modalities.First(m => m.ModalityId == Modalities.Acquire);

                AcquireModalityFileViewModel.Modality = acquireModality;
                _LoadOrCreateModalityfile(AcquireModalityFileViewModel, out _acquireModalityFilePath);

                var routineModality = ent.Modalities.First(m => m.ModalityId == Modalities.Routine);

                RoutineModalityFileViewModel.Modality = routineModality;
                _LoadOrCreateModalityfile(RoutineModalityFileViewModel, out _routineModalityFilePath);

                // The mode is derived from the Acquire file alone. Because the setter then pushes
                // flags into both view models, the Routine file ends up with the Acquire file's
                // flags. For example, Acquire OnlineImport true with FENVEZAOnly false gives
                // FENVEZAAndVideo and sets FENVEZAOnly false on Routine too.
                if (IsAutomaticImportEnabled && AcquireModalityFileViewModel.ImportOnRecord && AcquireModalityFileViewModel.OnlineImport)
                {
                    if (AcquireModalityFileViewModel.FENVEZAOnly)
                        OnlineTransferBehavior = OnlineTransferBehaviorModes.FENVEZAOnly;
                    else                       
                        OnlineTransferBehavior = OnlineTransferBehaviorModes.FENVEZAAndVideo;
                }
                else                           
                    OnlineTransferBehavior = OnlineTransferBehaviorModes.Off;

                // An empty recorder application defaults to an executable in the directory of the
                // entry assembly, with a different name for each modality.
                if (string.IsNullOrEmpty(AcquireModalityFileViewModel.RecordApplication))
                    AcquireModalityFileViewModel.RecordApplication = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "fenmerio.acquire.exe");
                if (string.IsNullOrEmpty(RoutineModalityFileViewModel.RecordApplication))
                    RoutineModalityFileViewModel.RecordApplication = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "fenmerio.acquire.pro.exe");

                // If the configuration database can't be read, the error is logged and the mode
                // derived from the file stays in effect.
                try
                {
                    using (var sec = new ralvaTra.Signum.Server.ConfigDomain(ralvaTra.Signum.Server.Data.ConnectionStringHelper.ConfigConnectionString))
                    {
                        var onlineBehavior    = sec.GetOnlineImportBehavior();
                        // The database value wins over the file-derived mode. The Database flag
                        // keeps a file-derived FENVEZAOnly mode and otherwise maps to FENVEZAAndVideo;
                        // anything else maps to Off.
                        OnlineTransferBehavior = onlineBehavior.HasFlag(ImportBehavior.Database)
                            ? (OnlineTransferBehavior == OnlineTransferBehaviorModes.FENVEZAOnly ? OnlineTransferBehaviorModes.FENVEZAOnly : OnlineTransferBehaviorModes.FENVEZAAndVideo)
                            : OnlineTransferBehaviorModes.Off;
                    }
                }
                catch (Exception loadBehaviorError)
                {
                    _Logger.Error(loadBehaviorError);
                }
            }
        }

        /// <summary>
        /// Computes the client XML file name from the modality and the connection selected in the
        /// main server step. It loads that file, or creates and loads an empty one when loading
        /// fails.
        /// </summary>
        void _LoadOrCreateModalityfile(ModalityFileViewModel model, out string filePath)
        {
            filePath = model.Modality.ClientModalityXmlFileName(((DesktopConfigWizardStateManager)State).MainServerStepViewModel.SelectedConnection);

            // The && means LoadFile runs only when the template exists. A missing file or a failed
            // load both fall through to creation.
            if (ModalityXmlFileHelper.TemplateExists(filePath) && model.LoadFile(filePath))
                return;

            //if it fails or doesn't exist, try to create a new one
            try
            {
                var modalityXmlHelper = new ModalityXmlFileHelper(State.IsAcquireConfigWizard);
                // The path is replaced with the one CreateEmptyFile returns, and the result of the
                // following LoadFile is not checked.
                filePath    = modalityXmlHelper.CreateEmptyFile(filePath, model.Modality, true);
                model.LoadFile(filePath);
            }
            catch
            {
                // Any creation or load failure is reported through ErrorHandler. filePath keeps
                // the last value assigned to it, so Save later targets that path.
                ErrorHandler.Current.Error = new Exception(_LoadString("XMLFileWriteBodyError"));
            }
        }

        /// <summary>
        /// No defaults are set here; every value comes from the files and the database in
        /// _LoadValues.
        /// </summary>
        protected override void _LoadDefaults()
        {
        }
    }
}
