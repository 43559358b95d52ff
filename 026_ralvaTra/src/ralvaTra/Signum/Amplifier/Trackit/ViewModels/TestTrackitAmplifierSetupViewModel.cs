/*
 * Holds an empty view model class: a parameterless constructor and no other members.
 */
using System.Windows;
using ralvaTra.Signum.Data;
using static ralvaTra.Signum.Data.LabelType;

namespace ralvaTra.Signum.Amplifier.Trackit.ViewModels
{
    public class TestTrackitAmplifierSetupViewModel
    {
        public TestTrackitAmplifierSetupViewModel()
        {
        }
    }
}
