/*
 * Adapts the shared general Stratus setup logic to another amplifier model by overriding the hooks
 * the base class calls. It offers four sampling rates, starting at 500 and doubling up to 4000, as
 * both the common and the full supported list. When the selected setup is validated, its recording
 * mode is cut down to the modes the amplifier supports, with a fixed fallback when none remain.
 * The model also hides the recording-mode view and reports Bluetooth as its default connection
 * type.
 */
namespace ralvaTra.Signum.Amplifiers.ViewModels {
   using System.Collections.Generic;
   using System.Windows.Controls;
   using log4net;
   using ralvaTra.Signum.Amplifier;
   using ralvaTra.Signum.Amplifiers.Controls;
   using ralvaTra.Signum.Data;

   /// <summary>
   /// ViewModel for the EE511 amplifier setup
   /// </summary>
   public class EE511AmplifierSetupViewModel : GeneralStratusAmplifierSetupViewModel
   {
      #region Privates
      
      /// <summary>
      /// Logging object for this class.
      /// </summary>
      private static ILog _logger = LogManager.GetLogger(typeof(EE511AmplifierSetupViewModel));
      
      #endregion // Privates

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="EE511AmplifierSetupViewModel"/> class.
      /// </summary>
      /// <param name="configCache">The configCache.</param>
      /// <param name="perspectiveSelector">The perspectiveSelector</param>
      /// <param name="proxy">The recorder proxy.</param>
      public EE511AmplifierSetupViewModel(ralvaTra.Signum.ViewModels.Logics.ConfigCacheProxy configCache, ralvaTra.Signum.ViewModels.Logics.PerspectiveSelector perspectiveSelector, ralvaTra.Acquire.ViewModels.Logics.RecorderProxy proxy)
         : base(configCache, perspectiveSelector, proxy)
      {
      }

      #endregion // Constructors
      
      /// <summary>
      /// Four entries, 500, 1000, 2000 and 4000. Each step doubles the previous rate.
      /// </summary>
      protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
      {
         return new SamplingRateViewModel[] {
            new SamplingRateViewModel(new SamplingRate(500)), 
            new SamplingRateViewModel(new SamplingRate(1000)), 
            new SamplingRateViewModel(new SamplingRate(2000)), 
            new SamplingRateViewModel(new SamplingRate(4000)) 
         };
      }

      /// <summary>
      /// Identical to the common list, so the full supported set adds no rates beyond the common
      /// ones.
      /// </summary>
      protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
      {
         return new SamplingRateViewModel[] { 
            new SamplingRateViewModel(new SamplingRate(500)), 
            new SamplingRateViewModel(new SamplingRate(1000)), 
            new SamplingRateViewModel(new SamplingRate(2000)), 
            new SamplingRateViewModel(new SamplingRate(4000)) 
         };
      }

      /// <summary>
      /// A new view instance is created on every call.
      /// </summary>
      protected override UserControl _CreateSetupViewControl()
      {
         return new EE511AmplifierSetupView();
      }

      /// <summary>
      /// Keeps the setup's recording mode consistent with the amplifier's capabilities before the
      /// setup is used.
      /// </summary>
      protected override void _ValidateSelectedSetup()
      {
         // RecordingMode is treated as a set of flags. The bitwise AND keeps only the bits the
         // amplifier also supports: a requested mode the hardware lacks is cleared, and a shared
         // mode is kept.
         SelectedSetup.RecordingMode = SelectedSetup.RecordingMode & SelectedSetup.Amplifier.SupportedRecordingModes;
         // If the intersection left no bit set, the setup falls back to
         // Bipolar_SingleSamplingRate, so it never ends validation with None.
         if (SelectedSetup.RecordingMode == RecordingModes.None)
            SelectedSetup.RecordingMode = RecordingModes.Bipolar_SingleSamplingRate;
      }

      #region Properties

      /// <summary>
      /// Always false here, so the recording-mode choice is not offered, and the mode comes only
      /// from validation.
      /// </summary>
      public override bool ShowRecordingModeView
      {
         get
         {
            return false;
         }
      }

      /// <summary>
      /// Bluetooth is reported as the connection type to use when none has been chosen.
      /// </summary>
      public override AmplifierConnectionType DefaultConnectionType
      {
         get { return AmplifierConnectionType.Bluetooth; }
      }

      #endregion // Properties
   }
}
