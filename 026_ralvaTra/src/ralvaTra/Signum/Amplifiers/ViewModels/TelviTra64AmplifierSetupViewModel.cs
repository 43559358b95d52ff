/*
 * Keeps the TelviTra setup behaviour unchanged and only supplies the 64-channel setup view. Rates,
 * filters and the recording-mode rule come from TelviTraAmplifierSetupViewModel.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Amplifiers.Controls;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;

namespace ralvaTra.Signum.Amplifiers.ViewModels
{
    public class TelviTra64AmplifierSetupViewModel : TelviTraAmplifierSetupViewModel
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TelviTra64AmplifierSetupViewModel));

        public TelviTra64AmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        {
        }

        /// <summary>
        /// Replaces the TELLERA32 view that the parent class would create.
        /// </summary>
        protected override System.Windows.Controls.UserControl _CreateSetupViewControl()
        {
            return new TELLERA64AmplifierSetupView();
        }
    }
}
