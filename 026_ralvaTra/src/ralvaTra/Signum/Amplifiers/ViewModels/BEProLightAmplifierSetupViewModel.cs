namespace ralvaTra.Signum.Amplifiers.ViewModels {
   using System.Collections.Generic;
   using System.Linq;
   using System.Windows.Controls;
   using ralvaTra.Signum.Amplifier;
   using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
   using ralvaTra.Signum.Amplifiers.Controls;
   using ralvaTra.Signum.Data;

   /// <summary>
   /// SetupViewModel for the BE PRO-Light Amplifier
   /// </summary>
   public class BEProLightAmplifierSetupViewModel : TrackitAmplifierSetupViewModel
   {
      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="BEProLightAmplifierSetupViewModel"/> class.
      /// </summary>
      /// <param name="configCache">The configCache.</param>
      /// <param name="perspectiveSelector">The perspectiveSelector</param>
      /// <param name="proxy">The recorder proxy.</param>
      public BEProLightAmplifierSetupViewModel(ralvaTra.Signum.ViewModels.Logics.ConfigCacheProxy configCache, ralvaTra.Signum.ViewModels.Logics.PerspectiveSelector perspectiveSelector, ralvaTra.Acquire.ViewModels.Logics.RecorderProxy proxy)
         : base(configCache, perspectiveSelector, proxy)
      {
      }

      #endregion // Constructors

      #region Properties

      /// <summary>
      /// Gets the supported amplifier connection types.
      /// </summary>
      /// <value>The supported connection types.</value>
      public override AmplifierConnectionType SupportedConnectionTypes
      {
         // Only Bluetooth is offered, so the connection choice has a single option.
         get
         {
            return AmplifierConnectionType.Bluetooth;
         }
      }

      #endregion // Properties

      #region Overrides

      /// <summary>
      /// Creates the setup view control.
      /// </summary>
      /// <returns>
      /// The correct UserControl matching the ViewModel.
      /// </returns>
      protected override UserControl _CreateSetupViewControl()
      {
         return new BEProLightAmplifierSetupView();
      }

      /// <summary>
      /// Gets the supported common sampling rates.
      /// </summary>
      /// <returns>
      /// The supported common sampling rates of the amplifier setup.
      /// </returns>
      protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
      {
         // Powers of two from 256 to 4096; each step doubles the rate, so 4096 is sixteen times
         // 256.
         return new SamplingRateViewModel[]
                   {
                      new SamplingRateViewModel(new SamplingRate(256)),
                      new SamplingRateViewModel(new SamplingRate(512)),
                      new SamplingRateViewModel(new SamplingRate(1024)),
                      new SamplingRateViewModel(new SamplingRate(2048)),
                      new SamplingRateViewModel(new SamplingRate(4096))
                   };
      }

      /// <summary>
      /// Updates the setup.
      /// </summary>
      /// <param name="item">The item.</param>
      protected override void _UpdateSetup(SetupChannelViewModel item)
      {
         // setup channel is not found in the channel descriptions collection and has a valid label
         // -> add it
         if (SelectedSetup.Channels.Count(i => i.AmplifierInputId == item.AmplifierInputId) == 0 && !string.IsNullOrEmpty(item.LabelName))
         {
            // The collection is copied into a list so the new description can be added and the
            // whole set reassigned in one step.
            List<ChannelDescription> newChannelDescriptions = SelectedSetup.Channels.ToList();
            // Single throws if the input id is missing from the amplifier or appears twice. A DC
            // filter with no value is passed as 0.
            var newChannelDescription = SelectedSetup.Amplifier.AmplifierInputs.Single(i => i.AmplifierInputId == item.AmplifierInputId).GetChannelDescription(SelectedSetup.AmplifierId, SelectedSetup.DCFilterValue.HasValue ? SelectedSetup.DCFilterValue.Value : 0);
            // FindLabel is expected to return a label for this name; the label set does not rule
            // out an empty result.
            newChannelDescription.SeriesDescriptionId = new LabelCollection(Labels).FindLabel(item.LabelName).SeriesDescriptionId;
            newChannelDescriptions.Add(newChannelDescription);
            // Sorting by ChannelIndex keeps the channel order stable no matter which input was
            // added last.
            SelectedSetup.Channels = new ChannelDescriptions(newChannelDescriptions.OrderBy(i => i.ChannelIndex));
         }

         // A value of -1 is passed everywhere in this method, so no bipolar reference is set.
         int bipolarReferenceId = -1;

         // Hardware channels 35 to 38 are shared. Switching one on decides whether FENVEZA or Poly
         // inputs may stay on there.
         if (item.HardwareChannel > 34 && item.HardwareChannel < 39 && item.On)
         {
            var input = SelectedSetup.Amplifier.AmplifierInputs.FirstOrDefault(x => x.AmplifierInputId == item.AmplifierInputId);
            // An FENVEZA input on the shared channels turns off every Poly AC and Poly DC channel that
            // is on.
            if (input.Type.AmplifierInputTypeId == AmplifierInputTypes.FENVEZA && input.HardwareChannel > 34)
            {
               // ToList takes a snapshot, because UpdateInput changes the setup while the loop
               // runs.
               foreach (var inputtoturnoff in SelectedSetup.Amplifier.AmplifierInputs.Where(x => x.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyAc || x.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyDc).ToList())
               {
                  var targetchan = SelectedSetup.Channels.FirstOrDefault(x => x.AmplifierInputId == inputtoturnoff.AmplifierInputId && x.On);
                  if (targetchan != null)
                     SelectedSetup.UpdateInput(targetchan.AmplifierInputId, targetchan.LabelName, targetchan.InputReference, bipolarReferenceId, false, Labels);
               }
            }
            else
            {
               // Any other input type on the shared channels turns off every FENVEZA input above
               // channel 34 that is on.
               foreach (var inputtoturnoff in SelectedSetup.Amplifier.AmplifierInputs.Where(x => x.Type.AmplifierInputTypeId == AmplifierInputTypes.FENVEZA && x.HardwareChannel > 34).ToList())
               {
                  var targetchan = SelectedSetup.Channels.FirstOrDefault(x => x.AmplifierInputId == inputtoturnoff.AmplifierInputId && x.On);
                  if (targetchan != null)
                     SelectedSetup.UpdateInput(targetchan.AmplifierInputId, targetchan.LabelName, targetchan.InputReference, bipolarReferenceId, false, Labels);
               }
            }
         }

         // update setup
         SelectedSetup.UpdateInput(item.AmplifierInputId, item.LabelName, item.ReferenceName, bipolarReferenceId, item.On, Labels);

         // redundant labels are set to empty
         if (string.IsNullOrEmpty(item.LabelName))
         {
            // An empty label can never duplicate another, so nothing needs clearing.
            return;
         }

         // for each input
         //    setup item is still within SelectedSetup.Channels
         //    different from the laid out inputs
         //    or has the same label name
         //    label needs to be cleared.
         var clearInputs =
            from i in FENVEZAInputs.Cast<SetupChannelViewModel>().Union(PolyInputs).Union(AuxInputs).Union(XpodInputs)
            where i.AmplifierInputId != item.AmplifierInputId &&
            !string.IsNullOrEmpty(i.LabelName) && i.LabelName.Equals(item.LabelName, System.StringComparison.OrdinalIgnoreCase)
            select i;

         // update labels
         foreach (var i in clearInputs)
         {
            // Each label name may belong to only one input, so the older copy is cleared and the
            // newest assignment is kept.
            i.LabelName = string.Empty;
         }
      }

      public override bool IsSearchingSupported
      {
         get
         {
            // This amplifier cannot be found by searching, so its connection must be entered by
            // hand.
            return false;
         }
      }

      public override AmplifierConnectionType DefaultConnectionType
      {
         get { return AmplifierConnectionType.Bluetooth; }
      }

      protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
      {
         // No rates are listed here; the common rates above are the only ones defined for this
         // amplifier.
         return new SamplingRateViewModel[] { };
      }

      #endregion // Overrides
   }
}
