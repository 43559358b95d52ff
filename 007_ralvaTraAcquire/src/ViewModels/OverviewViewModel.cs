using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Acquire.ViewModels
{
	/// <summary>
	/// The overview (trend) area of the patient room: its trends and the channel settings that
	/// traces dropped onto it start from.
	/// </summary>
	public class OverviewViewModel : AcquireViewModelBase
	{
		public OverviewViewModel(MainViewModel main) : base(main)
		{
			TransformationsViewModel = new TransformationsViewModel(main.State, main.PatientState);
		}

		public TransformationsViewModel TransformationsViewModel { get; }

		/// <summary>
		/// The channel control of the current acquisition perspective (null without one).
		/// </summary>
		public AllChannelControl GetAllChannelControl()
		{
			return PerspectiveSelector?.Perspective?.AcquireAllChannelControl;
		}

		public override void Dispose()
		{
			TransformationsViewModel.Dispose();
			base.Dispose();
		}
	}
}
