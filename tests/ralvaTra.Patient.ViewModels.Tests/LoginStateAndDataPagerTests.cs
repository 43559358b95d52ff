/*
 * Tests for LoginState's reconnect and logout, for the certificate check that a login attempt
 * installs, and for DataPagerViewModel's page buttons. The reconnect test puts an already
 * cancelled token source into a private field by reflection, then runs Logout on a pool thread and
 * bounds the wait, so a hang fails the test instead of blocking the run. The certificate test
 * clears the process-wide ServicePointManager callback, calls the private static connect method so
 * that it installs its own callback, and restores the saved one in finally.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Logics;
using Xunit;

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// Logout while a reconnect is being cancelled.
    /// </summary>
    public class LoginStateReconnectTests
    {
        /// <summary>
        /// Subclass whose only job is to start the session as logged in; the Guid keeps the name
        /// given to the base constructor different for every test instance.
        /// </summary>
        private class LoggedInState : LoginState
        {
            public LoggedInState() : base("reconnect " + Guid.NewGuid())
            {
                IsLoggedIn = true;
            }
        }

        [Fact]
        public void LogoutReturnsWhenTheReconnectIsCancelledBeforeItsBodyRuns()
        {
            var login = new LoggedInState();
            // The reconnect picks up a source that is already cancelled, as when Logout cancels
            // before the thread pool has started the reconnect's body.
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            // GetField returns null if the private field is renamed, and the chained SetValue then
            // throws NullReferenceException, so a rename shows up here.
            typeof(LoginState).GetField("_reconnectCancellationTokenSource", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(login, cancelled);

            login.ReconnectAsync();
            // Logout runs on another thread so that Wait with a timeout can detect a deadlock;
            // calling it directly would hang the runner.
            var logout = System.Threading.Tasks.Task.Run(() => login.Logout());

            Assert.True(logout.Wait(TimeSpan.FromSeconds(10)));
            Assert.False(login.IsReconnecting);
        }
    }

    public class LoginStateCertificateTests
    {
        [Fact]
        public void TheLoginLeavesCertificatesOfOtherServersToTheStandardCheck()
        {
            var saved = ServicePointManager.ServerCertificateValidationCallback;
            // Cleared so that the callback read below can only be the one the connect attempt
            // installed, not one left by another test.
            ServicePointManager.ServerCertificateValidationCallback = null;
            try
            {
                var connection = new Connection { Host = "127.0.0.1", Port = 1, ConnectionScheme = Scheme.Https };
                // The array must match the private method's parameter list in order and count. The
                // connection points at port 1 on loopback, where no patient service is expected;
                // the resulting failure arrives as TargetInvocationException and is swallowed,
                // because only the installed callback is examined.
                var args = new object[] { "client", connection, "user", "password",
                    new BindingsFactory(BindingsFactory.Schemes.Https).CreatePatientBinding(), new FenmerioClientCertificateValidator(), "server", null };
                try { typeof(LoginState).GetMethod("_ConnectToPatientDataUP", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args); }
                catch (TargetInvocationException) { }

                // A self-signed certificate for CN=server, a name that matches neither host.
                var cert = new X509Certificate2(Convert.FromBase64String(
                    "MIIBezCCASWgAwIBAgIUUMcByDa1o6a6OrKuRT2LiATBRGAwDQYJKoZIhvcNAQELBQAwETEPMA0GA1UEAwwGc2VydmVyMCAXDTI2MTIxNjIzNDgwMVoYDzIxMjYxMTIyMjM0ODAxWjARMQ8wDQYDVQQDDAZzZXJ2ZXIwXDANBgkqhkiG9w0BAQEFAANLADBIAkEAtRIzj4qcX+f3a+5TWwFh/WFlk6+B+jrYZcOOkELC5FjoPxl3TLREFWQlTvUcN2v7A3EQ3gBiPxhEi+FI2E3z/QIDAQABo1MwUTAdBgNVHQ4EFgQUOlTF1415dl1B1Qfj41iagzAN5xowHwYDVR0jBBgwFoAUOlTF1415dl1B1Qfj41iagzAN5xowDwYDVR0TAQH/BAUwAwEB/zANBgkqhkiG9w0BAQsFAANBAABPa7cYvd1cOjxNLBIyFOV0vIr10yaHfa1ZxCSYn1efpfy0onDvoBkDF3v1GnUHDIdEbdRX8nmuJ20Y0JT0aOA="));
                var check = ServicePointManager.ServerCertificateValidationCallback;
                // The name mismatch is accepted for a request to the connection's own host, but a
                // request to any other host must be rejected.
                Assert.True(check(WebRequest.Create("https://127.0.0.1/PatientService"), cert, null, SslPolicyErrors.RemoteCertificateNameMismatch));
                Assert.False(check(WebRequest.Create("https://example.com/"), cert, null, SslPolicyErrors.RemoteCertificateNameMismatch));
            }
            finally
            {
                // Restored because the callback is static and applies to every request in the
                // process.
                ServicePointManager.ServerCertificateValidationCallback = saved;
            }
        }
    }

    /// <summary>
    /// Placed in the collection that ViewModelsFirst runs before all others.
    /// </summary>
    [Collection(ViewModelsFirst.Collection)]
    public class DataPagerTests
    {
        [Fact]
        public void ALongerListAfterAShortOneGetsTheFullSectionOfPageButtons()
        {
            var pager = new DataPagerViewModel();
            pager.PagesPerSection = 10;

            // Setting a short list first and then a longer one checks that the section of page
            // buttons grows back to the full ten.
            pager.TotalPages = 2;
            pager.TotalPages = 25;

            Assert.Equal(10, pager.PagesPerSection);
            Assert.Equal(10, pager.VisiblePages.Length);
        }
    }
}
