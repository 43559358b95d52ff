using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;

namespace ralvaTra.Signum.Amplifier.Generator
{
    /// <summary>
    /// Setup of the Generation amplifier, with the general setup. AmplifierSetup.NewBlankAmplifierSetup
    /// refuses this amplifier in the released version.
    /// </summary>
    public class GenerationAmplifierSetupViewModel : GeneralAmplifierSetupViewModel
    {
        public GenerationAmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        {
        }
    }
}
