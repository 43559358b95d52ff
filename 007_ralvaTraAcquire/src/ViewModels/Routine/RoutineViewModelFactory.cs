/*
 * Builds the routine right toolbar as a RoutineRightToolbarViewModel, with both allowPoppingOut
 * and showPTZAboveVideo set to true.
 */
namespace ralvaTra.Acquire.ViewModels.Routine {
    using ralvaTra.Acquire.ViewModels.Logics;
    using ralvaTra.Signum.Data;

    public class RoutineViewModelFactory : ViewModelFactory {

        public override RightToolbarViewModel CreateRightToolbarViewModel(MainViewModel main, RecorderProxy recorder, ILiveDisplay liveDisplay,
            VideoViewModel videoViewModel) {
            return new RoutineRightToolbarViewModel(main, recorder, liveDisplay, videoViewModel, true, true);
        }
    }

}
