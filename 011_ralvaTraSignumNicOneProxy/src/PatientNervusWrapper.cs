/*
 * Hosts RecorderCommunicatorProxy as a WCF service under IRecorderCommunicator and keeps it up for
 * as long as a given recorder process lives. The constructor stores the assembly and class names
 * in static properties of RecorderCommunicatorProxy, so every proxy instance the host creates sees
 * the same values, and it parses the recorder's process id. Start first hooks the recorder's
 * Exited event, then opens the host with a custom error handler and with exception details
 * included in faults. IsRunning goes false when Start fails, when the recorder exits, or when the
 * host faults.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.FileFormats.NicOne32;
using log4net;
using Toolbox.Utils.Wcf;

namespace ralvaTra.Signum.NicOneProxy
{
    public class PatientNervusWrapper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PatientNervusWrapper));

        private ServiceHost _host;
        private int _recorderProcessId;
        private Process _recorderProcess;
        public bool IsRunning { get; set; }

        public PatientNervusWrapper(string assemblyName, string className, string recProcId)
        {
            RecorderCommunicatorProxy.AssemblyName = assemblyName;
            RecorderCommunicatorProxy.ClassName = className;
            // If recProcId is not an integer, TryParse leaves the id at 0.
            int.TryParse(recProcId, out _recorderProcessId);
        }

        internal void Start()
        {
            try
            {
                _logger.Info("Start - Recorder processId: " + _recorderProcessId);

                IsRunning = true;
                // Done before the host is built: if the recorder process cannot be found, the
                // rethrown exception reaches the catch below and the host is never opened.
                _AddExitAction();

                _host = new ServiceHost(typeof(RecorderCommunicatorProxy));

                _host.AddServiceEndpoint(typeof(IRecorderCommunicator),
                                         PatientNervusWrapperPipeHelper.CreateBinding(false),
                                         PatientNervusWrapperPipeHelper.GetEndpoint().Uri);

                _host.Description.Behaviors.Add(new CustomErrorHandlerBase());

                ServiceDebugBehavior serviceDebugBehavior =
                    _host.Description.Behaviors.Find<ServiceDebugBehavior>();

                // Exception details are turned on whether or not a debug behavior already exists,
                // so faults sent to clients carry the server's exception information.
                if (serviceDebugBehavior == null)
                {
                    _host.Description.Behaviors.Add(
                                                    new ServiceDebugBehavior()
                                                    { IncludeExceptionDetailInFaults = true });
                }
                else
                {
                    if (!serviceDebugBehavior.IncludeExceptionDetailInFaults)
                    {
                        serviceDebugBehavior.IncludeExceptionDetailInFaults = true;
                    }
                }

                _host.Faulted += new EventHandler(_HostFaulted);

                _host.Open();

                foreach (var ep in _host.Description.Endpoints)
                {
                    _logger.Info("PatientNervusWrapper: Listening @ " + ep.Name + " on " + ep.Address);
                }
            }
            catch (Exception e)
            {
                _logger.Fatal("Can't start: ", e);
                IsRunning = false;
            }
        }
        private void _AddExitAction()
        {
            try
            {
                _recorderProcess = Process.GetProcessById(_recorderProcessId);
                // Without EnableRaisingEvents the Exited event is not raised.
                _recorderProcess.EnableRaisingEvents = true;
                _recorderProcess.Exited += new EventHandler(RecorderProcess_Exited);
            }
            catch (ArgumentException e)
            {
                _logger.Error("Recorder process not found ", e);
                throw;
            }

            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        private void RecorderProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                _logger.Info("RecorderProcess_Exited - exiting NicOneProxy");
                // The finally block clears IsRunning even if closing the host throws, so the
                // waiting loop in Main still ends.
                _host.Close();
            }
            finally
            {
                IsRunning = false;
            }
        }
        private void _HostFaulted(object sender, EventArgs e)
        {
            _logger.Info("Host Faulted!");
            IsRunning = false;
        }

    }
}
