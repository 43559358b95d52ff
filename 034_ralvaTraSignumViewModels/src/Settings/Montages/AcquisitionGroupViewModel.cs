/*
 * Holds the two editors of the acquisition settings group, both built in the constructor on the
 * same state manager.
 */
using ralvaTra.Signum.ViewModels.Settings;

namespace ralvaTra.Signum.ViewModels.Settings.Montages
{
    /// <summary>
    /// Settings group of the acquisition parameters: the amplifier setups and the photic program
    /// editor.
    /// </summary>
    public class AcquisitionGroupViewModel : SettingsViewModelBase
    {
        public AcquisitionGroupViewModel(SignumStateManager state) : base(state)
        {
            EditPhoticProgramsViewModel = new EditPhoticProgramsViewModel(state);
            AmplifierSetupEditViewModel = new AmplifierSetupEditViewModel(state);
        }

        public AmplifierSetupEditViewModel AmplifierSetupEditViewModel { get; private set; }

        public EditPhoticProgramsViewModel EditPhoticProgramsViewModel { get; private set; }

        public override void Dispose()
        {
            base.Dispose();
            // The null-conditional call and the cleared property let a second Dispose pass without
            // disposing the photic editor again.
            EditPhoticProgramsViewModel?.Dispose();
            EditPhoticProgramsViewModel = null;
        }
    }
}
