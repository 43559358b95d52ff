/*
 * View model for a time picker that keeps one DateTime and exposes it as hour, minute and AM/PM
 * strings in the current culture's format. A culture with a non-blank AM designator is treated as
 * a 12-hour clock. That choice changes the hour list and how entered hours map to 24-hour values.
 * Each setter rebuilds the stored time and raises change notifications for the strings derived
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Toolbox.Utils;

namespace ralvaTra.Patient.CommonUI.TimePickControl
{
	public class TimePickViewModel : ViewModelBase
	{
		CultureInfo _culture;
		DateTime _timeOfDay;
		bool _canSchedule;
		bool _is12HourClock;

		public TimePickViewModel()
		{
			_culture = CultureInfo.CurrentCulture;
			// E.g. a culture whose AMDesignator is "AM" gives true, while an empty designator
			// gives a 24-hour clock.
			Is12HourClock = _culture.DateTimeFormat.AMDesignator.Trim().Length > 0;
			// These assignments go through the setters, which keep _timeOfDay's date part as
			// DateTime's default, so only the time of day follows the clock.
			Hours = DateTime.Now.TimeOfDay.Hours.ToString();
			Minutes = DateTime.Now.TimeOfDay.Minutes.ToString();
			SelectedAMPM = DateTime.Now.ToString("tt");
		}

		public bool CanSchedule
		{
			get
			{
				return _canSchedule;
			}
			set
			{
				_canSchedule = value;
				_SendPropertyChanged("CanSchedule");
			}
		}

		public DateTime TimeOfDay
		{
			get
			{
				return _timeOfDay;
			}
			set
			{
				// Setting TimeOfDay directly notifies every derived string so the pickers refresh.
				_timeOfDay = value;
				_SendPropertyChanged("Hours");
				_SendPropertyChanged("Minutes");
				_SendPropertyChanged("TimeOfDay");
				_SendPropertyChanged("SelectedAMPM");
			}
		}

		public string[] HourList
		{
			get
			{
				var hourList = new List<string>();

				if (Is12HourClock)
				{
					// 12-hour lists run 01 to 12 and 24-hour lists run 00 to 23, both zero-padded
					// to two digits.
					for (int hour = 1; hour <= 12; ++hour)
					{
						hourList.Add(string.Format("{0:00}", hour));
					}
				}
				else
				{
					for (int hour = 0; hour < 24; ++hour)
					{
						hourList.Add(string.Format("{0:00}", hour));
					}
				}

				return hourList.ToArray();
			}
		}

		public string[] MinuteList
		{
			get
			{
				var minutesList = new List<string>();
				for (int minute = 0; minute < 60; ++minute)
				{
					minutesList.Add(string.Format("{0:00}", minute));
				}
				return minutesList.ToArray();
			}
		}

		public string SelectedAMPM
		{
			get
			{
				return _timeOfDay.ToString("tt");
			}
			set
			{
				if (!Is12HourClock)
				{
					return;
				}
				// Strips both designators from the full date-time text and reparses it with the
				// new one appended; e.g. text ending in 3:15:00 PM with value AM parses as 3:15:00
				// AM.
				string dateString = _timeOfDay.ToString().Replace(AMPM[0], "").Replace(AMPM[1], "");
				_timeOfDay = DateTime.Parse(dateString + value);
				_SendPropertyChanged("SelectedAMPM");
				_SendPropertyChanged("TimeOfDay");
			}
		}

		public bool Is12HourClock
		{
			get
			{
				return _is12HourClock;
			}
			set
			{
				_is12HourClock = value;
				_SendPropertyChanged("Is12HourClock");
			}
		}

		public string[] AMPM
		{
			get
			{
				return new[] { _culture.DateTimeFormat.AMDesignator, _culture.DateTimeFormat.PMDesignator };
			}
		}

		public string TimeSeparator
		{
			get
			{
				return _culture.DateTimeFormat.TimeSeparator;
			}
		}

		public string Hours
		{
			get
			{
				if (Is12HourClock)
				{
					return _timeOfDay.ToString("hh");
				}
				return _timeOfDay.ToString("HH");
			}
			set
			{
				int hours = _timeOfDay.Hour;
				// On unparsable text TryParse sets hours to 0, not to the previous hour.
				Int32.TryParse(value, out hours);

				if (Is12HourClock)
				{
					// Converts a 12-hour entry to 24-hour form using the current designator: 12 AM
					// becomes 0, 3 PM becomes 15, and 12 PM stays 12.
					if (SelectedAMPM == AMPM[0] && hours == 12)
					{
						hours = 0;
					}
					else if (SelectedAMPM == AMPM[1] && hours != 12)
					{
						hours += 12;
					}
				}

				_timeOfDay = new DateTime(_timeOfDay.Year, _timeOfDay.Month, _timeOfDay.Day, hours, _timeOfDay.Minute, _timeOfDay.Second);
				_SendPropertyChanged("Hours");
				_SendPropertyChanged("TimeOfDay");
			}
		}

		public string Minutes
		{
			get
			{
				return _timeOfDay.ToString("mm");
			}
			set
			{
				int minutes = _timeOfDay.Minute;
				// Unparsable text gives 0 minutes, and a value outside 0 to 59, such as 75, makes
				// the DateTime constructor throw.
				Int32.TryParse(value, out minutes);
				_timeOfDay = new DateTime(_timeOfDay.Year, _timeOfDay.Month, _timeOfDay.Day, _timeOfDay.Hour, minutes, _timeOfDay.Second);
				_SendPropertyChanged("Minutes");
				_SendPropertyChanged("TimeOfDay");
			}
		}
	}
}
