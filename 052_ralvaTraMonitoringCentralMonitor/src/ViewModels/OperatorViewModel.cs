/*
 * Holds the operator-facing settings and display view models for the central monitor. The three
 * Show flags start true, and whenever a change to one of them reaches _OnSendPropertyChanged,
 * ThumbnailSettingsChanged carries a fresh ThumbnailSettings snapshot of all three.
 * InitViewModels, which MainViewModel calls after login, builds the settings view model and the
 * display list; Dispose releases both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.CentralMonitor;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Utils;
using ralvaTra.Monitoring.Domain;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Settings;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels
{
	public class OperatorViewModel : CentralMonitorViewModelBase
	{
		public OperatorViewModel(MainViewModel mainViewModel) : base(mainViewModel)
		{
			ShowVideo = true;
			ShowFenveza = true;
			ShowTrends = true;
			OneMonitorMode = true;
		}

		public event EventHandler<ThumbnailSettings> ThumbnailSettingsChanged;

		#region Properties

		/// <summary>
		/// Settings view model.
		/// </summary>
		public SettingsViewModel SettingsViewModel
		{
			get => _settingsViewModel;
			set
			{
				_settingsViewModel = value;
				_SendPropertyChanged(nameof(SettingsViewModel));
			}
		}

		public List<DisplayViewModel> Displays
		{
			get => _displays;
			set
			{
				_displays = value;
				_SendPropertyChanged("Displays");
			}
		}

		public bool OneMonitorMode
		{
			get { return _oneMonitorMode; }
			set
			{
				_oneMonitorMode = value;
				_SendPropertyChanged("OneMonitorMode");
			}
		}

		public bool ShowVideo
		{
			get { return _showVideo; }
			set
			{
				_showVideo = value;
				_SendPropertyChanged("ShowVideo");
			}
		}

		public bool ShowFenveza
		{
			get { return _showFenveza; }
			set
			{
				_showFenveza = value;
				_SendPropertyChanged("ShowFenveza");
			}
		}

		public bool ShowTrends
		{
			get { return _showTrends; }
			set
			{
				_showTrends = value;
				_SendPropertyChanged("ShowTrends");
			}
		}

		public ThumbnailSettings ThumbnailSettings
		{
			get
			{
				// A new object is built on each read, so holders of an earlier snapshot do not see
				// later flag changes.
				return new ThumbnailSettings
				{
					ShowVideo = ShowVideo,
					ShowTrends = ShowTrends,
					ShowFenveza = ShowFenveza
				};
			}
		}


		#endregion

		private SettingsViewModel _settingsViewModel;

		private List<DisplayViewModel> _displays;
		private bool _oneMonitorMode;
		private bool _showVideo;
		private bool _showFenveza;
		private bool _showTrends;

		internal void InitViewModels()
		{
			//Loads the Settings view and initialize it
			SettingsViewModel = new SettingsViewModel(MainViewModel);

			//Initialize the monitors
			var displays = new List<DisplayViewModel>();
			// One display is created, for the first monitor UID; FirstOrDefault passes null when
			// no display is found.
			var displayViewModel = new DisplayViewModel(MainViewModel, MonitorsHelper.UIDs.FirstOrDefault(), true);

			displays.Add(displayViewModel);

			SettingsViewModel.MainViewModel = MainViewModel;

			// Displays is assigned only after the list is complete, so its change notification
			// carries the full list.
			Displays = displays;
		}

		protected override void _OnSendPropertyChanged(string name)
		{
			base._OnSendPropertyChanged(name);
			if (name == nameof(ShowVideo) ||
				name == nameof(ShowFenveza) ||
				name == nameof(ShowTrends))
			{
				// With no subscriber, the null-conditional call does nothing.
				ThumbnailSettingsChanged?.Invoke(this, ThumbnailSettings);
			}
		}

		public override void Dispose()
		{
			// _displays is null until InitViewModels has run, so a Dispose before login only
			// disposes SettingsViewModel, and only if it is set.
			if (_displays != null)
			{
				foreach (var viewModel in _displays)
				{
					viewModel.Dispose();
				}
			}
			SettingsViewModel?.Dispose();
		}
	}
}
