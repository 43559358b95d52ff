using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Server;
using Xunit;

namespace ralvaTra.Patient.ViewModels.Tests
{
    using Patient = ralvaTra.Patient.Data.Patient;

    /// <summary>
    /// The patient data paths against the patient server stand-in (stubs/PatientServer) over net.tcp.
    /// Under Mono the product's own channel (BindingsFactory's Message-security patient binding) cannot
    /// be used, and PatientStateManager and Centrum's exam/user calls need 025 types that do not load,
    /// so the tests drive the classes those paths go through: PatientDataSource (the state manager's
    /// data source) and PatientClientSource (Centrum's client source).
    /// </summary>
    public class PatientServerStandInTests : IDisposable
    {
        private readonly PatientServerHost _server;

        public PatientServerStandInTests()
        {
            TestFolders.Use();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = new PatientServerHost("127.0.0.1", port);
            _server.Store.AddUser("doctor", "secret");
            _server.Open();
        }

        public void Dispose()
        {
            _server.Abort();
        }

        private IPatientData _Channel()
        {
            return new ChannelFactory<IPatientData>(PatientServerHost.CreateBinding(), new EndpointAddress(_server.Address)).CreateChannel();
        }

        /// <summary>
        /// Connected() is the product's first call of a session; the credentials go with it.
        /// </summary>
        private static bool _Login(IPatientData channel, PatientDataSource source, string user, string password)
        {
            using (new OperationContextScope((IContextChannel)channel))
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("UserName", PatientService.CredentialsNamespace, user));
                OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("Password", PatientService.CredentialsNamespace, password));
                return source.Connected();
            }
        }

        private static Patient _Patient(string id, string lastName)
        {
            return new Patient { PatientId = Guid.NewGuid(), Id = id, LastName = lastName, FirstName = "Anna" };
        }

        [Fact]
        public void TheDataSourceLogsInLoadsThePatientListAndLogsOut()
        {
            var channel = _Channel();
            var source = new PatientDataSource { DataSource = channel };
            _server.Store.InsertPatient(_Patient("P-2", "Berg"));
            _server.Store.InsertPatient(_Patient("P-1", "Aho"));

            Assert.True(_Login(channel, source, "doctor", "secret"));
            Assert.False(source.IsActivated());
            Assert.Equal(new[] { "Aho", "Berg" }, Array.ConvertAll(source.GetPatients(new Patient()), p => p.LastName));

            source.Logout();
            Assert.Throws<FaultException>(() => source.GetPatients(new Patient()));
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            var channel = _Channel();
            var source = new PatientDataSource { DataSource = channel };

            // Mono's WCF sends every service FaultException as InternalServiceFault (code and reason lost),
            // so the refusal is told apart by the same session then logging in with the right password.
            Assert.Throws<FaultException>(() => _Login(channel, source, "doctor", "wrong"));
            Assert.Throws<FaultException>(() => source.GetPatients(new Patient()));
            Assert.True(_Login(channel, source, "doctor", "secret"));
        }

        [Fact]
        public void CentrumsClientSourceRegistersAndFindsAPatient()
        {
            var channel = _Channel();
            var client = new PatientClientSource("stand-in " + Guid.NewGuid());
            client.ClientLogics.LoginState.PatientData = channel;
            Assert.True(_Login(channel, client, "doctor", "secret"));
            var patient = _Patient("P-7", "Carlsson");

            Assert.True(client.InsertPatient(patient));
            Assert.False(client.InsertPatient(patient));

            var found = client.GetPatients(new Patient { Id = "P-7", LastName = "carl" });
            Assert.Equal(patient.PatientId, Assert.Single(found).PatientId);
            Assert.Empty(client.GetPatients(new Patient { Id = "P-7", LastName = "Berg" }));
        }
    }
}
