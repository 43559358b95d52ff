using System;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using Xunit;

namespace ralvaTra.Signum.ViewModels.Tests
{
    /// <summary>A patient state without static data (its beds hold a WPF colour type).</summary>
    internal class BarePatientState : PatientStateManager
    {
        public BarePatientState() : base(null) { }
        protected override void _ClearStaticData() { }
    }

    /// <summary>A full reader state whose exam is closed as Close ends it and opened again.</summary>
    internal class ReopenedState : ReaderStateManager
    {
        public ReopenedState() : base(null, new BarePatientState(), Guid.NewGuid()) { }

        public void CloseExam() { _ExamClosed(); }

        public void LoadConfig() { _ConfigLoaded(); }

        public void OpenExam(TimeSpan length)
        {
            var start = new DateTime(2020, 1, 1);
            Segments.Add(new Segment(start, start + length));
            IsOpen = true;
        }
    }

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

        [Fact]
        public void TimeScaleShowsAnExamOpenedAfterAnotherWasClosed()
        {
            var state = new ReopenedState();
            var timeScale = new TimeScaleViewModel(state);

            state.CloseExam();
            state.OpenExam(TimeSpan.FromMinutes(1));

            Assert.Same(state.Segments, timeScale.Segments);
            Assert.Equal(TimeSpan.FromMinutes(1), timeScale.ExamDuration);
        }

        [Fact]
        public void DisposedSingleChannelControlIgnoresALaterConfigLoad()
        {
            var state = new ReopenedState();
            var viewModel = new SingleChannelControlViewModel(state, null);
            viewModel.Dispose();

            var error = Record.Exception(() => state.LoadConfig());

            Assert.Null(error);
            Assert.Null(viewModel.MontageViewModel);
        }
    }
}
