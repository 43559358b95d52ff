/*
 * Base for central-monitor view models that ties them to a MainViewModel. When one is given, State
 * is read from it and _MainViewModelLoaded is added to its Loaded delegate for subclasses to
 * override; without one, State is null.
 */
using Toolbox.Utils;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels
{
	public class CentralMonitorViewModelBase : ViewModelBase
	{
		public CentralMonitorViewModelBase()
		{
		}

		public CentralMonitorViewModelBase(MainViewModel mainViewModel)
		{
			if (mainViewModel == null)
			{
				return;
			}
			MainViewModel = mainViewModel;
			MainViewModel.Loaded += _MainViewModelLoaded;
		}

		public MainViewModel MainViewModel { get; set; }
		public SignumStateManager State => MainViewModel?.State;

		protected virtual void _MainViewModelLoaded()
		{
		}
	}
}
