/*
 * Decides which event markers pass the current filters and raises FilterChanged whenever a filter
 * input changes. The inputs are the search text, selectable lists of event types, categories and
 * priorities, and a confidence threshold. The three lists are rebuilt from the state's
 * configuration cache each time an exam opens. The event-type list is rebuilt again when applied
 * cache changes add or modify event type info. Each rebuilt list's own FilterChanged is forwarded
 * through _OnFilterChanged, so consumers subscribe once to this class and then call IsAccepted per
 * marker.
 */
namespace ralvaTra.Signum.ViewModels
{
  using ralvaTra.Patient.Data;
  using ralvaTra.Signum.Data;
  using System;
  using System.Linq;

  public class EventFilterViewModel : SignumViewModelBase
  {
    private string _searchText;
    private FilterListViewModel<EventType> _eventTypes;
    private FilterListViewModel<EventCategory> _eventCategories;
    private FilterListViewModel<EventPriority> _eventPriorities;
    private float _confidenceThreshold;

    /// <summary>
    /// Stored lowercased so IsAccepted can compare it against the lowercased marker text, which
    /// makes the match case-insensitive: "Spike" matches "spike wave".
    /// </summary>
    public string SearchText
    {
      get { return _searchText; }
      set
      {
        if (value != null)
        {
          _searchText = value.ToLower();
        }
        else
        {
          _searchText = value;
        }

        _SendPropertyChanged("SearchText");
        _OnFilterChanged();
      }
    }

    public FilterListViewModel<EventType> EventTypes
    {
      get { return _eventTypes; }
      set
      {
        _eventTypes = value;
        _SendPropertyChanged("EventTypes");
      }
    }

    public FilterListViewModel<EventCategory> EventCategories
    {
      get { return _eventCategories; }
      set
      {
        _eventCategories = value;
        _SendPropertyChanged("EventCategories");
      }
    }

    public FilterListViewModel<EventPriority> EventPriorities
    {
      get { return _eventPriorities; }
      set
      {
        _eventPriorities = value;
        _SendPropertyChanged("EventPriorities");
      }
    }

    public float ConfidenceThreshold
    {
      get { return _confidenceThreshold; }
      set
      {
        // Changes smaller than 0.009 are ignored, so moving from 0.5 to 0.505 raises no
        // notification and is not saved to the local configuration.
        if (Math.Abs(_confidenceThreshold - value) < 0.009)
        {
          return;
        }

        _confidenceThreshold = value;
        _SendPropertyChanged("ConfidenceThreshold");
        _OnFilterChanged();
        // Written back after the notifications so the value persists into the local UI
        // configuration.
        LocalUIConfiguration.Current.SpikeConfidenceThreshold = value;
      }
    }

    public event Action FilterChanged;

    public EventFilterViewModel(SignumStateManager state) : base(state)
    {
      State.ExamOpened += _ExamOpened;
      State.PropertyChanged += _StatePropertyChanged;
      // Assigned through the property so the stored value goes through the same tolerance check;
      // it is only applied when it differs from the initial 0 by at least 0.009.
      ConfidenceThreshold = LocalUIConfiguration.Current.SpikeConfidenceThreshold;
    }

    private void _StatePropertyChanged(object sender,
      System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Prune preview mode changes the outcome of IsAccepted, so listeners must re-filter.
      if (e.PropertyName == "IsInPrunePreviewMode")
      {
        _OnFilterChanged();
      }
    }

    /// <summary>
    /// Deleted markers are always rejected; otherwise every active criterion is ANDed, and a null
    /// list skips its criterion.
    /// </summary>
    public bool IsAccepted(EventMarker marker)
    {
      bool result = true;
      if (marker.Deleted)
      {
        return false;
      }

      result &= string.IsNullOrWhiteSpace(SearchText) || marker.SearchableText.ToLower().Contains(SearchText);
      // A marker passes if its type id is selected, or if its type id is not among the available
      // filters at all, so types unknown to the list are never hidden.
      result &= EventTypes == null || EventTypes.SelectedItems.Where(f => f.TypedItem != null).
        Select(f => f.TypedItem.EventTypeId).Contains(marker.EventTypeId) || !EventTypes.AvailableFilters.
        Where(f => f.TypedItem != null).Select(f => f.TypedItem.EventTypeId).Contains(marker.EventTypeId);

      // Category and priority are read from the marker's event type, so markers without one skip
      // both checks.
      if (marker.EventType != null)
      {
        result &= EventCategories == null || EventCategories.SelectedItems.Where(f => f.TypedItem != null).
          Select(f => f.TypedItem.CategoryId).Contains(marker.EventType.EventCategory);

        result &= EventPriorities == null || EventPriorities.SelectedItems.Where(f => f.TypedItem != null).
          Select(f => f.TypedItem.PriorityId).Contains(marker.EventType.EventPriority);
      }

      // Only markers with a positive probability are tested; with a threshold of 0.7, probability
      // 0.6 is rejected and 0.7 passes.
      if (marker.Probability > 0)
      {
        result &= 0 < marker.Probability && ConfidenceThreshold <= marker.Probability;
      }

      // Quality filtering applies only when the state is a ReaderStateManager; the segment found
      // for the marker's start time decides the result.
      var readerStateManager = State as ReaderStateManager;
      if (readerStateManager != null && readerStateManager.IsInPrunePreviewMode)
      {
        int segIdx;
        bool qualityOk;
        State.Segments.GetLastSegment(marker.StartTime, out segIdx, out qualityOk);
        result &= qualityOk;
      }

      // Markers whose event type has IsPVCEvent set also need the segment quality at their start
      // time to be acceptable, even outside prune preview mode.
      if (readerStateManager != null && marker.EventType != null && marker.EventType.IsPVCEvent)
      {
        int segIdx;
        bool qualityOk;
        State.Segments.GetLastSegment(marker.StartTime, out segIdx, out qualityOk);
        result &= qualityOk;
      }

      return result;
    }

    private void _ExamOpened()
    {
      _ResetEventTypes();
      _ResetEventCategories();
      _ResetEventPriorities();
      // Removing the handler before adding it keeps it subscribed exactly once when several exams
      // are opened in turn.
      State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
      State.ConfigCache.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;
    }

    /// <summary>
    /// The old list is detached first so it no longer triggers filtering; if the cache has no
    /// priorities the list becomes null and IsAccepted skips priority filtering.
    /// </summary>
    private void _ResetEventPriorities()
    {
      if (EventPriorities != null)
      {
        EventPriorities.FilterChanged -= _OnFilterChanged;
      }

      if (State.ConfigCache.EventPriorities.Count > 0)
      {
        EventPriorities = new FilterListViewModel<EventPriority>(State.ConfigCache.EventPriorities);
        EventPriorities.FilterChanged += _OnFilterChanged;
      }
      else
      {
        EventPriorities = null;
      }
    }

    private void _ResetEventCategories()
    {
      if (EventCategories != null)
      {
        EventCategories.FilterChanged -= _OnFilterChanged;
      }

      if (State.ConfigCache.EventCategories.Count > 0)
      {
        EventCategories = new FilterListViewModel<EventCategory>(State.ConfigCache.EventCategories);
        EventCategories.FilterChanged += _OnFilterChanged;
      }
      else
      {
        EventCategories = null;
      }
    }

    /// <summary>
    /// Unlike categories and priorities, the type list is created even when the cache is empty.
    /// </summary>
    private void _ResetEventTypes()
    {
      if (EventTypes != null)
      {
        EventTypes.FilterChanged -= _OnFilterChanged;
      }

      EventTypes = new FilterListViewModel<EventType>(State.ConfigCache.EventTypes);
      EventTypes.FilterChanged += _OnFilterChanged;
    }


    /// <summary>
    /// Exceptions are logged rather than rethrown so a failure here does not propagate back into
    /// the code raising the cache event.
    /// </summary>
    private void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
    {
      try
      {
        if (e.Applied)
        {
          if (e.Added.Where(a => a.InfoType == InfoTypes.EventTypeInfo).Union(
                e.Modified.Where(m => m.InfoType == InfoTypes.EventTypeInfo)).Count() > 0)
          {
            _ResetEventTypes();
          }
        }
      }
      catch (Exception ex)
      {
        _Logger.Error("_ConfigCacheStatusChanged event handler error.", ex);
      }
    }

    private void _OnFilterChanged()
    {
      if (FilterChanged != null)
      {
        FilterChanged();
      }
    }

    /// <summary>
    /// Detaches from state and cache events, disposes the three lists, and drops all FilterChanged
    /// subscribers before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
      if (State != null)
      {
        State.ExamOpened -= _ExamOpened;
        if (State.ConfigCache != null)
        {
          State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
        }
      }

      if (EventTypes != null)
      {
        EventTypes.Dispose();
      }

      if (EventCategories != null)
      {
        EventCategories.Dispose();
      }

      if (EventPriorities != null)
      {
        EventPriorities.Dispose();
      }

      this.FilterChanged = null;
      base.Dispose();
    }
  }
}
