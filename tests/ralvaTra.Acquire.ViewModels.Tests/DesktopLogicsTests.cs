/*
 * Checks that DualPatientData sends patient work to the desktop server until a remote server is
 * joined, and then to the remote. Each test instance opens two patient server hosts on free
 * loopback ports, both with the user tech / secret. They are logged into through
 * PatientDataSource, whose credentials travel as message headers, and both hosts are aborted in
 * Dispose.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ralvaTra.Acquire.ViewModels.PatientClientLogics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Server;
using Xunit;

namespace ralvaTra.Acquire.ViewModels.Tests
{
    using Patient = ralvaTra.Patient.Data.Patient;

    /// <summary>
    /// DualPatientData joins the workstation's desktop patient server with the remote main server. Both
    /// are the in-memory patient server stand-in (stubs/PatientServer) over net.tcp on 127.0.0.1, each
    /// reached through PatientDataSource, the base of DesktopPatientData (whose own Message-security
    /// channel Mono's WCF cannot open).
    /// </summary>
    public class DesktopLogicsTests : IDisposable
    {
        private readonly PatientServerHost _desktop = _Host();
        private readonly PatientServerHost _remote = _Host();

        private static PatientServerHost _Host()
        {
            // Port 0 makes the system choose a free port, and the listener is stopped so the host
            // can bind it. Another process could still take the port in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new PatientServerHost("127.0.0.1", port);
            server.Store.AddUser("tech", "secret");
            server.Open();
            return server;
        }

        public void Dispose()
        {
            _desktop.Abort();
            _remote.Abort();
        }

        private static PatientDataSource _LoggedIn(PatientServerHost server)
        {
            // The channel uses the host's own binding and address, so client and server agree on
            // the transport.
            var channel = new ChannelFactory<IPatientData>(PatientServerHost.CreateBinding(), new EndpointAddress(server.Address)).CreateChannel();
            var source = new PatientDataSource { DataSource = channel };
            // Headers added inside this scope go only with calls made in it, so the credentials
            // accompany Connected.
            using (new OperationContextScope((IContextChannel)channel))
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("UserName", PatientService.CredentialsNamespace, "tech"));
                OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("Password", PatientService.CredentialsNamespace, "secret"));
                Assert.True(source.Connected());
            }
            return source;
        }

        [Fact]
        public void PatientsAreMadeOnTheDesktopServerAndCallsGoToTheRemoteOnceItIsJoined()
        {
            // Null is passed as the constructor argument, and the desktop source is set directly.
            var dual = new DualPatientData(null) { DesktopPatientData = _LoggedIn(_desktop) };
            try
            {
                Assert.Equal(_desktop.Store.ServerId, dual.DesktopServerId);
                // The patient goes only to the desktop store while no remote is set.
                Assert.True(dual.InsertPatient(new Patient { PatientId = Guid.NewGuid(), Id = "P-1", LastName = "Aho" }));
                Assert.Single(_desktop.Store.FindPatients(null));
                Assert.Empty(_remote.Store.FindPatients(null));

                dual.RemotePatientData = _LoggedIn(_remote);
                // Once the remote is joined, the server id comes from the remote store.
                Assert.Equal(_remote.Store.ServerId, dual.RemoteServerId);
                Assert.True(dual.Ping());

                // With the remote server gone the call fails, though the desktop server still answers.
                _remote.Abort();
                // Ping goes to the remote once it is set, so aborting the remote makes it throw.
                Assert.ThrowsAny<Exception>(() => dual.Ping());
                Assert.True(dual.DesktopPatientData.Ping());
            }
            finally
            {
                // Runs even after a failed assertion, so the logged-in sources are ended before
                // Dispose aborts the hosts.
                dual.Logout();
            }
        }
    }
}
