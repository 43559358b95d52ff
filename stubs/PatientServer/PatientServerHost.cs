// Stands in for the patient server's host (031 ralvaTra.Server, not in the repo): the IPatientData stand-in on
// net.tcp at the product's patient address (BindingsFactory), without security, which is what Mono's WCF offers.
using System;
using System.ServiceModel;
using ralvaTra.Patient.Data;

namespace ralvaTra.Server
{
    public class PatientServerHost : ServiceHost
    {
        public readonly PatientStore Store = new PatientStore();
        public readonly Uri Address;

        public PatientServerHost(string host, int port) : base(typeof(PatientService))
        {
            Address = new BindingsFactory(BindingsFactory.Schemes.NetTcp).CreatePatientEndpointUri(port, host);
            AddServiceEndpoint(typeof(IPatientDataOperations), CreateBinding(), Address);
        }

        public static NetTcpBinding CreateBinding()
        {
            return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue - 1 };
        }

        /// <summary>
        /// PatientServer [host [port [user password]...]]: serves until Enter is pressed.
        /// </summary>
        public static void Main(string[] args)
        {
            var server = new PatientServerHost(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : BindingsFactory.DefaultTcpPort);
            for (int i = 2; i + 1 < args.Length; i += 2)
                server.Store.AddUser(args[i], args[i + 1]);
            server.Open();
            Console.WriteLine("Patient server stand-in at " + server.Address + "; Enter ends it");
            Console.ReadLine();
            server.Close();
        }
    }
}
