/*
 * Drives an event list. Selecting events seeks the review display to the start of the earliest
 * selected event, and the delete command removes the selected events whose type is deletable. The
 * _seekingToEvent flag is set just before a seek, so the next PageRendered can tell a page
 * produced by that seek from any other page change. Any other page change clears the selection.
 * The constructor subscribes to page, exam-close and event-collection notifications, and Dispose
 * unsubscribes from them.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Signum.ViewModels
{
	public class EventListViewModel : EventsViewModelBase
	{
		private EventMarker[] _selectedEvents;		
		private EventMarker _selectedEvent;
		private bool _seekingToEvent;
		private readonly IDisplayBase _display;
		private bool _isDeleting;

		#region public properties

		/// <summary>
		/// The selected events.
		/// </summary>
		public object[] SelectedEvents
		{
			get
			{
				return _selectedEvents;
			}
			set
			{
				if (value != null)
				{
					// Each element is cast to EventMarker, so any other element type throws
					// InvalidCastException. A null assignment becomes an empty array.
					_selectedEvents = Array.ConvertAll(value, obj => (EventMarker)obj);					
				}
				else
				{
					_selectedEvents = new EventMarker[0];
				}

				_SendPropertyChanged("SelectedEvents");

				if (_selectedEvents != null && _selectedEvents.Length > 0)
				{
					// The selection is finished at ApplicationIdle priority. The check is repeated
					// inside the delegate because the array may change before it runs, for example
					// when _ExamClosed sets it to null.
					Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
					{
						if (_selectedEvents != null && _selectedEvents.Length > 0)
						{
							// The earliest start wins. With events starting at 10 s and 4 s, the 4
							// s event becomes SelectedEvent and is the one sought.
							SelectedEvent = _selectedEvents.OrderBy(e => e.StartTime).First();
						}
					}), DispatcherPriority.ApplicationIdle);
				}				
			}
		}

		public EventMarker SelectedEvent
		{
			get
			{
				return _selectedEvent;
			}
			set
			{
				// Reference equality means selecting the same marker again does not seek again.
				// Setting null while the value is already null also returns here, so the
				// constructor's assignment never seeks.
				if (ReferenceEquals(_selectedEvent, value))
				{
					return;
				}			

				_selectedEvent = value;

				_SendPropertyChanged("SelectedEvent");

				_SeekToEvent(_selectedEvent);
			}
		}
		
		private IPagerManager _PagerManager
		{
			get
			{
				return State.PagerManager;
			}
		}

		public Command DeleteEventsCommand
		{
			get;
			private set;
		}

		public bool IsDeleting
		{
			get
			{
				return _isDeleting;
			}
		}

		public EventListSettingsViewModel EventListSettingsViewModel
		{
			get;
			protected set;
		}
		#endregion
		public EventListViewModel(SignumStateManager state, IPatientData patientData, PatientStateManager patientState,IDisplayBase display) :
			base(state, patientData, patientState)
		{
			this.EventListSettingsViewModel = new EventListSettingsViewModel(state);

			_display = display;

			DeleteEventsCommand = new Command(_CanDeleteEvents, _ExecuteDeleteEvents);

			_PagerManager.PageRendered += _PagerManagerPageRendered;
			State.ExamClosed += _ExamClosed;

			_seekingToEvent = false;
			SelectedEvent = null;

			// Register for notifications that may require a new "refresh" of the visible items.
			if (!state.IsRecorder)
			{
				State.Events.PropertyChanged += Events_PropertyChanged;
			}
		}

		void Events_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Some events for the event marker don't go via the Events.MarkerInfo property,
			// but they should still cause a refresh.
			if (e?.PropertyName == "MarkerInfo" ||
					e?.PropertyName == "EventMarker")
			{
				// Changes reported under either property name refresh the filtered view, so edits
				// to markers appear in the list.
				FilteredEvents?.RefreshView();
			}
		}

		#region event handlers
		private void _ExamClosed()
		{			
			// The fields are cleared directly, bypassing the setters, so no change notification is
			// raised and no seek is attempted for a closed exam.
			_selectedEvent = null;
			_selectedEvents = null;
		}
		#endregion

		public override void Dispose()
		{
			this.EventListSettingsViewModel?.Dispose();
			this.EventListSettingsViewModel = null;

			State.ExamClosed -= _ExamClosed;
			_PagerManager.PageRendered -= _PagerManagerPageRendered;

			// Unregister event handlers.
			State.Events.PropertyChanged -= Events_PropertyChanged;

			base.Dispose();
		}

		private void _SeekToEvent(EventMarker selectedEvent)
		{
			if (_PagerManager == null || selectedEvent == null)
			{
				return;
			}

			// Playback is stopped before the deleting and copying checks, so any selection stops
			// playback even when no seek follows.
			if (State.PlayerManager != null)
			{
				if (State.PlayerManager.IsPlaying)
				{
					State.PlayerManager.CurrentPlayer.StopPlay();
				}
			}

			if (_isDeleting)
				return;

			if (IsCopying)
				return;

			// This stops the seek only when Segments has zero items. A null Segments gives a false
			// comparison and the seek goes ahead.
			if (State?.Segments?.Count == 0)
			{
				_Logger.Debug("Can not seek to event, no segments");
				return;
			}

			var review = _display as IReviewDisplay;
			// The flag is set before seeking so that the page render caused by the seek does not
			// clear the selection. _PagerManagerPageRendered resets it.
			_seekingToEvent = true;
			try
			{
				// An event longer than a page is sought to its start so its beginning is visible.
				// A shorter one is centred. With a 10 s page, a 30 s event uses SeekToPosition and
				// a 3 s event uses SeekToCenterPosition.
				if (selectedEvent.Duration > _PagerManager.PageDuration)
				{
					review.SeekToPosition(selectedEvent.StartTime);
				}
				else
				{
					review.SeekToCenterPosition(selectedEvent.StartTime);
				}
			}
			catch (Exception ex)
			{
				// Seek errors are stored in State.Error rather than thrown back into the property
				// setter.
				State.Error = ex;
			}
		}

		private void _PagerManagerPageRendered(object sender, PagerEventArgs e)
		{
			// A render that the seek did not cause means the user moved away, so the selection is
			// dropped. Either way the flag is reset for the next render.
			if (!_seekingToEvent)
			{
				SelectedEvent = null;
			}

			_seekingToEvent = false;
		}

		private bool _CanDeleteEvents()
		{
			try
			{
				if (SelectedEvents == null)
				{
					return false;
				}

				// Check to see if any of the selected events are included in the list of deletable events.
				var selectedEvents = new List<EventMarker>(_selectedEvents);
				// Only markers whose type allows deletion count. The command is enabled if at
				// least one remains and the view is not a preview.
				selectedEvents.RemoveAll(x => !x.EventType.IsEventMarkerDeletable);
				return selectedEvents.Count > 0 && !IsPreview;
			}
			catch (Exception ex)
			{
				State.Error = ex;
			}

			return false;
		}

		private void _ExecuteDeleteEvents()
		{
			try
			{
				// The single selection is cleared first. Setting null does not seek.
				SelectedEvent = null;

				var toDeleteEvents = new List<EventMarker>(_selectedEvents);
				toDeleteEvents.RemoveAll(x => !x.EventType.IsEventMarkerDeletable);

				try
				{
					// While RemoveRange runs, _isDeleting makes _SeekToEvent return without
					// seeking. The finally block resets the flag even if removal throws.
					_isDeleting = true;
					using (new WaitCursor(false))
					{
						State.Events.RemoveRange(toDeleteEvents.AsEnumerable());
					}
				}
				finally
				{
					_isDeleting = false;
				}
			}
			catch (Exception ex)
			{
				State.Error = ex;
			}
		}

		/// <summary>
		/// Set from outside this class. While it is true, selecting events does not seek.
		/// </summary>
		public bool IsCopying { get; set; }
	}
}
