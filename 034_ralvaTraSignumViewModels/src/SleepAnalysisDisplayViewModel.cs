/*
 * Mirrors the shared state's SleepAnalysis into a bindable property and reloads the state's pager
 * whenever a non-null analysis arrives; the subscription made in the constructor is removed in
 * Dispose.
 */
using ralvaTra.Signum.Data;
using System.ComponentModel;

namespace ralvaTra.Signum.ViewModels
{
    public class SleepAnalysisDisplayViewModel : SignumViewModelBase
    {
        private SleepStages _sleepAnalysis;

        /// <summary>
        /// SleepStages data-model
        /// </summary>
        public SleepStages SleepAnalysis
        {
            get { return _sleepAnalysis; }
            set
            {
                _sleepAnalysis = value;
                _SendPropertyChanged(nameof(SleepAnalysis));
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="state"></param>
        public SleepAnalysisDisplayViewModel(SignumStateManager state) : base(state)
        {
            State.PropertyChanged += _StatePropertyChanged;
        }

        public override void Dispose()
        {
            // Detaching here stops the state from updating a disposed view model.
            State.PropertyChanged -= _StatePropertyChanged;
            base.Dispose();
        }

        private void _StatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SignumStateManager.SleepAnalysis))
            {
                // A null analysis is still copied, which clears the display, but the pager is
                // reloaded only for actual data.
                SleepAnalysis = State.SleepAnalysis;

                if (SleepAnalysis != null)
                {
                    State.PagerManager.Reload();
                }
            }
        }
    }
}
