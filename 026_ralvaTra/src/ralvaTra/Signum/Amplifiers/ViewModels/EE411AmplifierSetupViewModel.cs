namespace ralvaTra.Signum.Amplifiers.ViewModels
{
   /// <summary>
   /// ViewModel for the EE411 amplifier setup; the EE411 driver is the EE511 one (both AntNeuroAmplifier),
   /// so the setup is the EE511 setup.
   /// </summary>
   internal class EE411AmplifierSetupViewModel : EE511AmplifierSetupViewModel
   {
      public EE411AmplifierSetupViewModel(ralvaTra.Signum.ViewModels.Logics.ConfigCacheProxy configCache, ralvaTra.Signum.ViewModels.Logics.PerspectiveSelector perspectiveSelector, ralvaTra.Acquire.ViewModels.Logics.RecorderProxy proxy)
         : base(configCache, perspectiveSelector, proxy)
      {
      }
   }
}
