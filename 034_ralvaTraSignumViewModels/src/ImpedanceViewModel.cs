using System.Collections.Generic;
using System.Collections.ObjectModel;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Impedance results of the labels of a montage, judged against a threshold (kOhm). Used by
    /// the online impedance view, the acquire impedance screen and the impedance marker dialog.
    /// </summary>
    public class ImpedanceViewModel : ViewModelBase
    {
        private ImpedanceResults _impedanceResults;
        private double _threshold;

        public ImpedanceViewModel(ImpedanceResults impedanceResults, IEnumerable<Label> labels, double threshold)
        {
            Labels = new ObservableCollection<Label>();
            _impedanceResults = impedanceResults;
            _threshold = threshold;
            ResetLabels(labels);
        }

        public ObservableCollection<Label> Labels { get; private set; }

        public ImpedanceResults ImpedanceResults
        {
            get { return _impedanceResults; }
            set
            {
                _impedanceResults = value;
                _SendPropertyChanged("ImpedanceResults");
            }
        }

        public double Threshold
        {
            get { return _threshold; }
            set
            {
                if (_threshold == value) return;
                _threshold = value;
                _SendPropertyChanged("Threshold");
            }
        }

        /// <summary>
        /// Replaces the shown labels; null leaves the list empty.
        /// </summary>
        public void ResetLabels(IEnumerable<Label> labels)
        {
            Labels.Clear();
            if (labels != null)
            {
                foreach (var label in labels)
                    Labels.Add(label);
            }
            _SendPropertyChanged("Labels");
        }

        public void ClearLabels()
        {
            ResetLabels(null);
        }

        public bool HasLabels()
        {
            return Labels.Count > 0;
        }

        public override void Dispose()
        {
            Labels.Clear();
            _impedanceResults = null;
            base.Dispose();
        }
    }
}
