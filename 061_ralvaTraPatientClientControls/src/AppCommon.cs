/*
 * Serves as a WPF application base that, at startup, registers view models and services, redirects
 * console output to a view model and, on a worker thread, opens a named-pipe WCF host to keep a
 * single running client. The host thread first probes any existing pipe: a true Ping reply exits
 * this process, otherwise the other side is told to close. Same-user Patient.Client.exe processes
 * are then killed before the host opens and _waitForHostStart is signalled. Startup failures lead
 * to a delayed main-window close, and ShutdownApp tears down window, host and subclass cleanup in
 * that order.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Security.Authentication;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Client.Controls.ViewModels;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.ViewModels.Logics;
using log4net;
using Unity;
using Toolbox.Utils;
using Toolbox.Utils.CustomEventArgs;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.Wcf;
using Task = System.Threading.Tasks.Task;

namespace ralvaTra.Patient.Client.Controls
{
    public class AppCommon : Application
    {
        #region Private Fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(AppCommon));
        /// <summary>
        /// Assigned on the host worker thread in _InitHost and cleared by _CloseHost, so it stays
        /// null until that thread has run.
        /// </summary>
        private ServiceHost _host;

        /// <summary>
        /// Manual reset, so once set after a successful host Open it stays signalled and releases
        /// every current and later waiter.
        /// </summary>
        protected EventWaitHandle _waitForHostStart = new EventWaitHandle(false, EventResetMode.ManualReset);
        private MessageWriter _messageWriter;
        #endregion

        #region Ctor and Initialization
        public AppCommon()
        {

            // Makes bound and formatted text in every FrameworkElement use the current culture
            // instead of the WPF default en-US. WPF allows this metadata override only once per
            // type per AppDomain.
            FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            ApplicationLanguages.ApplySelectedLanguage();
        }

        public ClientLogics ClientLogics
        {
            get { return _GetClientSource(String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName)).ClientLogics; }
        }

        /// <summary>
        /// Virtual so a subclass can supply its own source type for the ClientLogics property.
        /// </summary>
        protected virtual PatientClientSource _GetClientSource(string userName)
        {
            return new PatientClientSource(userName);
        }

        protected override void OnStartup(StartupEventArgs e)
        {

            //---------------------------------------------
            // Pass any unobserved async operation exception
            // to the standard error handler
            //---------------------------------------------
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                // The AggregateException may wrap several failures. Each is logged on its own so
                // none is hidden behind the outer wrapper.
                foreach (var exception in args.Exception.InnerExceptions)
                {
                    _logger.Error("Some async operation has failed and was unobserved", exception);
                }

                // Marking the exceptions observed keeps the runtime's unobserved-exception
                // escalation policy from acting on them.
                args.SetObserved();
            };

            // Registered before the view models are built, so the message box service is already
            // available during their construction.
            ServiceContainer.Current.AddService<IMessageBoxService>(new Logics.ViewModelServices.UIServices());
            var stateManager = _InitViewModels();
            
            try
            {
                // The company info download runs only when connections are configured. Any
                // exception is only logged and startup continues.
                if (stateManager.LoginViewModel.ConnectionsViewModel.Connections != null)
                {
                    var companyInfoHelper = new CompanyInfoHelper();
                    companyInfoHelper.DownloadCompanyInfoAsync(stateManager.LoginViewModel.ConnectionsViewModel.Connections);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            // Console redirection needs the ClientNotifierViewModel registered by _InitViewModels,
            // so it has to come after that call.
            _InitLogging();

            try
            {
                // _InitHost only starts a thread, so this catch sees failures in starting that
                // thread or the connection task. Errors inside the host thread are handled there.
                _InitHost(e.Args);

                //---------------------------------------------
                // This process would take some time
                // So we dont want to stall the app launch process
                //---------------------------------------------
                Task.Factory.StartNew(stateManager.InitializeConnection);

            }
            catch (Exception ex)
            {
                _logger.Error("Error when starting PatientClient: ", ex);
                _logger.Warn("Shutdown in 3 secs");
                // Runs on its own thread so OnStartup can finish and the UI can appear before the
                // close happens three seconds later.
                new Thread(_RunDelayedShutdown).Start();
            }

            // Called last so Startup event handlers see all the services and registrations made
            // above.
            base.OnStartup(e);
        }

        private void _RunDelayedShutdown()
        {
            // The close is marshalled through the dispatcher because MainWindow belongs to the UI
            // thread. If no main window exists yet, the resulting exception is logged.
            Thread.Sleep(3000);
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    MainWindow.Close();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }

            }));

        }

        //--------------------------------------------------------------
        private void _InitHost(string[] args)
        {
            // Runs on a separate thread so probing the pipe, enumerating processes and opening the
            // host do not block the UI launch.
            new Thread(() =>
            {

                _logger.Info("Starting PatientClient ...");

                _host = _CreateHost();
                // Any later fault of the host ends the process through _HostFaulted.
                _host.Faulted += _HostFaulted;

                //---------------------------------------------
                // Is there a another Patient.Client
                // running under a different user than this instance?
                //---------------------------------------------
                try
                {
                    var binding = new NetNamedPipeBinding();
                    var callBackClient = new CallbackClient();
                    // Connects to the same address the new host will listen on, taken from its
                    // first endpoint. The duplex contract needs a callback object even for this
                    // probe.
                    var wcfClient = new DuplexChannelFactory<IPatientClient>(callBackClient, binding, _host.Description.Endpoints[0].Address);
                    var channel = wcfClient.CreateChannel();
                    //---------------------------------------------
                    // Also, does the other (answering) Patient.Client belong to the same user?
                    // If so - close down this instance of Patient.Client
                    //---------------------------------------------
                    var isSameUser = channel.Ping();

                    if (isSameUser)
                        Environment.Exit(0);
                    else //different user - the other instance is going away
                    {
                        _logger.Warn("Forcing Patient.Client.exe to shut down!");
                        // Reached when Ping returns false: the answering instance is asked to
                        // close and this one continues to open its own host.
                        channel.ForceClosePatientClient();
                    }
                }
                catch
                {
                }

                //---------------------------------------------
                // End any Patient.Client application instances 
                // running under the same userId as this instance
                //---------------------------------------------
                _EndAllOtherPatientClients();

                //---------------------------------------------
                // If we've made it this far 
                // It's time to instanciate the named pipe host.
                // If there already is a named pipe host from 
                // another Patient.Client instance running as the same user 
                // then the AddressAlreadyInUseException will be thrown
                //---------------------------------------------

                try
                {
                    // Behaviors and serializer settings have to be added before Open, because the
                    // host description is applied when the host opens.
                    _host.Description.Behaviors.Add(new CustomErrorHandlerBase());

                    foreach (var operationDescription in _host.Description.Endpoints[0].Contract.Operations)
                    {
                        var dataContractBehavior = operationDescription.Behaviors.Find<DataContractSerializerOperationBehavior>();

                        // Raises the object-graph item limit for every operation of the first
                        // endpoint, so large replies are not cut off by the serializer's default
                        // quota.
                        dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue - 1;
                    }
                    _host.Open();
                    // Signalled only after Open succeeds, so waiters never run against an unopened
                    // host.
                    _waitForHostStart.Set();
                    _logger.Info("PatientClient Named Pipe started!");
                    _logger.Info("PatientClient Running!");
                }
                catch (AddressAlreadyInUseException ext)
                {
                    // Another process already owns the pipe address, so this instance leaves
                    // quietly with exit code 0.
                    _logger.Fatal(ext);
                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    _logger.Error("An unexpected exception occurred while opening the named pipe. Patient.Client will now exit: ", ex);
                    // Any other failure to open the pipe ends the process with code -1, which
                    // marks it apart from the duplicate-instance exit.
                    Environment.Exit(-1);
                }
            }).Start();
        }

        //----------------------------------------------------------
        protected virtual ServiceHost _CreateHost()
        {
            // Created with no base addresses. _InitHost reads Endpoints[0], so any host returned
            // here must already describe at least one endpoint.
            return new ServiceHost(typeof(PatientClientSource), new Uri[0]);
        }

        //----------------------------------------------------------
        private static void _EndAllOtherPatientClients()
        {
            // Uses the defaults: it only matches processes owned by the current user and skips
            // this process.
            KillProcessByName("Patient.Client.exe");
        }

        //----------------------------------------------------------
        // Mid air collisions!
        //----------------------------------------------------------
        private void _HostFaulted(object sender, EventArgs e)
        {
            // Exits immediately with code 0 when the host enters the Faulted state.
            Environment.Exit(0);
        }

        //--------------------------------------------------------------
        public void ShutdownApp()
        {
            // Switching to explicit shutdown first keeps the main-window close from ending the
            // application before the host is closed and cleanup has run.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            MainWindow.Close();
            _CloseHost();
            _CleanUp();
            Shutdown();
        }

        //----------------------------------------------------------
        protected virtual void _CloseHost()
        {
            if (_host != null)
            {
                // Nulling the field after Close makes repeated calls no-ops.
                _host.Close();
                _host = null;
            }
        }

        //----------------------------------------------------------
        protected virtual void _CleanUp()
        {
        }

        //----------------------------------------------------------
        // Setup console and other trace output to be directed to
        // The UI "ConsoleView"

        private void _InitLogging()
        {
            try
            {
                var path = CommonPaths.LocalAppData;

                _messageWriter = new MessageWriter();
                _messageWriter.ConsoleMessageArrived += _ConsoleMessageArrived;

                // From here on, Console writes anywhere in the process go to the MessageWriter and
                // raise ConsoleMessageArrived. If setup fails, the console keeps its default
                // output.
                Console.SetOut(_messageWriter);
            }
            catch
            {

            }
        }

        private void _ConsoleMessageArrived(object sender, MessageEventArgs e)
        {
            try
            {
                // Resolves the notifier instance registered in _InitViewModels and assigns it the
                // latest message. This can run on whatever thread wrote to the console.
                UnityResolver.UnityContainer.Resolve<ClientNotifierViewModel>().ConsoleText = e.Message;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private PatientClientStateManager _InitViewModels()
        {
            //---------------------------------------------
            // Get reference to the PatientData wich is a container for Patient Model entities and the iConn interface
            //---------------------------------------------
            var patientData = new PatientDataSource();
            // Registration order follows the dependencies: the state manager takes patientData,
            // and the task and notifier view models take the state manager.
            UnityResolver.UnityContainer.RegisterInstance<IPatientData>(patientData);

            //---------------------------------------------
            // Create an instance of the common Patient State Manager
            //---------------------------------------------
            var stateManager = new PatientClientStateManager(patientData);
            UnityResolver.UnityContainer.RegisterInstance<PatientStateManager>(stateManager);

            //---------------------------------------------
            // Register the Task Progress service
            //---------------------------------------------

            var taskSvc = new TaskProgressViewModel2(patientData, stateManager);

            ServiceContainer.Current.AddService<ITasksService>(taskSvc);

            //---------------------------------------------
            // Common view representing ClientStatus.GetUnprocessed part and the traytoolTip thing for the desktop icon
            //---------------------------------------------
            
            var clientNotifierVm = new ClientNotifierViewModel(stateManager);
            // The same notifier instance is registered in Unity by its concrete type and in
            // ServiceContainer as IConsoleViewModel, so console text and consumers share one
            // object.
            UnityResolver.UnityContainer.RegisterInstance(clientNotifierVm);
            ServiceContainer.Current.AddService<IConsoleViewModel>(clientNotifierVm);
            return stateManager;
        }

        /// <summary>
        /// By default it kills only matching processes owned by the current Windows user and spares
        /// the calling process. Any exception is logged and ends the whole pass.
        /// </summary>
        public static void KillProcessByName(string processName, bool currentUserOnly = true, bool skipCurrentProcess = true)
        {

            try
            {
                string userName = null;

                if (currentUserOnly)
                {
                    var user = System.Security.Principal.WindowsIdentity.GetCurrent();
                    // A null identity is thrown as an exception, which the outer catch logs, so no
                    // process is killed.
                    if (user == null)
                        throw new InvalidCredentialException("No current user?!");

                    userName = user.Name;
                }

                // Escapes backslashes and apostrophes for the WQL string literal, e.g. "a'b.exe"
                // becomes "a\'b.exe". A null name becomes an empty match.
                var escapedName = (processName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                // Win32_Process Name is the executable file name, so the match is exact on that
                // name and does not consider the path.
                var query = new SelectQuery("Win32_Process", "Name = '" + escapedName + "'");
                var searcher = new ManagementObjectSearcher(query);
                var processList = searcher.Get();

                if (processList.Count == 0)
                    return;

                var procId = -1;

                //---------------------------------------------
                // Get current process ID to prevent self destruction
                //---------------------------------------------
                using (var process = Process.GetCurrentProcess())
                {
                    procId = process.Id;
                }

                foreach (ManagementObject process in processList)
                {
                    // ProcessId comes back from WMI as an unsigned value and is converted for
                    // comparison with the current process Id.
                    var pid = Convert.ToInt32(process["ProcessId"]);
                    //---------------------------------------------
                    // Skip myself ...
                    //---------------------------------------------
                    if (skipCurrentProcess && pid == procId)
                        continue;

                    // If the process has already exited, this throws, and the outer catch stops
                    // the loop for the remaining entries.
                    var proc = Process.GetProcessById(pid);

                    try
                    {
                        //---------------------------------------------
                        // If the processes is running under a specific user...
                        //---------------------------------------------
                        if (currentUserOnly)
                        {
                            var args = new object[2];

                            process.InvokeMethod("GetOwner", args);

                            var userString = (string)args[0];
                            var domainString = (string)args[1];

                            if (!string.IsNullOrEmpty(domainString))
                            {
                                userString = string.Format("{0}\\{1}", domainString, userString);
                            }

                            // The ordinal comparison is case-sensitive, so an owner differing from
                            // the current identity only in letter case is left running.
                            if (string.CompareOrdinal(userString, userName) != 0)
                                continue;

                        }

                        //---------------------------------------------
                        // then kill it!                       
                        //---------------------------------------------
                        proc.Kill();

                    }
                    finally
                    {
                        if (proc != null)
                            proc.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("### Error killing process", ex);
            }
        }
        #endregion
    }
}
