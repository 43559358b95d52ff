using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.ViewModels.Logics;

namespace ralvaTra.Signum.Amplifiers.ViewModels
{
    /// <summary>
    /// TELLERA FENVEZA: the TELLERA (Siena) setup; AmplifierConstants gives this amplifier this view model.
    /// </summary>
    public class TelviTraFENVEZAAmplifierSetupViewModel : TelviTraAmplifierSetupViewModel
    {
        public TelviTraFENVEZAAmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        {
        }
    }
}
