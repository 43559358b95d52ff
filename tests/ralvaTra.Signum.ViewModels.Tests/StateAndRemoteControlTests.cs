using Xunit;

namespace ralvaTra.Signum.ViewModels.Tests
{
    public class StateAndRemoteControlTests
    {
        [Fact]
        public void TogglingImpedanceModeWithoutARemoteSessionDoesNothing()
        {
            // No Connect has run, so there is no remote session yet; the command can still execute.
            var viewModel = new RemoteControlViewModel(new SessionState(), null);

            Assert.True(viewModel.ImpedanceModeCommand.CanExecute(null));
            var error = Record.Exception(() => viewModel.ImpedanceModeCommand.Execute(null));

            Assert.Null(error);
        }
    }
}
