/*
 * Wraps an ImpedanceViewModel for online use and offers a fixed list of impedance thresholds.
 * Choosing a threshold forwards it to the wrapped view model's Threshold.
 */
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    public class OnlineImpedanceViewModel : SignumViewModelBase
    {
        private double[] _thresholds;
        public double[] Thresholds
        {
            get { return _thresholds; }
            set { this._thresholds = value; this._SendPropertyChanged("Thresholds"); }
        }

        double _selectedThreshold;
        public double SelectedThreshold
        {
            get { return this._selectedThreshold; }
            set
            {
                this._selectedThreshold = value;
                this._SendPropertyChanged("SelectedThreshold");
                // Forwards every assignment, so SignumImpedanceViewModel must exist before the
                // first set. The value is not checked against Thresholds.
                this.SignumImpedanceViewModel.Threshold = value;
            }
        }

        public ImpedanceViewModel SignumImpedanceViewModel { get; private set; }

        public OnlineImpedanceViewModel(SignumStateManager state, PatientStateManager patientState):base(state, patientState)
        {
            // Created before SelectedThreshold is set below, because that setter dereferences it.
            this.SignumImpedanceViewModel = new ImpedanceViewModel(new ImpedanceResults(), new Label[0], 38);

            this.Thresholds = new double[] { 2, 5, 10, 20, 50 };
            // The default, 5, is the second entry of Thresholds and reaches the impedance view
            // model through the setter.
            SelectedThreshold = 5;
        }

    }
}
