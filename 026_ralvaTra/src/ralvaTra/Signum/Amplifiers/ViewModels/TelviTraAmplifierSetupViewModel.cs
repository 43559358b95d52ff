/*
 * Narrows the general network-amplifier setup for the TelviTra family. It offers four sampling
 * rates, from 256 to 2048, for both the common and the per-input lists, and a single 0.1 DC filter
 * entry. When validation finds no usable mode, it forces the recording mode to Analog alone. It
 * also keeps CanChangeCommonSamplingRatio in step with the amplifier's recording state. The 64,
 * 128 and sleep variants derive from this class.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Amplifier;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;

namespace ralvaTra.Signum.Amplifiers.ViewModels
{
	public class TelviTraAmplifierSetupViewModel: GeneralStratusAmplifierSetupViewModel
	{
	    private static readonly ILog _logger = LogManager.GetLogger(typeof(TelviTraAmplifierSetupViewModel));

        public TelviTraAmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
		{
		}

        protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
        {
            return new[]
                {
                    new SamplingRateViewModel(new SamplingRate(256)),
                    new SamplingRateViewModel(new SamplingRate(512)),
                    new SamplingRateViewModel(new SamplingRate(1024)),
                    new SamplingRateViewModel(new SamplingRate(2048))
                };
        }

	    protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
	    {
	        return new[]
	                   {
	                       new SamplingRateViewModel(new SamplingRate(256)),
	                       new SamplingRateViewModel(new SamplingRate(512)),
	                       new SamplingRateViewModel(new SamplingRate(1024)),
	                       new SamplingRateViewModel(new SamplingRate(2048))
	                   };
	    }

	    protected override ObservableCollection<KeyValuePair<string, double>> _PrepareDCFilterValues()
        {
            // No off entry is listed here, unlike the parent's list, so the only filter choice is
            // 0.1.
            return new ObservableCollection<KeyValuePair<string, double>>(new[]
                                                                              {
                                                                                  _GetKeyValuePair(0.1), 
                                                                              });
        }

	    protected override System.Windows.Controls.UserControl _CreateSetupViewControl()
	    {
	        return new Controls.TELLERA32AmplifierSetupView();
	    }

	    protected override void _ValidateSelectedSetup()
	    {
            SelectedSetup.RecordingMode &= SelectedSetup.Amplifier.SupportedRecordingModes;
	        // The parent picks Analog | RandomAccess here, but this rule makes an empty or
	        // single-flag mode Analog alone; a RandomAccess-only mode thus becomes Analog.
	        if (SelectedSetup.RecordingMode == RecordingModes.Undefined ||
	            SelectedSetup.RecordingMode == RecordingModes.RandomAccess ||
	            SelectedSetup.RecordingMode == RecordingModes.Analog)
	        {
	            SelectedSetup.RecordingMode = RecordingModes.Analog;
	        }
	    }


        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base._OnRecorderProxyPropertyChanged(sender, e);
            if (e.PropertyName == "AmplifierStatus")
            {
                // Sampling-ratio changes are blocked while the amplifier reports that it is
                // recording and allowed again once it stops. The cast expects AmplifierStatus to
                // hold a RecordingStatus.
                CanChangeCommonSamplingRatio = !((RecordingStatus)RecorderProxy.AmplifierStatus).IsRecording;
            }
        }
    }
}
