/*
 * Step view models of a server configuration wizard; each one shares the
 * ServerConfigWizardStateManager handed to its base constructor. Each step gates Next through
 * _CanNavigateNext and does its work in _OnExecuteNavigateNext before it calls the base
 * navigation, so a step whose work throws stays where it is. The SQL step sends that failure to
 * the shared ErrorHandler.Current, which logs it and raises ExceptionCaught. The abstract steps
 * leave product-specific work to derived classes: welcome text, ports, video settings, the product
 * list and activation details. The storage and licence steps write to the patient database through
 * PatientEntities, and after activation they refresh the cached licence schema.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Customers.Data;
using log4net;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.License;
using ralvaTra.Patient.Server.Data;
using ralvaTra.Patient.Server.Logics.License;
using ralvaTra.Patient.ViewModels.Admin.FeatureViewModels;
using ralvaTra.Server.DbVersionHelper;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Server.Config.Wizard.ViewModels
{
    /// <summary>
    /// Errors of wizard steps that run off the Next command (background work, file writes).
    /// </summary>
    public class ErrorHandler : IErrorHandler
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ErrorHandler));
        private Exception _error;

        /// <summary>
        /// A single shared instance, so every step reports to the same handler that subscribers
        /// listen on.
        /// </summary>
        public static ErrorHandler Current { get; } = new ErrorHandler();

        public event EventHandler<ErrorHandlerEventArgs> ExceptionCaught;

        public Exception Error
        {
            get { return _error; }
            // Setting an error logs it and then raises ExceptionCaught synchronously on the
            // setting thread; the getter returns the last error that was set.
            set
            {
                _error = value;
                _logger.Error(value);
                ExceptionCaught?.Invoke(this, new ErrorHandlerEventArgs(value));
            }
        }
    }

    public abstract class StartPageViewModel : ServerConfigWizardViewModelBase
    {
        private string _welcomeToWizardMessage;

        /// <summary>
        /// The abstract _SetWelcomeMessage runs inside this base constructor, so a derived override
        /// runs before the derived constructor's body and cannot rely on anything that body sets.
        /// </summary>
        protected StartPageViewModel(ServerConfigWizardStateManager state) : base(state)
        {
            _SetWelcomeMessage();
        }

        public string WelcomeToWizardMessage
        {
            get { return _welcomeToWizardMessage; }
            set { _welcomeToWizardMessage = value; _SendPropertyChanged(nameof(WelcomeToWizardMessage)); }
        }

        protected abstract void _SetWelcomeMessage();
    }

    /// <summary>
    /// Needs the licence certificate the sales server issued to this system.
    /// </summary>
    public class CertificateStepViewModel : ServerConfigWizardViewModelBase
    {
        public CertificateStepViewModel(ServerConfigWizardStateManager state) : base(state)
        {
        }

        /// <summary>
        /// A WPF pack URI, so the page is loaded from the resources of the controls assembly.
        /// </summary>
        public override Uri ViewPath => new Uri("pack://application:,,,/ralvaTra.Acquire.Controls;component/Config/Wizard/Pages/CertificateStepPage.xaml");

        protected override bool _CanNavigateNext()
        {
            // Next stays disabled until a licence certificate is installed; the base condition
            // must hold too, and a new CertificateLogic is asked each time the condition is
            // evaluated.
            return base._CanNavigateNext() && new CertificateLogic().IsCertificateInstalled();
        }
    }

    /// <summary>
    /// Goes on only when the patient and config databases answer.
    /// </summary>
    public class SqlServerStepViewModel : ServerConfigWizardViewModelBase
    {
        public SqlServerStepViewModel(ServerConfigWizardStateManager state) : base(state)
        {
        }

        public override Uri ViewPath => new Uri("pack://application:,,,/ralvaTra.Acquire.Controls;component/Config/Wizard/Pages/SqlServerStepPage.xaml");

        protected override void _OnExecuteNavigateNext()
        {
            try
            {
                // The version check throws on failure; the catch reports the error and returns
                // before base navigation, so the wizard stays on this step.
                global::ralvaTra.Server.DbVersionHelper.DbVersionHelper.CheckDbVersions(DbTypes.Operation);
            }
            catch (Exception e)
            {
                ErrorHandler.Current.Error = e;
                return;
            }
            base._OnExecuteNavigateNext();
        }
    }

    /// <summary>
    /// Keeps the database check and page of its base unchanged.
    /// </summary>
    public class SqlServerUpgradeStepViewModel : SqlServerStepViewModel
    {
        public SqlServerUpgradeStepViewModel(ServerConfigWizardStateManager state) : base(state)
        {
        }
    }

    /// <summary>
    /// Where the patient server keeps its exams: the work area and the archive folders, kept as workareas in the patient database.
    /// </summary>
    public abstract class PatientServerConfigurationStepViewModel : ServerConfigWizardViewModelBase
    {
        private string _workareaPath;
        private string _archivePath;

        protected PatientServerConfigurationStepViewModel(ServerConfigWizardStateManager state) : base(state)
        {
        }

        public string WorkareaPath
        {
            get { return _workareaPath; }
            set { _workareaPath = value; _SendPropertyChanged(nameof(WorkareaPath)); }
        }

        public string ArchivePath
        {
            get { return _archivePath; }
            set { _archivePath = value; _SendPropertyChanged(nameof(ArchivePath)); }
        }

        public abstract string ServicesPort { get; set; }

        public abstract string VideoServerPort { get; set; }

        protected override bool _CanNavigateNext()
        {
            // Both the base condition and the derived check must allow Next.
            return base._CanNavigateNext() && _OnCanNavigateNext();
        }

        protected override void _OnExecuteNavigateNext()
        {
            // The derived work runs first; if it throws, base navigation is never reached and the
            // step stays open.
            _OnNavigateNext();
            base._OnExecuteNavigateNext();
        }

        protected abstract bool _OnCanNavigateNext();

        protected abstract void _OnNavigateNext();

        protected abstract void _SetupDirectories();

        protected void _SetupWorkareaDirectories()
        {
            _SetupWorkarea(WorkareaTypes.Active, WorkareaPath);
        }

        protected void _SetupArchiveDirectories()
        {
            // An empty or whitespace archive path sets up no archive workarea at all, while the
            // active workarea is always set up, even from an empty path.
            if (!string.IsNullOrWhiteSpace(ArchivePath))
                _SetupWorkarea(WorkareaTypes.Archive, ArchivePath);
        }

        /// <summary>
        /// Creates the folder and makes it the current workarea of its type.
        /// </summary>
        private void _SetupWorkarea(Guid workareaTypeId, string path)
        {
            // CreateDirectory also succeeds when the folder already exists, so running the step
            // again does not fail here.
            Directory.CreateDirectory(path);
            using (var context = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                // A row with the same type and exactly the same path string is reused, so repeated
                // runs add no duplicate workareas.
                var workarea = context.Workareas.FirstOrDefault(w => w.WorkareaTypeId == workareaTypeId && w.Path == path);
                if (workarea == null)
                {
                    workarea = Workarea.CreateWorkarea(Guid.NewGuid(), workareaTypeId, path, 0, context.GetServerId());
                    context.Workareas.AddObject(workarea);
                }
                // Afterwards only one workarea of this type is Current. For example, with archives
                // A (current) and B, choosing B clears A and sets B.
                foreach (var other in context.Workareas.Where(w => w.WorkareaTypeId == workareaTypeId && w.WorkareaId != workarea.WorkareaId))
                    other.Current = false;
                workarea.Current = true;
                // This runs in the same context before SaveChanges, so the video settings are
                // stored in the same save as the workarea.
                _LoadDefaultVideoSettings(context);
                context.SaveChanges();
            }
        }

        protected abstract void _LoadDefaultVideoSettings(PatientEntities context);

        protected abstract void _LoadDefaultServicesPort();

        protected override void _LoadValues()
        {
            using (var context = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                // A current workarea found in the database wins over the value in the property; if
                // there is none, the property keeps whatever it already held.
                WorkareaPath = context.Workareas.FirstOrDefault(w => w.WorkareaTypeId == WorkareaTypes.Active && w.Current == true)?.Path ?? WorkareaPath;
                ArchivePath = context.Workareas.FirstOrDefault(w => w.WorkareaTypeId == WorkareaTypes.Archive && w.Current == true)?.Path ?? ArchivePath;
            }
            _LoadDefaultServicesPort();
        }
    }

    public abstract class ActivateStepViewModelBase : ServerConfigWizardViewModelBase
    {
        protected ActivateStepViewModelBase(ServerConfigWizardStateManager state) : base(state)
        {
        }

        /// <summary>
        /// Does what Next on this step does without showing it.
        /// </summary>
        public abstract void SkipActivationViewOnNext();
    }

    /// <summary>
    /// Orders and activates the licence with the licence server: the products offered, the chosen system variant and features,
    /// and the order total.
    /// </summary>
    public abstract class ActivateStepViewModel : ActivateStepViewModelBase
    {
        protected int _currencyId;
        private FeatureViewModel _selectedSystemVariant;
        private bool _isEvaluating;
        private string _evaluationMessageString;
        private string _orderTotalText;

        protected ActivateStepViewModel(ServerConfigWizardStateManager state) : base(state)
        {
            SystemVariants = new ObservableCollection<FeatureViewModel>();
            Features = new ObservableCollection<FeatureViewModel>();
        }

        public ObservableCollection<FeatureViewModel> SystemVariants { get; private set; }

        public ObservableCollection<FeatureViewModel> Features { get; private set; }

        public FeatureViewModel SelectedSystemVariant
        {
            get { return _selectedSystemVariant; }
            // Changing the variant recalculates the order total at once, so the total follows the
            // selection.
            set { _selectedSystemVariant = value; _SendPropertyChanged(nameof(SelectedSystemVariant)); _UpdateOrderTotal(); }
        }

        public bool NotActivated => !State.Activated;

        /// <summary>
        /// Set once the licence has been ordered and runs as an evaluation until it is activated.
        /// </summary>
        public bool IsEvaluating
        {
            get { return _isEvaluating; }
            set { _isEvaluating = value; _SendPropertyChanged(nameof(IsEvaluating)); }
        }

        public string EvaluationMessageString
        {
            get { return _evaluationMessageString; }
            set { _evaluationMessageString = value; _SendPropertyChanged(nameof(EvaluationMessageString)); }
        }

        public abstract decimal OrderTotal { get; }

        /// <summary>
        /// OrderTotal is formatted as currency with the format provider of the currency whose id is
        /// in _currencyId, cast to Currencies, and the derived postfix is appended.
        /// </summary>
        public string OrderTotalString => OrderTotal.ToString("C", Currency.GetFormatProvider((Currencies)_currencyId)) + _GetOrderTotalPostfix();

        public string OrderTotalText
        {
            get { return _orderTotalText; }
            set { _orderTotalText = value; _SendPropertyChanged(nameof(OrderTotalText)); }
        }

        protected override void _LoadValues()
        {
            // Both lists are emptied before reloading, so opening the step again does not
            // duplicate products or features.
            SystemVariants.Clear();
            Features.Clear();
            IsEvaluating = LicenseSchemaLogic.GetInstance().IsEvaluating;
            _LoadProductAndFeatures();
        }

        protected override void _OnExecuteNavigateNext()
        {
            _OnNext();
            base._OnExecuteNavigateNext();
        }

        protected abstract void _LoadProductAndFeatures();

        protected abstract void _UpdateOrderTotal();

        protected abstract string _GetOrderTotalPostfix();

        protected abstract void _OnNext();

        protected abstract LicenseActivator _GetLicenseActivator();

        protected abstract string _UpdateSchemaForActivation(string schema);

        /// <summary>
        /// Has the licence server activate the schema and stores the activated schema and its signature; a refused
        /// activation throws and stores nothing.
        /// </summary>
        protected void _ActivateAndSave(string schema)
        {
            // The derived step adapts the schema before it is sent. A null result, an error flag
            // or an empty key all count as refused, and the exception message then carries the
            // server's error text if there is any.
            var result = _GetLicenseActivator().Activate(_UpdateSchemaForActivation(schema));
            if (result == null || result.Error || string.IsNullOrEmpty(result.ActivationKey))
                throw new InvalidOperationException("Activation refused: " + result?.ErrorMessage);
            using (var pdb = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                // Writes to the Local server row; First throws when that row is missing, before
                // anything is saved.
                var server = pdb.Servers.First(s => s.ServerTypeId == ServerTypes.Local);
                server.LicenseSchema = result.UpdatedLicenseSchema;
                pdb.SetParameter(Parameters.LicenseSignature, result.ActivationKey);
                pdb.SaveChanges();
            }
            // Refreshed only after the save, so later licence reads see the activated schema.
            LicenseSchemaLogic.RefreshInstance();
        }
    }

    public abstract class FinalStepViewModel : ServerConfigWizardViewModelBase
    {
        private string _finalStepInfo;

        protected FinalStepViewModel(ServerConfigWizardStateManager state) : base(state)
        {
            // As with the welcome message, this override runs before the derived constructor's
            // body.
            _SetInfo();
        }

        public override Uri ViewPath => new Uri("pack://application:,,,/ralvaTra.Acquire.Controls;component/Config/Wizard/Pages/FinalStepPage.xaml");

        public string FinalStepInfo
        {
            get { return _finalStepInfo; }
            set { _finalStepInfo = value; _SendPropertyChanged(nameof(FinalStepInfo)); }
        }

        /// <summary>
        /// The command can always execute, and a new command object is created on each read.
        /// </summary>
        public Command OpenOrderPageCommand => new Command(() => true, ExecuteOpenOrderPage);

        protected abstract void ExecuteOpenOrderPage();

        protected abstract void _SetInfo();
    }
}
