/*
 * Identifies the selected acquire tab; None (7) means no tab.
 */
namespace ralvaTra.Acquire.ViewModels
{
    public enum SelectedAcquireTab
    {
        Login,
        Patient,
        AmplifierSetup,
        Impedance,
        Video,
        FENVEZA,
        Settings,
        None
    }
}
