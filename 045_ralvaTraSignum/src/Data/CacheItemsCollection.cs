/*
 * Wraps an ObservableCollection of settings items and, when editable, records which items were
 * added, modified and removed since the last Reset, exposing them as the Added, Modified and
 * Removed arrays. InsertItem and RemoveItem maintain those lists and subscribe or unsubscribe each
 * item's PropertyChanged. _OnItemPropertyChanged files edited items as modified and stamps
 * LastUpdated. The class's own CollectionChanged hides the base event and is raised only by the
 * forwarding handler or by item edits. Reset(items) and Apply write to Items directly, which skips
 * the tracking and the base notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ralvaTra.Signum.Data.Extensions;
using ralvaTra.Patient.Data;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
  public class CacheItemsCollection<T> : ObservableCollection<T>, IDisposable where T : class, ISettingsInfo
  {
    private static ILog _logger = LogManager.GetLogger("CacheItemsCollection");

    private bool _isEditable = false;
    /// <summary>
    /// Hides the base event. Subscribers through this type see only what
    /// _CacheItemsCollectionCollectionChanged forwards while editable, plus the Reset notices
    /// raised for item edits.
    /// </summary>
    public new event NotifyCollectionChangedEventHandler CollectionChanged;

    /// <summary>
    /// The three tracking lists are created only for an editable collection and are set to null by
    /// Dispose.
    /// </summary>
    private List<ISettingsInfo> _modified;
    private List<ISettingsInfo> _added;
    private List<ISettingsInfo> _removed;

    public CacheItemsCollection(bool isEditable, T[] items)
      : base(items)
    {
      _isEditable = isEditable;
      _Initialize();
    }

    public CacheItemsCollection()
    {
      _isEditable = true;
      _Initialize();
    }

    private void _Initialize()
    {
      // Only an editable collection watches its items' property changes.
      if (_isEditable)
      {
        _added = new List<ISettingsInfo>();
        _modified = new List<ISettingsInfo>();
        _removed = new List<ISettingsInfo>();

        foreach (var item in Items)
        {
          var ss = (INotifyPropertyChanged)item;
          if (ss != null)
          {
            ss.PropertyChanged += _OnItemPropertyChanged;
          }
        }
      }
      // This handler is attached in both modes, but it does nothing for a read-only collection.
      base.CollectionChanged += _CacheItemsCollectionCollectionChanged;
    }

    private void _CacheItemsCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_isEditable)
      {
        // Stamps newly added items unless the global DoNotSetLastUpdatedOnChange flag is set. The
        // direct cast requires every added item to implement ISyncable.
        if (e.Action == NotifyCollectionChangedAction.Add && !InfoTypes.DoNotSetLastUpdatedOnChange)
        {
          foreach (object item in e.NewItems)
          {
            ((ISyncable)item).LastUpdated = DateTime.UtcNow;
          }
        }
        if (CollectionChanged != null)
        {
          CollectionChanged.Invoke(this, e);
        }
      }
    }

    protected override void InsertItem(int index, T item)
    {
      if (_isEditable)
      {
        var ss = (INotifyPropertyChanged)item;
        if (ss != null)
        {
          ss.PropertyChanged += _OnItemPropertyChanged;
        }
        // Once an item is recorded as added, later edits to it are not also reported as
        // modifications.
        _added.Add(item);
      }
      base.InsertItem(index, item);
    }

    /// <summary>
    /// Only unsubscribes the items. Cleared items are not recorded as removed, and the tracking
    /// lists are left as they are.
    /// </summary>
    protected override void ClearItems()
    {
      if (_isEditable)
      {
        foreach (var item in Items)
        {
          var ss = (INotifyPropertyChanged)item;
          if (ss != null)
          {
            ss.PropertyChanged -= _OnItemPropertyChanged;
          }
        }
      }
      base.ClearItems();
    }

    protected override void RemoveItem(int index)
    {
      if (_isEditable)
      {
        var ss = (INotifyPropertyChanged)Items[index];
        if (ss != null)
        {
          ss.PropertyChanged -= _OnItemPropertyChanged;
        }
        ISettingsInfo si = Items[index];
        if (_modified.Contains(si))
        {
          _modified.Remove(si);
        }
        if (_added.Contains(si))
        {
          _added.Remove(si);
        }
        // A removal is recorded only when this is the last item with its UniqueId, compared
        // ignoring case. For example, with two items whose id is "A", removing one finds 2 matches
        // and records nothing, while removing the second records it.
        if (Items.Count(i => String.Compare(i.UniqueId, si.UniqueId, StringComparison.OrdinalIgnoreCase) == 0) == 1)
        {
          _removed.Add(Items[index]);
        }
      }
      base.RemoveItem(index);
    }

    void _OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Returns early once Dispose has nulled the lists.
      if (_added == null && _modified == null && _removed == null)
        return;

      ISyncable syncable = sender as ISyncable;
      if (syncable != null && !InfoTypes.DoNotSetLastUpdatedOnChange)
      {
        _logger.Info("Config item was modified - Type: " + sender.GetType().Name + ", ToString: " + sender.ToString());
        syncable.LastUpdated = DateTime.UtcNow;
      }

      // UniqueId is compared exactly here, unlike the case-insensitive match in RemoveItem.
      ISettingsInfo si = _added.FirstOrDefault((m) => m.UniqueId == (sender as ISettingsInfo).UniqueId);
      if (si != null)
      {
        //don't send modified for items that are added later
        return;
      }

      si = _modified.FirstOrDefault((m) => m.UniqueId == (sender as ISettingsInfo).UniqueId);
      if (si == null) //in case it was already changed before
        _modified.Add(sender as ISettingsInfo);

      si = _removed.FirstOrDefault((m) => m.UniqueId == (sender as ISettingsInfo).UniqueId);
      // An edit to an item already recorded as removed throws, and this happens after the item has
      // been added to the modified list.
      if (si != null)
      {
        throw new InvalidOperationException("Item was changed after being removed!");
      }

      // A Reset action tells listeners to reread the whole collection, since no single index
      // changed.
      if (CollectionChanged != null)
        CollectionChanged.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      _logger.Debug("Item with in EditorCache was changed. UniqueId=" + (sender as ISettingsInfo).UniqueId.ToString());
    }

    /// <summary>
    /// Clears the tracking lists, then fills Items directly with the handler detached. The new
    /// contents are therefore not tracked as added and raise no forwarded event. The new items are
    /// still subscribed for later edits.
    /// </summary>
    public void Reset(ISettingsInfo[] items)
    {
      base.CollectionChanged -= _CacheItemsCollectionCollectionChanged;
      this.Reset();
      this.Items.Clear();
      foreach (var item in items)
      {
        this.Items.Add(item as T);
        var ss = item as INotifyPropertyChanged;
        if (ss != null)
        {
          ss.PropertyChanged += _OnItemPropertyChanged;
        }
      }
      base.CollectionChanged += _CacheItemsCollectionCollectionChanged;
    }

    /// <summary>
    /// Merges changes from elsewhere straight into Items, matching items by exact UniqueId and
    /// without touching the tracking lists. Added items whose id already exists are skipped.
    /// Modified and removed entries whose id is not present are ignored.
    /// </summary>
    public void Apply(ISettingsInfo[] added, ISettingsInfo[] modified, ISettingsInfo[] removed)
    {
      foreach (var item in added)
      {
        var existingItem = this.Items.FirstOrDefault(i => i.UniqueId == item.UniqueId);
        if (existingItem == null)
        {
          _Fix(item);
          this.Items.Add(item as T);
          var addedSs = item as INotifyPropertyChanged;
          if (addedSs != null)
          {
            addedSs.PropertyChanged += _OnItemPropertyChanged;
          }
        }
      }
      foreach (var item in modified)
      {
        var existingItem = this.Items.FirstOrDefault(i => i.UniqueId == item.UniqueId) as ISettingsInfo;
        if (existingItem != null)
        {
          this.Items.Remove(existingItem as T);
          var oldSs = existingItem as INotifyPropertyChanged;
          if (oldSs != null)
          {
            oldSs.PropertyChanged -= _OnItemPropertyChanged;
          }
          // The replacement goes to the end of the list, not into the old item's position.
          this.Items.Add(item as T);
          var newSs = item as INotifyPropertyChanged;
          if (newSs != null)
          {
            newSs.PropertyChanged += _OnItemPropertyChanged;
          }
        }
      }
      foreach (var item in removed)
      {
        var existingItem = this.Items.FirstOrDefault(i => i.UniqueId == item.UniqueId) as ISettingsInfo;
        if (existingItem != null)
        {
          this.Items.Remove(existingItem as T);
          var removedSs = existingItem as INotifyPropertyChanged;
          if (removedSs != null)
          {
            removedSs.PropertyChanged -= _OnItemPropertyChanged;
          }
        }
      }
    }

    /// <summary>
    /// Before a montage is added, a last trace with no name is dropped. Only that one trailing
    /// trace is checked.
    /// </summary>
    private void _Fix(ISettingsInfo item)
    {
      if (item.InfoType == InfoTypes.MontageInfo)
      {
        Montage m = item as Montage;
        int index = m.Traces.Count - 1;
        if (index >= 0 && m.Traces[index].Name == null)
          m.Traces.RemoveAt(index);
      }
    }

    /// <summary>
    /// Each of these three properties returns a snapshot array, so later tracking does not change
    /// what a caller already holds.
    /// </summary>
    public ISettingsInfo[] Added
    {
      get
      {
        return _added.ToArray();
      }
    }

    public ISettingsInfo[] Modified
    {
      get
      {
        return _modified.ToArray();
      }
    }

    public ISettingsInfo[] Removed
    {
      get
      {
        return _removed.ToArray();
      }
    }

    public void Reset()
    {
      if (_isEditable)
      {
        this._removed.Clear();
        this._added.Clear();
        this._modified.Clear();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Clears the forwarded event and the tracking lists. Later item edits then hit the early
    /// return in _OnItemPropertyChanged.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        CollectionChanged = null;
        Reset();
        _removed = null;
        _added = null;
        _modified = null;
      }
    }

    /// <summary>
    /// Remove and Add run the normal tracking, which the following lines partly undo: existingInfo
    /// is taken out of the removed list, and newInfo is moved from added to modified. The handler
    /// is detached for the whole call, so no forwarded event is raised. When setModified is false,
    /// the tracked lists are also pushed through Apply.
    /// </summary>
    public void Replace(T existingInfo, T newInfo, bool setModified = true)
    {
      base.CollectionChanged -= _CacheItemsCollectionCollectionChanged;
      this.Remove(existingInfo);
      this.Add(newInfo);
      _removed.Remove(existingInfo);
      _modified.Add(newInfo);
      _added.Remove(newInfo);
      if (!setModified)
      {
        this.Apply(_added.ToArray(), _modified.ToArray(), _removed.ToArray());
      }
      base.CollectionChanged += _CacheItemsCollectionCollectionChanged;
    }
  }
}
