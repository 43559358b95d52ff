using ralvaTra.Acquire.ViewModels.Logics;

namespace ralvaTra.Acquire.ViewModels
{
	/// <summary>
	/// The FENVEZA (live EEG) tab: the live display and its right toolbar (made by the process's
	/// ViewModelFactory, so the routine program gets its own toolbar).
	/// </summary>
	public class FENVEZAViewModel : RecorderViewModelBase
	{
		public FENVEZAViewModel(MainViewModel main, RecorderProxy recorder, VideoViewModel videoViewModel) : base(main, recorder)
		{
			DisplayViewModel = new AcquireOnlineDisplayViewModel(main, recorder);
			RightToolbarViewModel = ViewModelFactory.Current.CreateRightToolbarViewModel(main, recorder, DisplayViewModel, videoViewModel);
		}

		public AcquireOnlineDisplayViewModel DisplayViewModel { get; }

		public RightToolbarViewModel RightToolbarViewModel { get; }

		public override void Dispose()
		{
			RightToolbarViewModel.Dispose();
			DisplayViewModel.Dispose();
			base.Dispose();
		}
	}
}
