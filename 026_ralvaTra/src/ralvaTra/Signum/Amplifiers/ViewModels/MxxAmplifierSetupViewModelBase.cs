namespace ralvaTra.Signum.Amplifiers.ViewModels
{
	using ralvaTra.Acquire.ViewModels.Logics;
	using ralvaTra.Patient.Data;
	using ralvaTra.Signum.Amplifier;
	using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
	using ralvaTra.Signum.Data;
	using ralvaTra.Signum.ViewModels;
	using ralvaTra.Signum.ViewModels.Logics;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Data;
	using DaisyChain = ralvaTra.Signum.Data.Packets.DaisyChainInfo;
	

	/// <summary>
	/// Base view model for Stratus amplifiers
	/// </summary>
	public class MxxAmplifierSetupViewModelBase : GeneralStratusAmplifierSetupViewModel
	{
		/// <summary>
		/// Logger
		/// </summary>
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MxxAmplifierSetupViewModelBase));

		/// <summary>
		/// Holds the module count so past setups with modules can be filtered for compatibility
		/// </summary>
		protected int _moduleCount = 0;

		/// <summary>
		/// Limits
		/// </summary>
		protected AmplifierSampleRateVsChannelCountLimits _sampleRateChannelCountLimits;

		/// <summary>
		/// Data source for the ListCollectionView.
		/// </summary>
		public CollectionViewSource _fenvezaInputsViewSource;

		/// <summary>
		/// Data source for the ListCollectionView.
		/// </summary>
		public CollectionViewSource _polyInputsViewSource;

		/// <summary>
		/// Data source for the ListCollectionView.
		/// </summary>
		public CollectionViewSource _analogInputsViewSource;

        /// <summary>
        /// Data source for the ListCollectionView.
        /// </summary>
        public CollectionViewSource _triggerPhoticInputsViewSource;

		private ObservableCollection<SetupChannelViewModel> _analogInputs;

        private ObservableCollection<SetupChannelViewModel> _TriggerPhoticInputs;

        /// <summary>
        /// Ctor
        /// </summary>
        public MxxAmplifierSetupViewModelBase(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
		: base(configCache, perspectiveSelector, proxy)
		{

			// Set fenvezaInputsViewSource, which is a view added to the results of FENVEZAInputs,
			// filtered to only show connected EEGs. Binding to this member in the view
			// results in only viable records showing.
			_fenvezaInputsViewSource = new CollectionViewSource() { Source = FENVEZAInputs };
			// Only FENVEZA inputs whose slot number is below the cached module count pass this filter,
			// so inputs on modules that are not connected stay hidden.
			_fenvezaInputsViewSource.Filter += _connectedFenveZa;
			// Sorting by AmplifierInputOrder keeps the hardware input order whatever order the
			// source collection holds.
			_fenvezaInputsViewSource.SortDescriptions.Add(new SortDescription("AmplifierInputOrder", ListSortDirection.Ascending));

			// Set polyInputsViewSource, which is a view added to the results of PolyAcDcInputs,
			// filtered to show only connected PolyAcDcInputs.
			_polyInputsViewSource = new CollectionViewSource() { Source = PolyAcDcInputs };
			_polyInputsViewSource.Filter += _connectedPoly;
            _polyInputsViewSource.SortDescriptions.Add(new SortDescription("AmplifierInputOrder", ListSortDirection.Ascending));

            // Set analogInputsViewSource, which is a view added to the results of AnalogInputs,
            // filtered to show only AnalogInputs.
            AnalogInputs = new ObservableCollection<SetupChannelViewModel>();
			// Both new collections raise the same change handler as the base inputs, so adding
			// analog or trigger items goes through the same update path.
			AnalogInputs.CollectionChanged += _InputsCollectionChanged;

			// The view source must be created after AnalogInputs is assigned, because Source
			// captures the collection instance at this point; assigning a new collection later
			// leaves the view on the old one.
			_analogInputsViewSource = new CollectionViewSource() { Source = AnalogInputs };
			_analogInputsViewSource.Filter += _isAnalog;
			_analogInputsViewSource.SortDescriptions.Add(new SortDescription("AmplifierInputOrder", ListSortDirection.Ascending));

			// Set photicTriggerInputsViewSource, which is a view added to the results of TriggerPhoticInputs,
			// filtered to show only PotoinputsphopticTriggerInputs.
			TriggerPhoticInputs = new ObservableCollection<SetupChannelViewModel>();
			TriggerPhoticInputs.CollectionChanged += _InputsCollectionChanged;

			_triggerPhoticInputsViewSource = new CollectionViewSource() { Source = TriggerPhoticInputs };
			// Trigger and photic items are also SetupAnalogChannelViewModel instances, so the
			// analog type filter accepts them as well.
			_triggerPhoticInputsViewSource.Filter += _isAnalog;
			_triggerPhoticInputsViewSource.SortDescriptions.Add(new SortDescription("AmplifierInputOrder", ListSortDirection.Ascending));

			// Preprare limits for MxxSeries amps (statX should be wrapped in different sampleRateChannelCountLimits
			_sampleRateChannelCountLimits = new AmplifierSampleRateVsChannelCountLimits()
			{
				SampleRateChannelCountLimits = new List<SampleRateChannelCountLimit>()
					{ new SampleRateChannelCountLimit() { SampleRate = 250, ChannelCount = 256, ChannelCountWithDCfilter = 256 },
					  new SampleRateChannelCountLimit() { SampleRate = 500, ChannelCount = 256, ChannelCountWithDCfilter = 256 },
					  new SampleRateChannelCountLimit() { SampleRate = 1000, ChannelCount = 256, ChannelCountWithDCfilter = 256 },
					  new SampleRateChannelCountLimit() { SampleRate = 2000, ChannelCount = 256, ChannelCountWithDCfilter = 256 },
					  new SampleRateChannelCountLimit() { SampleRate = 4000, ChannelCount = 256, ChannelCountWithDCfilter = 256 },
					  new SampleRateChannelCountLimit() { SampleRate = 8000, ChannelCount = 48, ChannelCountWithDCfilter = 48 },
					  new SampleRateChannelCountLimit() { SampleRate = 16000, ChannelCount = 24, ChannelCountWithDCfilter = 24 }
					}
			};
		}

		/// <summary>
		/// Hook into recorder proxy property change events.
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The base handler runs first so base state is updated before the module count is
			// cached here.
			base._OnRecorderProxyPropertyChanged(sender, e);

			// DaisyChain property changed. Cache module count.
			if (e.PropertyName.Equals("DaisyChain"))
			{
				DaisyChain daisyChain = RecorderProxy.DaisyChain;
				// The DaisyChain can be null while no amplifier is attached; the module count then
				// keeps its last value, which starts at 0 and so hides all FENVEZA and poly inputs.
				if (RecorderProxy?.DaisyChain != null)
				{
					_moduleCount = RecorderProxy.DaisyChain.ModuleCount;
					// The proxy raises this on its refresh timer's thread; the views belong to the UI thread.
					_DispatcherBeginInvoke(() =>
					{
						_fenvezaInputsViewSource.View?.Refresh();
						_polyInputsViewSource.View?.Refresh();
					});
				}
			}
		}

		/// <summary>
		/// Provides filtering support for AnalogInput collection.
		/// </summary>
		/// <param name="sender">CollectionViewSource instance</param>
		/// <param name="e">Event arguments</param>
		private void _isAnalog(object sender, FilterEventArgs e)
		{
			// Accepted is only set to true here; any other item keeps the default the
			// FilterEventArgs came with.
			if (e.Item is SetupAnalogChannelViewModel)
			{
				e.Accepted = true;
			}
		}

		/// <summary>
		/// Provides filtering support for connected FENVEZA inputs.
		/// </summary>
		/// <param name="sender">CollectionViewSource instance.</param>
		/// <param name="e">Event arguements</param>
		private void _connectedFenveZa(object sender, FilterEventArgs e)
		{
			SetupFENVEZAChannelViewModel acItem = e.Item as SetupFENVEZAChannelViewModel;
			if (acItem != null)
			{
				// The slot is taken from bits 8 and up of the hardware channel, modulo 16. For
				// example, 0x0312 >> 8 = 3, and 3 % 16 = 3, so this input is shown only when at
				// least 4 modules are connected.
				int slotNumber = (acItem.HardwareChannel >> 8) % 16;
				e.Accepted = slotNumber < _moduleCount;
			}
		}

		/// <summary>
		/// Provides filtering support for connected poly inputs.
		/// </summary>
		/// <param name="sender">CollectionViewSource instance.</param>
		/// <param name="e">Event arguements</param>
		private void _connectedPoly(object sender, FilterEventArgs e)
		{
			SetupPolyAcDcChannelViewModel polyItem = e.Item as SetupPolyAcDcChannelViewModel;
			if (polyItem != null)
			{
				// Uses the same slot rule as the FENVEZA filter, so poly inputs on modules that are
				// not connected are hidden too.
				int slotNumber = (polyItem.HardwareChannel >> 8) % 16;
				e.Accepted = slotNumber < _moduleCount;
			}
		}

		#region Data Fields

		/// <summary>
		/// Gets/sets fenvezaInputsViewSource field, which is the data source for the ListCollectionView.
		/// </summary>
		public CollectionViewSource FENVEZAInputsViewSource
		{
			get
			{
				return _fenvezaInputsViewSource;
			}
			set
			{
				_fenvezaInputsViewSource = value;
			}
		}

		/// <summary>
		/// Gets/sets polyInputsViewSource field, which is the data source for the ListCollectionView.
		/// </summary>
		public CollectionViewSource PolyInputsViewSource
		{
			get
			{
				return _polyInputsViewSource;
			}
			set
			{
				_polyInputsViewSource = value;
			}
		}

		/// <summary>
		/// Gets/sets analogInputsViewSource field, which is the data source for the ListCollectionView.
		/// </summary>
		public CollectionViewSource AnalogInputsViewSource
		{
			get
			{
				return _analogInputsViewSource;
			}
			set
			{
				_analogInputsViewSource = value;
			}
		}

		/// <summary>
		/// Gets/sets photicTriggerInputsViewSource field, which is the data source for the ListCollectionView.
		/// </summary>
		public CollectionViewSource TriggerPhoticInputsViewSource
		{
			get
			{
				return _triggerPhoticInputsViewSource;
			}
			set
			{
				_triggerPhoticInputsViewSource = value;
			}
		}

		/// <summary>
		/// Gets/sets AnalogInputs property, which is an ObservableCollection of Analog InputDescription objects.
		/// </summary>
		public ObservableCollection<SetupChannelViewModel> AnalogInputs
		{
			get { return _analogInputs; }
			set
			{
				_analogInputs = value;
				_SendPropertyChanged("AnalogInputs");
			}
		}

		/// <summary>
		/// Gets/sets PhoticTriggerInputs collection, which is an ObservableCollection of PhoticTriggerInputs
		/// InputDescription objects.
		/// </summary>
		public ObservableCollection<SetupChannelViewModel> TriggerPhoticInputs
		{
			get { return _TriggerPhoticInputs; }
			set
			{
				_TriggerPhoticInputs = value;
				_SendPropertyChanged("TriggerPhoticInputs");
			}
		}
		#endregion  // Data fields

		/// <summary>
		/// Build overall AmplifierInputs collection.
		/// </summary>
		protected override IEnumerable<SetupChannelViewModel> _UnionOfInputs()
		{
			// Union removes duplicate references, so an input held in more than one collection
			// appears once in the combined list.
			return base._UnionOfInputs().Union(AnalogInputs).Union(TriggerPhoticInputs);
		}

		/// <summary>
		/// Set hardcoded channel descriptions.
		/// </summary>
		protected override void _SetPossibleInputs()
		{
			base._SetPossibleInputs();
			_SetPossibleAnalogInputs();
			_SetPossibleTriggerPhoticInputs();
		}

		/// <summary>
		/// Set hardcoded analog inputs.
		/// </summary>
		protected void _SetPossibleAnalogInputs()
		{
			// Only inputs of type AnalogBipolar are added, and items are added without clearing
			// first, so calling this twice adds every input twice.
			foreach (AmplifierInput inputObj in
				SelectedSetup.Amplifier.AmplifierInputs.Where((i) => i.Type.AmplifierInputTypeId == AmplifierInputTypes.AnalogBipolar))
			{
				AnalogInputs.Add(new SetupAnalogChannelViewModel()
				{
					AmplifierInputId = inputObj.AmplifierInputId,
					HardwareChannel = inputObj.HardwareChannel,
					AmplifierInputIndex = inputObj.AmplifierInputIndex,
					Labels = _PrepareAnalogChannelLabels(),
					SamplingRates = SamplingRatesForInputs,
					InputName = inputObj.AmplifierInputName,
					AmplifierInputOrder = inputObj.AmplifierInputOrder
				});
			}
		}

		/// <summary>
		/// Set hardcoded trigger inputs.
		/// </summary>
		protected void _SetPossibleTriggerPhoticInputs()
		{
			// Only inputs of type AnalogTrigger go into this collection; the label list for each
			// one depends on its hardware channel.
			foreach (AmplifierInput obj in
				SelectedSetup.Amplifier.AmplifierInputs.Where((i) => i.Type.AmplifierInputTypeId == AmplifierInputTypes.AnalogTrigger))
			{
				TriggerPhoticInputs.Add(new SetupAnalogChannelViewModel()
				{
					AmplifierInputId = obj.AmplifierInputId,
					HardwareChannel = obj.HardwareChannel,
					AmplifierInputIndex = obj.AmplifierInputIndex,
					Labels = _PrepareTriggerPhoticChannelLabels(obj),
					SamplingRates = SamplingRatesForInputs,
					InputName = obj.AmplifierInputName,
					AmplifierInputOrder = obj.AmplifierInputOrder
				});
			}
		}

		/// <summary>
		/// Prepares an observable collection instance for use by Analog Inputs.
		/// </summary>
		/// <returns>An ObservableCollection of strings.</returns>
		protected ObservableCollection<string> _PrepareAnalogChannelLabels()
		{
			IEnumerable<string> labelsWanted = Labels.Where((l) => SeriesDescriptions.IsOther(l.SeriesDescriptionId)).OrderBy((l) => l.Name).Select((l) => l.Name);

			// An empty entry always comes first so that a label can be left unset. Union also
			// drops duplicate names, keeping the first occurrence of each.
			var analogLabels = new ObservableCollection<string>(new string[] { string.Empty }.Union(labelsWanted));
			return analogLabels;
		}

		/// <summary>
		/// Prepares an observable collection instance for use by PhoticTrigger Inputs.
		/// </summary>
		/// <param name="input">Amplifier input</param>
		/// <returns>An ObservableCollection of strings.</returns>
		protected ObservableCollection<string> _PrepareTriggerPhoticChannelLabels(AmplifierInput input)
		{
			// Just for clarity:
			bool isTrigger = input.HardwareChannel == 6;
			// Hardware channel 6 takes trigger labels; every other AnalogTrigger input takes
			// photic labels.
			Guid seriesDescriptionIdWanted = isTrigger ? SeriesDescriptions.Trigger : SeriesDescriptions.Photic;

			IEnumerable<string> labelsWanted = Labels.Where((l) => l.SeriesDescriptionId == seriesDescriptionIdWanted).OrderBy((l) => l.Name).Select((l) => l.Name);
			var photicTriggerLabels = new ObservableCollection<string>(new string[] { string.Empty }.Union(labelsWanted));
			
			return photicTriggerLabels;
		}

		/// <summary>
		/// Common sample rate (this does not change between supported devices)
		/// </summary>
		/// <returns></returns>
		protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
		{
			// See Mxx series data sheet
			//		CannalCount Sample rate
			//			256		4kHz to 250 Hz
			//			48		8kHz
			//			24		16kHz
			return new SamplingRateViewModel[]
			{
				new SamplingRateViewModel(new SamplingRate(250)),	// channel count 256
				new SamplingRateViewModel(new SamplingRate(500)),    // channel count 256
				new SamplingRateViewModel(new SamplingRate(1000)),   // channel count 256
				new SamplingRateViewModel(new SamplingRate(2000)),   // channel count 256
				new SamplingRateViewModel(new SamplingRate(4000)),   // channel count 256
				new SamplingRateViewModel(new SamplingRate(8000)),   // channel count 48
				new SamplingRateViewModel(new SamplingRate(16000))	// channel count 24
			};
		}

		/// <summary>
		/// Prepare all sampling rates
		/// </summary>
		/// <returns></returns>
		protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
		{
			// See Mxx series data sheet
			//		CannalCount	vs	Sample rate
			//			256					4kHz to 250 Hz
			//			48					8kHz
			//			24					16kHz
			return new SamplingRateViewModel[]
			{
				new SamplingRateViewModel(new SamplingRate(250)),	// channel count 256
				new SamplingRateViewModel(new SamplingRate(500)),    // channel count 256
				new SamplingRateViewModel(new SamplingRate(1000)),   // channel count 256
				new SamplingRateViewModel(new SamplingRate(2000)),   // channel count 256
				new SamplingRateViewModel(new SamplingRate(4000)),   // channel count 256
				new SamplingRateViewModel(new SamplingRate(8000)),   // channel count 48
				new SamplingRateViewModel(new SamplingRate(16000))	// channel count 24
			};
		}

		/// <summary>
		/// Get gain values
		/// </summary>
		/// <returns></returns>
		protected override ObservableCollection<int> _GetGainValues()
		{
			// Only two gain values are offered for this series: 12 and 24.
			return new ObservableCollection<int>() { 12, 24 };
		}

		/// <summary>
		/// Limiting Sample Rate Vs Channel count based on AmplifierInfo GetChannelCountLimitsForSamplingRate info
		/// </summary>
		/// <param name="targetSamplingRate"></param>
		/// <returns>updated sample rate</returns>
		protected override SamplingRateViewModel _ReduceSamplingRateDueToPerformanceLimits(SamplingRateViewModel targetSamplingRate)
		{
			try
			{
				// Vital-sign channels are left out of the count that is checked against the rate
				// limit. For example, 60 channels on with 10 vital-sign channels gives 50 counted
				// channels.
				int channelCount = _selectedSetup.OnChannels.Count - _selectedSetup.GetVitalSignsOnChannels().Count;
				SamplingRate sampleRate = targetSamplingRate.Value;
				string warning;

				// The DC filter counts as on only when a value is set and that value is above 0.
				// The limit table can give a separate channel limit for that case.
				bool dcFilterOn = _selectedSetup.DCFilterType.HasValue && _selectedSetup.DCFilterType.Value > 0;

				int maxChannelCount = _sampleRateChannelCountLimits.GetChannelCountLimitsForSamplingRate(sampleRate, dcFilterOn);

				if (channelCount > maxChannelCount)
				{
					string amplifierRecordLimitsString = _LoadString("AmplifierRecordLimitsString");
					// The format arguments are, in order: channel count, sample rate, channel
					// limit, and the literal "PC".
					warning = string.Format(amplifierRecordLimitsString, channelCount, sampleRate.Numerator, maxChannelCount, "PC");

					// Show the warning
					_DispatcherBeginInvoke(() => _ShowWarningDialog(warning,
						190,
						450),
						false);

					// For example, 100 channels are over the 8000 Hz limit of 48, so a lower rate
					// from the limit table that allows 100 channels is asked for.
					int newSamplingRateValue = _sampleRateChannelCountLimits.GetReducedSamplingRateForChannelCount(channelCount, dcFilterOn);

					// Return the new sampling rate
					return SamplingRates.FirstOrDefault(x => (double)x.Value == newSamplingRateValue);
				}
			}
			catch (Exception ex)
			{
				// On any exception the error is logged and the target rate is returned unchanged.
				_logger.Error("_ReduceSamplingRateDueToPerformanceLimits failed.", ex);
			}

			return targetSamplingRate;
		}

		/// <summary>
		/// Returns the Amplifier Record Limits warning string content
		/// </summary>
		/// <param name="sampleRate"></param>
		/// <param name="recMode"></param>
		/// <param name="isAddingChannel">True if we are checking warning text when adding a new input. False as default</param>
		/// <returns>Amplifier Record limits string warning content</returns>
		protected override string _GetAmplifierRecordLimitsString(SamplingRate sampleRate, RecordingModes recMode, bool isAddingChannel = false)
		{
			// Get warning texts
			try
			{
				// When isAddingChannel is true, the channel about to be added is counted ahead of
				// time, so the warning can be shown before the limit is passed.
				int channelCount = _selectedSetup.OnChannels.Count - _selectedSetup.GetVitalSignsOnChannels().Count + (isAddingChannel ? 1 : 0);

				bool dcFilterOn = _selectedSetup.DCFilterType.HasValue && _selectedSetup.DCFilterType.Value > 0;

				int maxChannelCount = _sampleRateChannelCountLimits.GetChannelCountLimitsForSamplingRate(sampleRate, dcFilterOn);

				if (channelCount > maxChannelCount)
				{
					string amplifierRecordLimitsString = _LoadString("AmplifierRecordLimitsString");
					return string.Format(amplifierRecordLimitsString, channelCount, sampleRate.Numerator, maxChannelCount, "PC");
				}
			}
			catch (Exception ex)
			{
				_logger.Error("_GetAmplifierRecordLimitsString failed.", ex);
			}
			// Null means the current setup is within the limit, or the check failed and the error
			// was logged.
			return null;
		}

		/// <summary>
		/// Gets the AmplifierConnectionType used by default for this Stratus amplifier model
		/// </summary>
		public override AmplifierConnectionType DefaultConnectionType
		{
			get { return AmplifierConnectionType.USBSerial; }
		}

		/// <summary>
		/// Gets the AmplifierConnectionTypes supported by this Stratus amplifier model
		/// </summary>
		public override AmplifierConnectionType SupportedConnectionTypes
		{
			get { return AmplifierConnectionType.USBSerial | AmplifierConnectionType.Ethernet | AmplifierConnectionType.BluetoothLE; }
		}

		/// <summary>
		/// Gets a boolean that determines whether or not this amplifier has search support
		/// </summary>
		public override bool IsSearchingSupported
		{
			get { return true; }
		}

		/// <summary>
		/// Search for amplifier.
		/// </summary>
		public override AmplifierConnection[] SearchForAmplifier(AmplifierConnectionType type)
		{
			// Collect all configured amplifier units
			var allFoundAmplifiers = new List<AmplifierConnection>();
			// A search does not scan the connection: it returns every configured unit and ignores
			// the type argument.
			foreach (AmplifierUnitInfo amplifierUnit in ConfigCacheProxy.AmplifierUnits)
			{
				allFoundAmplifiers.Add(amplifierUnit.GetAsAmplifierConnectionObject());
			}

			return allFoundAmplifiers.ToArray();
		}

		/// <summary>
		/// Gets a value indicating whether Gain visibility should be allowed
		/// in the UI.
		/// </summary>
		public override bool GainComboVisibility
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether DCFilterType visibility should be allowed
		/// in the UI.
		/// </summary>
		public override bool DCFilterTypeVisibility
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether Recording mode view should be shown
		/// in the UI.
		/// </summary>
		public override bool ShowRecordingModeView
		{
			get
			{
				return false;
            }
		}
	}
}
