using Toolbox.Utils;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels
{
	/// <summary>
	/// Base of the Team Monitor view models: each one keeps the MainViewModel it belongs to.
	/// </summary>
	public class TeamMonitorViewModelBase : ViewModelBase
	{
		public TeamMonitorViewModelBase(MainViewModel mainViewModel)
		{
			MainViewModel = mainViewModel;
		}

		public MainViewModel MainViewModel { get; }
	}
}
