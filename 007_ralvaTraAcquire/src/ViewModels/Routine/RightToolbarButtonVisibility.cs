/*
 * Right-toolbar buttons, each given a distinct power-of-two bit.
 */
namespace ralvaTra.Acquire.ViewModels.Routine
{
    public enum RightToolbarButtonVisibility
    {
        AddTrend = 1, Review = 2, Video1 = 4, Video2 = 8, HV = 16, Photic = 32, EventList = 64, Video = 128, Toolbar = 256, EventPalette = 512, RTS = 1024,
        Impedance = 2048,
        /// <summary>
        /// All is 3839, which sets every flag except Toolbar (256).
        /// </summary>
        All = AddTrend | Review | Video1 | Video2 | HV | Photic | EventList | Video | EventPalette | RTS | Impedance ,
    }
}
