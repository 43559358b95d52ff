/*
 * Holds the state of the event-list settings panel: whether it is open, whether event timestamps
 * include the date, and the format string that goes with that choice. Setting ShowDate picks the
 * standard .NET format "G" (date and time) or "T" (time only) and writes the choice to
 * LocalUIConfiguration.Current. The constructor reads the choice back from there, so it carries
 * over to new instances. CloseCommand only clears the open flag.
 */
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.ViewModels
{
	public class EventListSettingsViewModel : SignumViewModelBase
	{
		private bool _isEventListSettingsOpen;
		private bool _showDate = false;
		private string _timestampFormat;

		public bool IsEventListSettingsOpen
		{
			get
			{
				return _isEventListSettingsOpen;
			}
			set
			{
				_isEventListSettingsOpen = value;
				_SendPropertyChanged("IsEventListSettingsOpen");
			}
		}

		public bool ShowDate
		{
			get
			{
				return _showDate;
			}
			set
			{
				// Equal values return before the format changes. In the constructor _showDate
				// starts false, so a stored false returns here and the "T" set just before stays
				// in force.
				if (_showDate == value)
				{
					return;
				}

				_showDate = value;

				_SendPropertyChanged("ShowDate");

				if (_showDate)
				{
					TimestampFormat = "G";
				}
				else 
				{
					TimestampFormat = "T";
				}
				
				LocalUIConfiguration.Current.ShowDateOnEventList = value;
			}
		}

		public string TimestampFormat
		{
			get
			{
				return _timestampFormat;
			}
			set
			{
				_timestampFormat = value;
				_SendPropertyChanged("TimestampFormat");
			}
		}

		/// <summary>
		/// Returns a command for closing an panel.
		/// </summary>
		public Command CloseCommand
		{
			get
			{
				// A new Command is built on every read. It is always executable and only closes
				// the panel.
				return new Command(_CanClose, _ExecuteClose);
			}
		}

		/// <summary>
		/// The view model for event settings.
		/// </summary>
		public EventFilterViewModel EventListFilterViewModel
		{
			get;
			protected set;
		}

		public EventListSettingsViewModel(SignumStateManager state) : base(state)
		{
			// The filter view model comes from the shared state object rather than being created
			// here, so every holder of that state sees the same filter.
			EventListFilterViewModel = State.EventsFilter;

			TimestampFormat = "T";

			ShowDate = LocalUIConfiguration.Current.ShowDateOnEventList;
		}

		private bool _CanClose()
		{
			return true;
		}

		private void _ExecuteClose()
		{
			IsEventListSettingsOpen = false;
		}
	}
}
