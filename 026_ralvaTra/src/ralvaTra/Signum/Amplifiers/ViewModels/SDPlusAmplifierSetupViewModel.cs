namespace ralvaTra.Signum.Amplifiers.ViewModels
{
	using ralvaTra.Acquire.ViewModels.Logics;
	using ralvaTra.Signum.Amplifier;
	using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
	using ralvaTra.Signum.Data;
	using ralvaTra.Signum.ViewModels.Logics;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Controls;

	/// <summary>
	/// Base view model for SDPlus amplifier
	/// </summary>
	internal class SDPlusAmplifierSetupViewModel : GeneralStratusAmplifierSetupViewModel
	{
		/// <summary>
		/// Logger
		/// </summary>
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SDPlusAmplifierSetupViewModel));

		/// <summary>
		/// Ctor
		/// </summary>
		public SDPlusAmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
		: base(configCache, perspectiveSelector, proxy)
		{
		}

		/// <summary>
		/// SDPlus supports all Sampling Rates
		/// </summary>
		/// <returns></returns>
		protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
		{
			// Common rates and supported rates are the same list for this model.
			return _GetSupportedSamplingRates();
		}

		/// <summary>
		/// Get supported rates for this amplifier model
		/// </summary>
		/// <returns></returns>
		protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
		{
			// A new list of seven rates, from 250 to 16000 Hz, is built on every call, so callers
			// never share instances.
			var supported = new List<SamplingRateViewModel>()
			{
				new SamplingRateViewModel(new SamplingRate(250)),
				new SamplingRateViewModel(new SamplingRate(500)),
				new SamplingRateViewModel(new SamplingRate(1000)),
				new SamplingRateViewModel(new SamplingRate(2000)),
				new SamplingRateViewModel(new SamplingRate(4000)),
				new SamplingRateViewModel(new SamplingRate(8000)),
				new SamplingRateViewModel(new SamplingRate(16000)),
			};

			return supported.ToArray();
		}

		/// <summary>
		/// Create amplifier option control for this derived setup type.
		/// </summary>
		/// <returns>SDPlus specific setup view</returns>
		protected override UserControl _CreateSetupViewControl()
		{
			return new Amplifiers.Controls.SDPlusAmplifierSetupView();
		}
	}
}
