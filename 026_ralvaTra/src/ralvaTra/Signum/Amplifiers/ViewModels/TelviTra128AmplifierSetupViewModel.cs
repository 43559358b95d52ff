using System.Collections.ObjectModel;
using System.Linq;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using ralvaTra.Signum.Amplifiers.Controls;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;

namespace ralvaTra.Signum.Amplifiers.ViewModels
{
    /// <summary>
    /// Splits the FENVEZA inputs into two groups for a two-part view.
    /// </summary>
    public class TelviTra128AmplifierSetupViewModel : TelviTraAmplifierSetupViewModel
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TelviTra128AmplifierSetupViewModel));

        public TelviTra128AmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
		{
		}

    	/// <summary>
    	/// Inputs with order 1 to 64. A new collection is built on every read, so changes to
    	/// FENVEZAInputs show only after a fresh read of this property.
    	/// </summary>
    	public ObservableCollection<SetupFENVEZAChannelViewModel> FENVEZAInputs64
        {
            get
            {
                return new ObservableCollection<SetupFENVEZAChannelViewModel>(FENVEZAInputs.Where(x => x.AmplifierInputOrder <= 64));
            }
        }

        /// <summary>
        /// Inputs with order above 64; together with FENVEZAInputs64 each input lands in exactly one
        /// group.
        /// </summary>
        public ObservableCollection<SetupFENVEZAChannelViewModel> FENVEZAInputs128
        {
            get
            {
                return new ObservableCollection<SetupFENVEZAChannelViewModel>(FENVEZAInputs.Where(x => x.AmplifierInputOrder > 64));
            }
        }

        protected override System.Windows.Controls.UserControl _CreateSetupViewControl()
        {
            return new TELLERA128AmplifierSetupView();
        }
    }
}
