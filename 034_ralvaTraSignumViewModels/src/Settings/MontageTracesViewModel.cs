/*
 * Edits the trace list of the montage selected in a shared MontageViewModel by mirroring a local
 * view-source collection and the montage's MontageTraces collection both ways. When the selected
 * montage changes, the view source is refilled on the dispatcher while a flag stops changes from
 * being copied back. After that, adds and removes in either collection are copied to the other,
 * and trace Index values are renumbered to 0..n-1. A placeholder NewMontageTrace collects input
 * for the next trace and is rebuilt when labels or config change. The add, delete and move
 * commands work on these collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using ralvaTra.Signum.Data;
using Toolbox.Utils;


namespace ralvaTra.Signum.ViewModels.Settings
{
  public class MontageTracesViewModel : ItemActionsViewModelBase
  {
    private MontageViewModel _montageViewModel;
    private ObservableCollection<MontageTrace> _montageTracesViewSource;
    /// <summary>
    /// Placeholder trace the user fills in before adding. It is rebuilt after every add and after
    /// every label or config change, so it always uses the current AllLabels.
    /// </summary>
    private MontageTrace _newMontageTrace;
    private bool _focusActiveTextBox;
    /// <summary>
    /// True while the view source is being refilled from MontageTraces. The view-source change
    /// handler then ignores events, so the Clear and re-adds are not copied back.
    /// </summary>
    private bool _syncing;

    public MontageTracesViewModel( SignumStateManager state, MontageViewModel montageViewModel )
      : base( state )
    {
      _montageViewModel = montageViewModel;

      _montageViewModel.PropertyChanged +=
        _MontageViewModelPropertyChanged;

      State.ConfigLoaded += _ConfigLoaded;

      MontageTracesViewSource = new ObservableCollection<MontageTrace>();
      MontageTracesViewSource.CollectionChanged +=
        _MontageTracesViewSourceCollectionChanged;
    }

    public override void Dispose()
    {
      _montageViewModel.PropertyChanged -=
        _MontageViewModelPropertyChanged;

      State.ConfigLoaded -= _ConfigLoaded;
      base.Dispose();
    }

    public SolidColorBrush[] TraceColors
    {
      get
      {
        return _montageViewModel.TraceColors;
      }
    }

    public ObservableCollection<MontageTrace> MontageTracesViewSource
    {
      get { return _montageTracesViewSource; }
      set
      {
        _montageTracesViewSource = value;
        _SendPropertyChanged("MontageTracesViewSource");
      }
    }

    public ObservableCollection<MontageTrace> MontageTraces
    {
      get { return _montageViewModel.MontageTraces; }
    }

    public MontageTrace NewMontageTrace
    {
      get { return _newMontageTrace; }
      set
      {
        _newMontageTrace = value;
        _SendPropertyChanged("NewMontageTrace");
      }
    }


    public MontageTrace SelectedMontageTrace
    {
      get { return _montageViewModel.SelectedMontageTrace; }
      set
      {
        _montageViewModel.SelectedMontageTrace = value;
        _SendPropertyChanged("SelectedMontageTrace");
      }
    }

    public MontageTrace[] SelectedMontageTraces
    {
      get { return _montageViewModel.SelectedMontageTraces; }
      set { _montageViewModel.SelectedMontageTraces = value; }
    }



    public bool FocusActiveTextBox
    {
      get { return _focusActiveTextBox; }
      set
      {
        _focusActiveTextBox = value;
        _SendPropertyChanged("FocusActiveTextBox");
      }
    }

    public IEnumerable<string> AllLabelNamesForSelectedSystem
    {
      get { return _montageViewModel.AllLabelNamesForSelectedSystem; }
    }

    public CacheItemsCollection<Label> AllLabels
    {
      get
      {
        return _montageViewModel?.AllLabels;
      }
    }

    private void _MontageViewModelPropertyChanged(
      object sender, PropertyChangedEventArgs e )
    {
      // The placeholder captures AllLabels when it is created, so a new label set needs a new
      // placeholder. This view model also exposes the property, so the change is raised again
      // here.
      if ( e.PropertyName == "AllLabelNamesForSelectedSystem" )
      {
        _CreateNewMontageTrace();
        _SendPropertyChanged( e.PropertyName );
      }
      else if ( e.PropertyName == "SelectedLabelSystem" )
      {
        _CreateNewMontageTrace();
      }
      else if ( e.PropertyName == "SelectedMontageTrace" )
      {
        _SendPropertyChanged( e.PropertyName );
      }
      else if ( e.PropertyName == "SelectedMontage" )
      {
        _SyncWithMontageViewModel();
      }
    }

    private async void _SyncWithMontageViewModel()
    {
      // Detaching before reattaching stops the handler from being added twice when several montage
      // switches happen in a row.
      _syncing = true;
      try
      {
        MontageTraces.CollectionChanged -=
          _MontageTracesCollectionChanged;

        await _DispatcherInvokeAsync(
            () =>
              {
                MontageTracesViewSource.Clear();
                foreach ( var trace in MontageTraces )
                {
                  MontageTracesViewSource.Add( trace );
                }
              } );

        MontageTraces.CollectionChanged +=
          _MontageTracesCollectionChanged;
      }
      finally
      {
        _syncing = false;
      }
      
    }

    private void _MontageTracesViewSourceCollectionChanged(
      object sender, NotifyCollectionChangedEventArgs e )
    {
      // Skips echoes while the view source is being refilled.
      if ( _syncing )
      {
        return;
      }

      switch ( e.Action )
      {
        case NotifyCollectionChangedAction.Add:
          foreach ( MontageTrace montageTrace in e.NewItems )
          {
            // The Contains checks stop changes from going back and forth. Adding here raises the
            // MontageTraces handler, but that handler finds the item already in the view source
            // and does nothing.
            if ( !MontageTraces.Contains( montageTrace ) )
            {
              montageTrace.Index = MontageTraces.Count;
              MontageTraces.Add( montageTrace );
            }
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach ( MontageTrace montageTrace in e.OldItems )
          {
            if ( MontageTraces.Contains( montageTrace ) )
            {
              MontageTraces.Remove( montageTrace );
            }
          }
          break;
      }

      // Move and other actions are not copied across, but every event still ends with renumbering.
      _UpdateTraceIndices();
    }

    private void _MontageTracesCollectionChanged(
      object sender, NotifyCollectionChangedEventArgs e )
    {
      switch ( e.Action )
      {
        case NotifyCollectionChangedAction.Add:
          foreach ( MontageTrace montageTrace in e.NewItems )
          {
            // For a trace added straight to MontageTraces, such as by ExecuteAddItem, the trace
            // gets the view-source count as its Index. With three traces at 0, 1 and 2, the new
            // one gets 3.
            if ( !MontageTracesViewSource.Contains( montageTrace ) )
            {
              montageTrace.Index = MontageTracesViewSource.Count;
              MontageTracesViewSource.Add( montageTrace );
            }
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach ( MontageTrace montageTrace in e.OldItems )
          {
            if ( MontageTracesViewSource.Contains( montageTrace ) )
            {
              MontageTracesViewSource.Remove( montageTrace );
            }
          }
          break;
      }

      _UpdateTraceIndices();

    }

    private void _UpdateTraceIndices()
    {
      // Sorts by the current Index and gives out 0, 1, 2 and so on, calling SetIndex only where
      // the value differs. For indices 0, 2 and 5, the last two become 1 and 2. OrderBy is stable,
      // so equal indices keep their collection order.
      int counter = -1;

      foreach ( var traceToDisplay in MontageTracesViewSource.OrderBy( t => t.Index ) )
      {
        if ( traceToDisplay.Index != ++counter )
        {
          traceToDisplay.SetIndex( counter );
        }
      }
    }

    private void _ConfigLoaded()
    {
      _CreateNewMontageTrace();
      // The handler is added on each ConfigLoaded event.
      State.ConfigCache.ConfigCacheStatusChanged +=
        _ConfigCacheStatusChanged;
    }

    private void _CreateNewMontageTrace()
    {
      NewMontageTrace = new MontageTrace(
        null, null, _montageViewModel.AllLabels
        );
    }

    private void _ConfigCacheStatusChanged( object sender, ConfigCacheEventArgs e )
    {
      try
      {
        // When a cache change is applied, the placeholder is rebuilt and each trace checks its
        // reference label again. Exceptions are logged and not rethrown, so a failure does not
        // reach the event source.
        if ( e.Applied )
        {
          _CreateNewMontageTrace();
          _UpdateTraceItems();
        }
      }
      catch ( Exception ex )
      {
        _Logger.Error( "_ConfigCacheStatusChanged event handler error.", ex );
      }

    }

    protected void _UpdateTraceItems()
    {
      if ( MontageTracesViewSource == null ) return;
      foreach ( var traceItem in MontageTracesViewSource )
      {
        traceItem.CheckRefLabel();
      }
    }

    protected override bool CanAddItem()
    {
      // A trace can be added when the montage is editable and selected, and one of two cases
      // holds. Either the placeholder has an Active electrode plus a Reference or a bipolar
      // Active, or both ActiveName and ReferenceName are empty or a single space.
      return !_montageViewModel.IsMontageReadOnly &&
        _montageViewModel.SelectedMontage != null &&
        (
          ( NewMontageTrace != null && NewMontageTrace.Active != null &&
            ( NewMontageTrace.Reference != null ||
              NewMontageTrace.Active.Description.Bipolar )
          ) ||
          ( NewMontageTrace != null && NewMontageTrace.ActiveName != null &&
            ( NewMontageTrace.ActiveName.Equals( " " ) || NewMontageTrace.ActiveName.Equals( "" ) ) &&
            ( NewMontageTrace.ReferenceName != null &&
             ( NewMontageTrace.ReferenceName.Equals( " " ) || NewMontageTrace.ReferenceName.Equals( "" ) )
          ) )
        );
    }

    protected override void ExecuteAddItem()
    {
      // Set to false here and true at the end, so each add changes the value in the bound view.
      FocusActiveTextBox = false;

      if ( MontageTraces.Count == 0 )
      {
        NewMontageTrace.Index = 0;
      }
      else
      {
        // Places the new trace after the highest index. For indices 0, 1 and 4 it gets 5. The
        // mirror handler then sets Index to the view-source count and renumbers.
        NewMontageTrace.Index = 1 + MontageTraces.Max( x => x.Index );
      }

      NewMontageTrace.SelectedInputType = InputType.StoredSignal;
      // With no reference, the input type becomes Recorded. A reference flagged IsReference also
      // becomes the montage's common reference.
      if ( NewMontageTrace.Reference == null )
      {
        NewMontageTrace.SelectedInputType = InputType.Recorded;
      }
      else if ( NewMontageTrace.Reference.IsReference )
      {
        _montageViewModel.CommonReference = NewMontageTrace.Reference;
      }

      // Matches the first combination's label name to a config label, ignoring case. With no
      // combinations, the name is null, nothing matches, and the color stays unchanged.
      var label = State.ConfigCache.Labels.FirstOrDefault(
        l => l.Name.ToLower() ==
          ( NewMontageTrace.Combinations.FirstOrDefault() )?.LabelName.ToLower() );

      if ( label != null )
      {
        NewMontageTrace.Color = label.DefaultColor;
      }

      NewMontageTrace.SetDefaultProperties();



      // Adding to MontageTraces raises the mirror handler, which also puts the trace into the view
      // source.
      MontageTraces.Add( NewMontageTrace );
      SelectedMontageTrace = NewMontageTrace;

      _CreateNewMontageTrace();
      FocusActiveTextBox = true;
    }



    protected override bool CanDeleteItem()
    {
      return !_montageViewModel.IsMontageReadOnly &&
        SelectedMontageTrace != null;
    }

    protected override void ExecuteDeleteItem()
    {
      int selectedIndex = -1;
      if (SelectedMontageTrace != null)
      {
        // The primary selection's index is saved before removal so the trace that moves into that
        // slot can be selected next.
        selectedIndex = SelectedMontageTrace.Index;
      }

      foreach ( var selectedChannel in SelectedMontageTraces )
      {
        // Removing from the view source also removes the trace from MontageTraces through the
        // mirror handler, and indices are compacted after each removal.
        MontageTracesViewSource.Remove( selectedChannel );
      }

      if ( selectedIndex > -1 )
      {
        // After compaction, the next trace takes the old index. Deleting index 2 of 0..4 selects
        // the former index 3. If the last trace was deleted, no trace matches and the selection
        // becomes null.
        SelectedMontageTrace =
          MontageTracesViewSource.SingleOrDefault( t => t.Index == selectedIndex );
      }
    }

    protected override bool CanMoveItemUp()
    {
      return !_montageViewModel.IsMontageReadOnly &&
        SelectedMontageTrace != null &&
        SelectedMontageTrace.Index > 0 &&
        SelectedMontageTraces.Count() == 1;
    }

    protected override void ExecuteMoveItemUp()
    {
      // Finds the trace with the largest Index below the selected one. That is the last match in
      // the ascending order.
      var montageTraceInListAbove = MontageTracesViewSource.OrderBy( t => t.Index ).Last(
         t => t.Index < SelectedMontageTrace.Index );

      _Swap( montageTraceInListAbove, SelectedMontageTrace );
    }

    protected override bool CanMoveItemDown()
    {
      return !_montageViewModel.IsMontageReadOnly &&
        SelectedMontageTrace != null &&
        SelectedMontageTrace.Index < _montageViewModel.MontageTraces.Count - 1 &&
        SelectedMontageTraces.Count() == 1;
    }

    protected override void ExecuteMoveItemDown()
    {
      var montageTraceInListBelow = MontageTracesViewSource.OrderBy( t => t.Index ).First(
        t => t.Index > SelectedMontageTrace.Index );

      _Swap( montageTraceInListBelow, SelectedMontageTrace );
    }


    /// <summary>
    /// Only Index values and view-source positions are exchanged. The order of items inside
    /// MontageTraces itself is not changed.
    /// </summary>
    private void _Swap( MontageTrace a, MontageTrace b )
    {
      int indexA = a.Index;
      int indexB = b.Index;
      b.Index = indexA;
      a.Index = indexB;

      int indexAInViewSource =
        MontageTracesViewSource.IndexOf( a );
      int indexBInViewSource =
        MontageTracesViewSource.IndexOf( b );
      // The first Move puts a in b's slot and shifts the items between. The second Move returns b,
      // found again, to a's old slot. For [X,A,Y,B], Move(1,3) gives [X,Y,B,A], then Move(2,1)
      // gives [X,B,Y,A]. For neighbours, the second Move does nothing.
      MontageTracesViewSource.Move( indexAInViewSource, indexBInViewSource );
      MontageTracesViewSource.Move(
        MontageTracesViewSource.IndexOf( b ), indexAInViewSource );
    }
  }
}
