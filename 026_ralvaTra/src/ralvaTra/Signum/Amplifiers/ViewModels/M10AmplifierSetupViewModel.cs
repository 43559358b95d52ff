/*
 * Sets up the Mxx-family view model for a two-module amplifier and supplies its setup view;
 * everything else comes from MxxAmplifierSetupViewModelBase.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Amplifiers.Controls;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;
using System.Windows.Controls;

namespace ralvaTra.Signum.Amplifiers.ViewModels
{
	public class M10AmplifierSetupViewModel: MxxAmplifierSetupViewModelBase
	{
        private static readonly ILog _logger = LogManager.GetLogger(typeof(M10AmplifierSetupViewModel));

        public M10AmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
		{
            // Assigned after the base constructor has finished, so code run inside that
            // constructor does not see the value 2.
            _moduleCount = 2;
		}

	    protected override UserControl _CreateSetupViewControl()
	    {
	        return new M10AmplifierSetupView();
	    }
    }
}
