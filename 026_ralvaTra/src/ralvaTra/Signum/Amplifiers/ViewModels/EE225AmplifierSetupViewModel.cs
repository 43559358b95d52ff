/*
 * Configures the setup screen for one amplifier model on top of the shared general Stratus setup
 * logic, overriding only the hooks that the base class calls. It offers six sampling rates,
 * starting at 500 and doubling up to 16000. The same six are returned both as the common rates and
 * as the full supported list. It also supplies its own view control and reports that the
 * recording-mode view should not be shown.
 */
namespace ralvaTra.Signum.Amplifiers.ViewModels
{
   using System.Collections.Generic;
   using System.Windows.Controls;
   using log4net;
   using ralvaTra.Signum.Amplifier;
   using ralvaTra.Signum.Amplifiers.Controls;
   using ralvaTra.Signum.Data;

   /// <summary>
   /// ViewModel for the EE225 amplifier setup
   /// </summary>
   internal class EE225AmplifierSetupViewModel : GeneralStratusAmplifierSetupViewModel
   {
      #region Privates
      
      /// <summary>
      /// Logging object for this class.
      /// </summary>
      private static ILog _logger = LogManager.GetLogger(typeof(EE225AmplifierSetupViewModel));
      
      #endregion // Privates

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="EE225AmplifierSetupViewModel"/> class.
      /// </summary>
      /// <param name="configCache">The configCache.</param>
      /// <param name="perspectiveSelector">The perspectiveSelector</param>
      /// <param name="proxy">The recorder proxy.</param>
      public EE225AmplifierSetupViewModel(ralvaTra.Signum.ViewModels.Logics.ConfigCacheProxy configCache, ralvaTra.Signum.ViewModels.Logics.PerspectiveSelector perspectiveSelector, ralvaTra.Acquire.ViewModels.Logics.RecorderProxy proxy)
         : base(configCache, perspectiveSelector, proxy)
      {
      }

      #endregion // Constructors
      
      /// <summary>
      /// The common list starts at 500 and doubles five times to 16000, giving six entries. A new
      /// array is built on each call, so no instance is shared between calls.
      /// </summary>
      protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
      {
         return new SamplingRateViewModel[] {
            new SamplingRateViewModel(new SamplingRate(500)), 
            new SamplingRateViewModel(new SamplingRate(1000)), 
            new SamplingRateViewModel(new SamplingRate(2000)), 
            new SamplingRateViewModel(new SamplingRate(4000)), 
            new SamplingRateViewModel(new SamplingRate(8000)), 
            new SamplingRateViewModel(new SamplingRate(16000)) };
      }

      /// <summary>
      /// The full supported list matches the common list entry for entry, so no rate outside the
      /// common set is offered for this model.
      /// </summary>
      protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
      {
         return new SamplingRateViewModel[] { 
            new SamplingRateViewModel(new SamplingRate(500)), 
            new SamplingRateViewModel(new SamplingRate(1000)), 
            new SamplingRateViewModel(new SamplingRate(2000)), 
            new SamplingRateViewModel(new SamplingRate(4000)), 
            new SamplingRateViewModel(new SamplingRate(8000)), 
            new SamplingRateViewModel(new SamplingRate(16000)) };
      }

      /// <summary>
      /// Builds a fresh view instance each time the base class asks for one, rather than handing
      /// back a cached control.
      /// </summary>
      protected override UserControl _CreateSetupViewControl()
      {
         return new EE225AmplifierSetupView();
      }
      
      
      #region Properties

      /// <summary>
      /// Returns false regardless of the selected setup, so the recording-mode choice is never
      /// offered for this model.
      /// </summary>
      public override bool ShowRecordingModeView
      {
         get
         {
            return false;
         }
      }

      #endregion // Properties
   }
}
