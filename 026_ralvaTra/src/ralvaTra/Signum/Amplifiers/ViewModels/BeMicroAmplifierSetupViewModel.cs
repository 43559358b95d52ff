namespace ralvaTra.Signum.Amplifiers.ViewModels {
   using ralvaTra.Signum.Data;

   /// <summary>
   /// SetupViewModel for the BE Micro amplifier (EB Neuro, as the BE PRO-Light), connected by USB through the EB Neuro SDK.
   /// </summary>
   public class BeMicroAmplifierSetupViewModel : BEProLightAmplifierSetupViewModel
   {
      public BeMicroAmplifierSetupViewModel(ralvaTra.Signum.ViewModels.Logics.ConfigCacheProxy configCache, ralvaTra.Signum.ViewModels.Logics.PerspectiveSelector perspectiveSelector, ralvaTra.Acquire.ViewModels.Logics.RecorderProxy proxy)
         : base(configCache, perspectiveSelector, proxy)
      {
      }

      public override AmplifierConnectionType SupportedConnectionTypes
      {
         get { return AmplifierConnectionType.BEMicroEB; }
      }

      public override AmplifierConnectionType DefaultConnectionType
      {
         get { return AmplifierConnectionType.BEMicroEB; }
      }
   }
}
