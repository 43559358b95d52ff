/*
 * Holds one amplifier input row together with its own copies of the label names and sampling rates
 * the row can choose from, for data binding. The constructor rejects a null channel and re-raises
 * every change the channel reports under the same property name, so bindings on this view model
 * refresh when the row changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.Amplifier
{
  public class AmplifierSetupChannelViewModel : ViewModelBase
  {
    private AmplifierSetupInputDataGridItem _channel;
    public AmplifierSetupInputDataGridItem Channel
    {
      get { return _channel; }
      set { _channel = value; _SendPropertyChanged("Channel"); }
    }

    private ObservableCollection<string> _labels;
    public ObservableCollection<String> Labels
    {
      get { return _labels; }
      set { _labels = value; _SendPropertyChanged("Labels"); }
    }

    private ObservableCollection<SamplingRateViewModel> _samplingRates;
    public ObservableCollection<SamplingRateViewModel> SamplingRates
    {
      get { return _samplingRates; }
      set { _samplingRates = value; _SendPropertyChanged("SamplingRates"); }
    }

    public AmplifierSetupChannelViewModel(AmplifierSetupInputDataGridItem channel, IEnumerable<string> labels, IEnumerable<SamplingRateViewModel> samplingRates)
    {
      if (channel == null)
      {
        throw new ArgumentNullException("argument channel cannot be null");
      }

      // Subscribed before Channel is assigned. The handler keeps this view model reachable for as
      // long as the channel lives.
      channel.PropertyChanged += (sender, e) => _SendPropertyChanged(e.PropertyName);

      Channel = channel;
      // Both sequences are copied into new collections, and a null argument makes the collection
      // constructor throw ArgumentNullException.
      Labels = new ObservableCollection<string>(labels);
      SamplingRates = new ObservableCollection<SamplingRateViewModel>(samplingRates);
    }
  }
}
