/*
 * Keeps all TelviTra setup behaviour, including its rates, its single DC filter value and its
 * Analog-only recording mode; only the setup view differs.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Amplifier;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;

namespace ralvaTra.Signum.Amplifiers.ViewModels
{
	public class TelviTraSleepAmplifierSetupViewModel: TelviTraAmplifierSetupViewModel
	{
	    private static readonly ILog _logger = LogManager.GetLogger(typeof(TelviTraSleepAmplifierSetupViewModel));

        public TelviTraSleepAmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
		{
		}

        /// <summary>
        /// The sleep view replaces the TELLERA32 view that the parent would create.
        /// </summary>
        protected override System.Windows.Controls.UserControl _CreateSetupViewControl()
        {
            return new Controls.TELLERASleepAmplifierSetupView();
        }
    }
}
