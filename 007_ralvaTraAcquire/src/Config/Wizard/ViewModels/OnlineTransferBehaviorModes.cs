/*
 * Choice of online transfer: Off (0), FENVEZA only, or FENVEZA with video.
 */
namespace ralvaTra.Acquire.Config.Wizard.ViewModels
{
    public enum OnlineTransferBehaviorModes
    {
        Off,
        FENVEZAOnly,
        FENVEZAAndVideo
    }
}
