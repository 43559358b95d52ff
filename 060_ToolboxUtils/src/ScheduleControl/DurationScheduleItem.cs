/*
 * Wraps another schedule item and forwards its id, start time, expected duration, description,
 * processed flag and category to it through getters, while always reporting itself as a duration
 * item. Because nothing is copied, each read reflects the wrapped item's current values.
 */
namespace Toolbox.Utils.ScheduleControl
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.ComponentModel;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Input;

	public class DurationScheduleItem : IScheduleItem, INotifyPropertyChanged
	{
		/// <summary>
		/// Read on every forwarded get; the constructor accepts null without checking, and any
		/// forwarded getter then throws a NullReferenceException.
		/// </summary>
		private IScheduleItem _source;

		public DurationScheduleItem(IScheduleItem source)
		{
			_source = source;
		}
		#region IScheduleItem Members

		public Guid ScheduleItemId
		{
			get { return _source.ScheduleItemId; }
		}

		public DateTime? ScheduleItemDateTime
		{
			get
			{
				return _source.ScheduleItemDateTime;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public TimeSpan ScheduleItemExpectedDuration
		{
			get { return _source.ScheduleItemExpectedDuration; }
		}

		public string ScheduleItemCaption
		{
			get { return ""; }
		}

		public string ScheduleItemDescription
		{
			get { return _source.ScheduleItemDescription; }
		}

		public bool IsProcessed
		{
			get
			{
				return _source.IsProcessed;
			}
			set
			{
				throw new NotImplementedException();
			}
		}



		public Color ScheduleItemCategoryColor
		{
			get
			{
				return _source.ScheduleItemCategoryColor;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		#region IScheduleItem Members


		public Guid? ScheduleItemCategoryId
		{
			get
			{
				return _source.ScheduleItemCategoryId;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Fixed to true for every instance, so consumers can tell this wrapper apart from the
		/// items it wraps.
		/// </summary>
		public bool IsDurationItem
		{
			get
			{
				return true;
			}
		}

		public ICommand CancelScheduleCommand
		{
			get
			{
				return null;
			}
			set
			{
				
			}
		}

		#endregion
	}
}
