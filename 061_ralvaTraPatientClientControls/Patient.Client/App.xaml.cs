using System.ServiceModel;
using log4net.Config;
using ralvaTra.Patient.Client.Controls;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.Client
{
    /// <summary>
    /// Patient.Client: one per user; AppCommon hosts the patient client, the tray window shows its state.
    /// </summary>
    public partial class App : AppCommon
    {
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            XmlConfigurator.Configure();
            base.OnStartup(e);
        }

        /// <summary>
        /// The patient client at the address PatientStateManager connects to.
        /// </summary>
        protected override ServiceHost _CreateHost()
        {
            var host = base._CreateHost();
            host.AddServiceEndpoint(typeof(IPatientClient), new NetNamedPipeBinding(), "net.pipe://localhost/ieeg/patientClient");
            return host;
        }
    }
}
