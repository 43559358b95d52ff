namespace ralvaTra.Signum.Amplifiers.ViewModels
{
	using ralvaTra.Acquire.ViewModels.Logics;
	using ralvaTra.Patient.Data;
	using ralvaTra.Signum.Amplifier;
	using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
	using ralvaTra.Signum.Data;
	using ralvaTra.Signum.ViewModels.Logics;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Windows.Controls;

	/// <summary>
	/// View model for StatX24 amplifiers
	/// </summary>
	public class StatX24AmplifierSetupViewModel : GeneralStratusAmplifierSetupViewModel
	{
		/// <summary>
		/// Logger
		/// </summary>
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(StatX24AmplifierSetupViewModel));

		/// <summary>
		/// Constructor.
		/// </summary>
		public StatX24AmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
						: base(configCache, perspectiveSelector, proxy)
		{
		}

		/// <summary>
		/// The only rate offered, as a common rate and as a supported rate, is 256 Hz.
		/// </summary>
		protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
		{
			return new SamplingRateViewModel[]
			{
				new SamplingRateViewModel(new SamplingRate(256)),
			};
		}

		/// <summary>
		/// Return all the sample rates possible for the StatX24 amp
		/// </summary>
		/// <returns></returns>
		protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
		{
			return new SamplingRateViewModel[]
			{
				new SamplingRateViewModel(new SamplingRate(256)),
			};

		}

		/// <summary>
		/// StatX24 Amplifier supports as a choice only 0.1Hz DCFilter
		/// </summary>
		/// <returns></returns>
		protected override ObservableCollection<KeyValuePair<string, double>> _PrepareDCFilterValues()
		{
			// Support only Low Frequency Filter
			return new ObservableCollection<KeyValuePair<string, double>>(new KeyValuePair<string, double>[]
			{
				_GetKeyValuePair(0.1)
			});
		}

		/// <summary>
		/// Create amplifier option control for this derived setup type. Used by control
		/// and command generation for setup wizard.
		/// </summary>
		/// <returns>StatX24 specific setup view</returns>
		protected override UserControl _CreateSetupViewControl()
		{
			return new Amplifiers.Controls.StatX24AmplifierSetupView();
		}

		/// <summary>
		/// Validate the setup before applying it.
		/// </summary>
		protected override void _ValidateSelectedSetup()
		{
			// Modes that this amplifier does not support are masked out first, so the check below
			// sees only supported bits.
			SelectedSetup.RecordingMode &= SelectedSetup.Amplifier.SupportedRecordingModes;

			// StatX24 devices record in all modes when no or only a partial mode is selected
			if (SelectedSetup.RecordingMode != RecordingModes.All
				&& (SelectedSetup.RecordingMode | RecordingModes.All) == RecordingModes.All)
			{
				SelectedSetup.RecordingMode = RecordingModes.All;
			}
		}

		/// <summary>
		/// Hook into recorder proxy property change events.
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Presenting StatX24 specific setup controller. Do recorder specific adjustments.
			base._OnRecorderProxyPropertyChanged(sender, e);

			if (e.PropertyName == "AmplifierStatus")
			{
				// While recording, both the sampling rate and the channel choice are locked; both
				// unlock again when recording stops.
				CanChangeCommonSamplingRatio = CanChangeAmplifierChannels = !((RecordingStatus)RecorderProxy.AmplifierStatus).IsRecording;
			}
		}
	}
}
