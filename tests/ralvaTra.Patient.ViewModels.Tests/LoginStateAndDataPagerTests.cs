using System;
using System.Reflection;
using System.Threading;
using ralvaTra.Patient.Client.Logics;
using Xunit;

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// Logout while a reconnect is being cancelled.
    /// </summary>
    public class LoginStateReconnectTests
    {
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
            typeof(LoginState).GetField("_reconnectCancellationTokenSource", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(login, cancelled);

            login.ReconnectAsync();
            var logout = System.Threading.Tasks.Task.Run(() => login.Logout());

            Assert.True(logout.Wait(TimeSpan.FromSeconds(10)));
            Assert.False(login.IsReconnecting);
        }
    }

    [Collection(ViewModelsFirst.Collection)]
    public class DataPagerTests
    {
        [Fact]
        public void ALongerListAfterAShortOneGetsTheFullSectionOfPageButtons()
        {
            var pager = new DataPagerViewModel();
            pager.PagesPerSection = 10;

            pager.TotalPages = 2;
            pager.TotalPages = 25;

            Assert.Equal(10, pager.PagesPerSection);
            Assert.Equal(10, pager.VisiblePages.Length);
        }
    }
}
