using System.Collections.Generic;
using System.Windows.Controls;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// View model for setting up amplifiers of one kind, with search and the default connection
    /// type.
    /// </summary>
    public interface IAmplifierSetupViewModel
    {
        /// <summary>
        /// The setup object that the SetupView bind onto, and that can be used as a template for creating setups for amplifiers.
        /// </summary>
        AmplifierSetup Setup
        {
            get;
        }
        /// <summary>
        /// The selected amplifier setup
        /// </summary>
        AmplifierSetup SelectedSetup
        {
            get;
            set;

        }
        /// <summary>
        /// Get the user-defined labels on the channels
        /// </summary>
        IEnumerable<Label> Labels { get; }

        /// <summary>
        /// The supported connection types for the amplifiers.
        /// </summary>
        AmplifierConnectionType SupportedConnectionTypes { get; }

        /// <summary>
        /// The control to show in the WPF UserInterface (typically views in setup)
        /// </summary>
        UserControl SetupViewControl { get; }

        /// <summary>
        /// Searching for amplifiers is not supported, must be added manually.
        /// </summary>
        bool IsSearchingSupported { get; }

        /// <summary>
        /// The default connection type when openening the UI, typically the type-flag set by configuration
        /// </summary>
        AmplifierConnectionType DefaultConnectionType { get; }

        /// <summary>
        /// Looks only on the given connection types; use IsSearchingSupported first.
        /// </summary>
        AmplifierConnection[] SearchForAmplifier(AmplifierConnectionType type);
        void Dispose();
    }
}
