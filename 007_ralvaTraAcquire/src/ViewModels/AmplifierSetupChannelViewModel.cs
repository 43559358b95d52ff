/*
 * Wraps one input row for the channel tab together with its label and sampling-rate choices. Both
 * sequences are copied into observable collections, and every change of the row is re-raised as a
 * change of this view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// View Model for the Amplifier Setup "Channel" tab
    /// </summary>
    public class AmplifierSetupChannelViewModel : ViewModelBase
    {
        private AmplifierSetupInputDataGridItem _channel;
        private ObservableCollection<string> _labels;
        private ObservableCollection<SamplingRateViewModel> _samplingRates;

        public AmplifierSetupInputDataGridItem Channel
        {
            get { return _channel; }
            set
            {
                _channel = value;
                _SendPropertyChanged("Channel");
            }
        }

        public ObservableCollection<String> Labels
        {
            get { return _labels; }
            set
            {
                _labels = value;
                _SendPropertyChanged("Labels");
            }
        }

        public ObservableCollection<SamplingRateViewModel> SamplingRates
        {
            get { return _samplingRates; }
            set
            {
                _samplingRates = value;
                _SendPropertyChanged("SamplingRates");
            }
        }

        public AmplifierSetupChannelViewModel
        (
            AmplifierSetupInputDataGridItem channel, 
            IEnumerable<String> labels, 
            IEnumerable<SamplingRateViewModel> samplingRates
        )
        {
            // A null channel is rejected before any subscription is made.
            if (channel == null)
                throw new ArgumentNullException("argument channel cannot be null");

            // Forwards each change of the row under the same property name. The handler captures
            // this view model, so the row keeps it reachable while it is subscribed.
            channel.PropertyChanged += (sender, e) => _SendPropertyChanged(e.PropertyName);

            Channel = channel;
            // Copies the given sequences into new collections; a null labels or samplingRates
            // throws ArgumentNullException from the collection constructor.
            Labels = new ObservableCollection<String>(labels);
            SamplingRates = new ObservableCollection<SamplingRateViewModel>(samplingRates);
        }
    }
}
