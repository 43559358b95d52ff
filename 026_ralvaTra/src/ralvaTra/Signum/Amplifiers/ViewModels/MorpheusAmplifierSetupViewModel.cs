/*
 * Builds the data behind the setup screen of one amplifier model, on top of a shared setup base
 * view model. The constructor wraps the input collections in collection views that are sorted by
 * AmplifierInputOrder or filtered by input name. _SetPossibleInputs fills the collections from the
 * selected setup's amplifier inputs. It merges each FENVEZA, AC poly and DC poly triple into one
 * combined row and drops the separate entries that the base class made for those triples. Hardware
 * channels 13–24 and 113–124 pair up as one physical input, so a setting on one channel is copied
 * to its partner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using log4net;

using System.Windows.Data;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Amplifier;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Acquire.ViewModels.Logics;
using System.Windows.Controls;
using System.ComponentModel;

namespace ralvaTra.Signum.Amplifiers.ViewModels
{
  /// <summary>
  /// Setup view model for one amplifier model: FENVEZA, AC and DC poly inputs sharing an input index
  /// are shown as one combined row, lone DC inputs and Xpod inputs are listed separately.
  /// </summary>
  internal class MorpheusAmplifierSetupViewModel : GeneralStratusAmplifierSetupViewModel
  {
    private static ILog _logger = LogManager.GetLogger(typeof(MorpheusAmplifierSetupViewModel));

    #region Fields

    /// <summary>
    /// Combined rows, one per input index that holds a FENVEZA, an AC poly and a DC poly input.
    /// </summary>
    private ObservableCollection<SetupFENVEZAAndPolyChannelViewModel> _fenvezaAndPolyInputs;
    /// <summary>
    /// DC poly inputs that are the only amplifier input at their index.
    /// </summary>
    private ObservableCollection<SetupDCChannelViewModel> _dcOnlyInputs;

    /// <summary>
    /// These public fields are the same objects returned by the matching properties below.
    /// </summary>
    public CollectionViewSource _fenvezaOnlyInputsViewSource;
    public CollectionViewSource _dcOnlyInputsViewSource;
    public CollectionViewSource _polyOnlyInputsViewSource;
    public CollectionViewSource _fenvezaAndPolyInputsViewSource;
    #endregion Fields

    #region Constructors

    /// <summary>
    /// FENVEZAInputs, PolyInputs and XpodInputs come from the base class and must already exist
    /// here, because each view source captures the collection instance it is given.
    /// </summary>
    public MorpheusAmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
      : base(configCache, perspectiveSelector, proxy)
    {
      _fenvezaOnlyInputsViewSource = new CollectionViewSource() { Source = FENVEZAInputs };
      // The sort key is a property name given as a string, so it must match the
      // AmplifierInputOrder property on the row types.
      _fenvezaOnlyInputsViewSource.SortDescriptions.Add(new SortDescription("AmplifierInputOrder", ListSortDirection.Ascending));
      _polyOnlyInputsViewSource = new CollectionViewSource() { Source = PolyInputs };
      _polyOnlyInputsViewSource.SortDescriptions.Add(new SortDescription("AmplifierInputOrder", ListSortDirection.Ascending));

      FENVEZAAndPolyInputs = new ObservableCollection<SetupFENVEZAAndPolyChannelViewModel>();
      FENVEZAAndPolyInputs.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_InputsCollectionChanged);
      _fenvezaAndPolyInputsViewSource = new CollectionViewSource() { Source = FENVEZAAndPolyInputs };
      _fenvezaAndPolyInputsViewSource.SortDescriptions.Add(new SortDescription("AmplifierInputOrder", ListSortDirection.Ascending));

      DCOnlyInputs = new ObservableCollection<SetupDCChannelViewModel>();
      DCOnlyInputs.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_InputsCollectionChanged);
      _dcOnlyInputsViewSource = new CollectionViewSource() { Source = DCOnlyInputs };
      _dcOnlyInputsViewSource.SortDescriptions.Add(new SortDescription("AmplifierInputOrder", ListSortDirection.Ascending));

      // Three views share one XpodInputs collection, and each one shows only the input that its
      // filter accepts.
      _Xpod_SpO2_Inputs = new CollectionViewSource() { Source = XpodInputs };
      _Xpod_SpO2_Inputs.Filter += _onlySpO2;
      _Xpod_Pulse_Inputs = new CollectionViewSource() { Source = XpodInputs };
      _Xpod_Pulse_Inputs.Filter += _onlyPulse;
      _Xpod_Pleth_Inputs = new CollectionViewSource() { Source = XpodInputs };
      _Xpod_Pleth_Inputs.Filter += _onlyPleth;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Assigning a new collection raises PropertyChanged, but FENVEZAAndPolyInputsViewSource and
    /// the CollectionChanged handler stay on the instance created in the constructor.
    /// </summary>
    public ObservableCollection<SetupFENVEZAAndPolyChannelViewModel> FENVEZAAndPolyInputs
    {
      get { return _fenvezaAndPolyInputs; }
      set
      {
        _fenvezaAndPolyInputs = value;
        _SendPropertyChanged("FENVEZAAndPolyInputs");
      }
    }

    public ObservableCollection<SetupDCChannelViewModel> DCOnlyInputs
    {
      get { return _dcOnlyInputs; }
      set
      {
        _dcOnlyInputs = value;
        _SendPropertyChanged("DCOnlyInputs");
      }
    }
    public CollectionViewSource FENVEZAOnlyInputsViewSource { get => _fenvezaOnlyInputsViewSource; set => _fenvezaOnlyInputsViewSource = value; }
    public CollectionViewSource DCOnlyInputsViewSource { get => _dcOnlyInputsViewSource; set => _dcOnlyInputsViewSource = value; }
    public CollectionViewSource PolyOnlyInputsViewSource { get => _polyOnlyInputsViewSource; set => _polyOnlyInputsViewSource = value; }
    public CollectionViewSource FENVEZAAndPolyInputsViewSource { get => _fenvezaAndPolyInputsViewSource; set => _fenvezaAndPolyInputsViewSource = value; }
    public override Orientation SamplingRateAndDCViewOrientation { get { return Orientation.Horizontal; } }

    #endregion Properties

    #region Protected methods

    /// <summary>
    /// Rejects every item unless it is an aux input whose name equals shortName, ignoring case. For
    /// an accepted input it trims the input's own Labels, so the filter changes the item each time
    /// the view is refreshed. Index 0 is always kept. Every other label is dropped unless its
    /// description is named longName. For example, with labels [A, B, C] the loop checks C and then
    /// B, and A stays.
    /// </summary>
    protected override void _AcceptInputAndRemoveLabels(FilterEventArgs e, string shortName, string longName)
    {
      e.Accepted = false;
      var input = e.Item as SetupAuxChannelViewModel;
      if (input != null && input.InputName.Equals(shortName, StringComparison.OrdinalIgnoreCase))
      {
        e.Accepted = true;
        // The loop walks backwards so that RemoveAt does not shift the labels that have not been
        // checked yet.
        for (int i = input.Labels.Count() - 1; i > 0; i--)
        {
          // Single throws if no entry in Labels, or more than one, matches the name.
          var label = Labels.Single(l => l.Name.Equals(input.Labels[i], StringComparison.OrdinalIgnoreCase));
          if (!label.Description.Name.Equals(longName, StringComparison.OrdinalIgnoreCase))
            input.Labels.RemoveAt(i);
        }
      }
    }

    protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
    {
      return _GetSupportedSamplingRates();
    }

    /// <summary>
    /// Fixed rates of 128, 256 and 512, built as a new array on each call.
    /// </summary>
    protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
    {
      return new SamplingRateViewModel[] {   new SamplingRateViewModel(new SamplingRate(128)),
                                             new SamplingRateViewModel(new SamplingRate(256)),
                                             new SamplingRateViewModel(new SamplingRate(512)) };
    }

    protected override UserControl _CreateSetupViewControl()
    {
      return new Controls.MorpheusAmplifierSetupView();
    }

    /// <summary>
    /// Linear search that returns the first combined row whose HasInputId accepts the id, or null
    /// if no row does.
    /// </summary>
    protected override SetupChannelViewModel _FindFENVEZAAndPolyChannelViewModel(Guid amplifierInputId)
    {
      foreach (var fenvezaAndEP in FENVEZAAndPolyInputs)
      {
        if (fenvezaAndEP.HasInputId(amplifierInputId))
          return fenvezaAndEP;
      }
      return null;
    }

    /// <summary>
    /// The base collections are cleared first; the Xpod inputs are cleared here along with this
    /// class's own two lists.
    /// </summary>
    protected override void _OnClearCollections()
    {
      base._OnClearCollections();
      FENVEZAAndPolyInputs.Clear();
      DCOnlyInputs.Clear();
      XpodInputs.Clear();
    }
    protected override void _SetPossibleInputs()
    {
      // The base call runs first because the final loops remove entries from the FENVEZAInputs and
      // PolyInputs collections it fills.
      base._SetPossibleInputs();

      // Label system comes from the first editable perspective for this setup; with none, null is
      // passed on for the FENVEZA labels.
      var defaultPerspective = ConfigCacheProxy.PerspectivesEditable.FirstOrDefault(p => p?.AmplifierSetupId == SelectedSetup.AmplifierSetupId);
     
      LabelSystem currentLabelSystem = defaultPerspective?.LabelSystem;

      var amplifierInputs = SelectedSetup.Amplifier.AmplifierInputs.Where(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.FENVEZA ||
                                                                  i.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyAc ||
                                                                    i.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyDc);

      // Only the FENVEZA labels depend on the label system; the poly and trigger labels are
      // prepared with null.
      var currentFENVEZALabels =  _PrepareFENVEZAChannelLabels(currentLabelSystem);

      var currentPolyACLabels = _PreparePolyChannelAClLabels(null);
      var currentPolyDCLabels = _PreparePolyChannelDCLabels(null);

      var currentTriggerDCLabels = _PreparePolyChannelTriggerLabels(null);
      // Union drops duplicates, so a label name that appears in more than one of the four sets is
      // listed once in the combined set.
      var currentLabels = new ObservableCollection<string>(currentFENVEZALabels.Union(currentPolyACLabels).Union(currentPolyDCLabels).Union(currentTriggerDCLabels));

      // Inputs sharing an AmplifierInputIndex are one physical connector; a group forms a combined
      // row only when it holds exactly one FENVEZA, one AC poly and one DC poly input.
      var amplifierInputGroups = amplifierInputs.GroupBy(i => i.AmplifierInputIndex);
      foreach (var ag in amplifierInputGroups)
      {
        // SingleOrDefault throws if one index holds two inputs of the same type.
        var fenvezaInput = ag.SingleOrDefault(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.FENVEZA);
        var acPolyInput = ag.SingleOrDefault(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyAc);
        var dcPolyInput = ag.SingleOrDefault(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyDc);
        if (fenvezaInput != null && acPolyInput != null && dcPolyInput != null)
        {
          var fenvezaAndPoly = new SetupFENVEZAAndPolyChannelViewModel(fenvezaInput.AmplifierInputId, fenvezaInput.HardwareChannel,
                                                        acPolyInput.AmplifierInputId, acPolyInput.HardwareChannel,
                                                        dcPolyInput.AmplifierInputId, dcPolyInput.HardwareChannel);
          fenvezaAndPoly.AmplifierInputIndex = ag.Key;
          // Every combined row shares the same label collection instances rather than getting its
          // own copies.
          fenvezaAndPoly.FENVEZALabels = currentFENVEZALabels;
          fenvezaAndPoly.ACLabels = currentPolyACLabels;
          fenvezaAndPoly.DCLabels = currentPolyDCLabels;
          fenvezaAndPoly.TriggerLabels = currentTriggerDCLabels;
          fenvezaAndPoly.Labels = currentLabels;
          fenvezaAndPoly.SamplingRates = SamplingRatesForInputs;
          // The order and the display name come from the AC poly input, not the FENVEZA one.
          fenvezaAndPoly.AmplifierInputOrder = acPolyInput.AmplifierInputOrder;
          fenvezaAndPoly.InputName = acPolyInput.AmplifierInputName;
          FENVEZAAndPolyInputs.Add(fenvezaAndPoly);
        }
      }

      var dcOnlyInputs = SelectedSetup.Amplifier.AmplifierInputs.Where(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyDc);
      foreach (var input in dcOnlyInputs)
      {
        // The count covers all of the amplifier's inputs, of any type. For example, a DC input at
        // index 5 that shares the index with an aux input gives a count of 2, so it is not listed
        // here.
        if (SelectedSetup.Amplifier.AmplifierInputs.Where(i => i.AmplifierInputIndex == input.AmplifierInputIndex).Count() <= 1)
        {
          var ch = new SetupDCChannelViewModel();
          ch.AmplifierInputId = input.AmplifierInputId;
          ch.HardwareChannel = input.HardwareChannel;
          ch.AmplifierInputIndex = input.AmplifierInputIndex;
          ch.Labels = currentPolyDCLabels;
          ch.SamplingRates = SamplingRatesForInputs;
          ch.AmplifierInputOrder = input.AmplifierInputOrder;
          ch.InputName = input.AmplifierInputName;
          DCOnlyInputs.Add(ch);
        }
      }

      // Groups of three are already shown as combined rows, so their separate FENVEZA and poly entries
      // built by the base class are removed; First throws if that entry is missing.
      foreach(var input in amplifierInputGroups)
      {
        if(input.Count() == 3) // it is fenveza+poly
        {
          var ch = PolyInputs.First(x => x.AmplifierInputIndex == input.Key);
          PolyInputs.Remove(ch);
        }
      }
      foreach (var input in amplifierInputGroups)
      {
        if (input.Count() == 3) // it is fenveza+poly
        {
          var ch = FENVEZAInputs.First(x => x.AmplifierInputIndex == input.Key);
          FENVEZAInputs.Remove(ch);
        }
      }
    }
    /// <summary>
    /// Gathers every input row in this order: FENVEZA, combined, poly, DC-only, aux, Xpod.
    /// </summary>
    protected override IEnumerable<SetupChannelViewModel> _UnionOfInputs()
    {
      return FENVEZAInputs.Cast<SetupChannelViewModel>()
               .Union(FENVEZAAndPolyInputs)
               .Union(PolyInputs)               
               .Union(DCOnlyInputs)
               .Union(AuxInputs)
               .Union(XpodInputs)
               ;
    }
    /// <summary>
    /// Offers a single DC filter choice of 0.15, formatted through _GetKeyValuePair.
    /// </summary>
    protected override ObservableCollection<KeyValuePair<string, double>> _PrepareDCFilterValues()
    {
      return new ObservableCollection<KeyValuePair<string, double>>(new KeyValuePair<string, double>[] { _GetKeyValuePair(0.15) });
    }

    /// <summary>
    /// Channels 13–24 and 113–124 are partners 100 apart. For example, channel 17 removes the setup
    /// channel on 117 from the list, and channel 117 removes the one on 17. Any other channel
    /// leaves the list unchanged.
    /// </summary>
    protected override void _RemoveOtherChannelFromSamePhysicalInput(List<ChannelDescription> channels, ChannelDescription channel)
    {
      if (13 <= channel.HardwareChannel && channel.HardwareChannel <= 24)
      {
        var otherChannelIndex = channel.HardwareChannel + 100;
        _RemoveByHWChannel(channels, otherChannelIndex);
      }
      else if (113 <= channel.HardwareChannel && channel.HardwareChannel <= 124)
      {
        var otherChannelIndex = channel.HardwareChannel - 100;
        _RemoveByHWChannel(channels, otherChannelIndex);
      }
    }

    /// <summary>
    /// Acts only when the item has no channels in the setup yet and no label name. Its partner
    /// channel then receives the item's label, reference, rate and on state. For example, item 120
    /// updates the channel on 20.
    /// </summary>
    protected override void _RemoveOtherChannelFromSamePhysicalInput(SetupChannelViewModel item, int sr)
    {
      int channelCount = SelectedSetup.Channels.Count(i => i.AmplifierInputId == item.AmplifierInputId);
      if (channelCount == 0 && string.IsNullOrEmpty(item.LabelName))
      {
        if (13 <= item.HardwareChannel && item.HardwareChannel <= 24)
        {
          var otherChannelIndex = item.HardwareChannel + 100;
          _RemoveByHWChannel(item, sr, otherChannelIndex);
        }
        else if (113 <= item.HardwareChannel && item.HardwareChannel <= 124)
        {
          var otherChannelIndex = item.HardwareChannel - 100;
          _RemoveByHWChannel(item, sr, otherChannelIndex);
        }
        else if (item.HardwareChannel == 125 || item.HardwareChannel == 126)
        {
          // Channels 125 and 126 have no partner, so the update is applied to the setup channel
          // with the item's own hardware number.
          _RemoveByHWChannel(item, sr, item.HardwareChannel);
        }
      }
    }

    #endregion Protected methods

    #region Private methods

    /// <summary>
    /// The filters below pair a short input name with the label description kept for it; for the
    /// Pulse input both names are the same.
    /// </summary>
    private void _onlySpO2(object sender, FilterEventArgs e)
    {
      _AcceptInputAndRemoveLabels(e, "SpO2", "SaO2");
    }

    private void _onlyPleth(object sender, FilterEventArgs e)
    {
      _AcceptInputAndRemoveLabels(e, "Pleth", "Plethysmograph");
    }

    private void _onlyPulse(object sender, FilterEventArgs e)
    {
      _AcceptInputAndRemoveLabels(e, "Pulse", "Pulse");
    }

    /// <summary>
    /// Removes the partner's ChannelDescription instance taken from SelectedSetup.Channels. Nothing
    /// happens if no channel uses that hardware number, and SingleOrDefault throws if more than one
    /// does.
    /// </summary>
    private void _RemoveByHWChannel(List<ChannelDescription> channels, int otherHardwareChannelIndex)
    {
      var channel2 = SelectedSetup.Channels.SingleOrDefault(i => i.HardwareChannel == otherHardwareChannelIndex);
      if (channel2 != null)
      {
        channels.Remove(channel2);
      }
    }
    /// <summary>
    /// Copies the item's settings onto the partner input through SelectedSetup.UpdateInput, using
    /// the partner's AmplifierInputId; if there is no partner, nothing is done.
    /// </summary>
    private void _RemoveByHWChannel(SetupChannelViewModel item, int sr, int otherHardwareChannelIndex)
    {
      var channel2 = SelectedSetup.Channels.SingleOrDefault(i => i.HardwareChannel == otherHardwareChannelIndex);
      if (channel2 != null)
      {
        SelectedSetup.UpdateInput(channel2.AmplifierInputId, item.LabelName, item.ReferenceName, sr, item.On, Labels);
      }
    }
    #endregion Private methods
  }
}
