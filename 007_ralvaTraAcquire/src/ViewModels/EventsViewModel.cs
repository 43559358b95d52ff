using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using log4net;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
	/// <summary>
	/// Events entered on the recording station: each goes to the recorder as an event info (the
	/// recorder writes it into the recording) and is listed in Events. By index, the event types of
	/// the current perspective's operator palette are used (F1 is index 0).
	/// </summary>
	public class EventsViewModel : RecorderViewModelBase
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(EventsViewModel));

		public EventsViewModel(MainViewModel main, RecorderProxy recorder) : base(main, recorder)
		{
			Events = new ObservableCollection<EventMarker>();
			InsertEventCommand = new Command(_CanInsertEvent, state => _InsertEvent((Guid)state));
			InsertEventByIndexCommand = new Command(_CanInsertEvent, state => _InsertEventByIndex((int)state));
		}

		public ObservableCollection<EventMarker> Events { get; }

		/// <summary>
		/// The parameter is the event type id.
		/// </summary>
		public Command InsertEventCommand { get; }

		/// <summary>
		/// The parameter is the position in the operator palette; a position the palette lacks inserts nothing.
		/// </summary>
		public Command InsertEventByIndexCommand { get; }

		private bool _CanInsertEvent()
		{
			return RecorderProxy != null && RecorderProxy.IsProperlyRecording;
		}

		private void _InsertEventByIndex(int index)
		{
			IList<EventType> eventTypes = PerspectiveSelector?.Perspective?.OperatorViewEventPalette?.EventTypes;
			if (eventTypes == null || index < 0 || index >= eventTypes.Count)
				return;
			_InsertEvent(eventTypes[index].EventTypeId);
		}

		private void _InsertEvent(Guid eventTypeId)
		{
			var now = TimeTools.Now;
			var marker = new EventMarker(Guid.NewGuid(), eventTypeId, string.Empty, now, TimeSpan.Zero,
				RecorderProxy.CurrentUser?.Login, now, Guid.Empty, 0, null, null, null, 0, false);
			try
			{
				RecorderProxy.SetInfo(marker);
				_DispatcherInvoke(() => Events.Add(marker));
			}
			catch (Exception e)
			{
				_logger.Error("Inserting event failed", e);
			}
		}
	}
}
