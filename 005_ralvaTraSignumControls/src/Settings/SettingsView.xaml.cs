/*
 * Tabbed settings view in which ShowSaveChangesDialog acts as a one-shot trigger: setting it to
 * true runs the save-changes dialog, stores the outcome in CloseSettingsView and resets the
 * trigger. A MainTabStripPlacement of Left hides the close tab item. Selecting the close item, or
 * the view becoming visible, switches to tab index 1. The close and perspective handlers call a
 * SettingsViewModel taken from DataContext and ignore any exception.
 */
using ralvaTra.Signum.Controls.CommonControls;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Settings
{
  public partial class SettingsView : InterceptLeaveTabControl
  {
    #region public static readonly DependencyProperty ...

    public static readonly DependencyProperty MainTabStripPlacementProperty =
      DependencyProperty.Register("MainTabStripPlacement", typeof(Dock), typeof(SettingsView), new PropertyMetadata(Dock.Top));

    public static readonly DependencyProperty CloseSettingsViewProperty
        = DependencyProperty.Register("CloseSettingsView", typeof(bool), typeof(SettingsView), new UIPropertyMetadata(false));

    public static readonly DependencyProperty ShowSaveChangesDialogProperty
        = DependencyProperty.Register("ShowSaveChangesDialog", typeof(bool), typeof(SettingsView), new UIPropertyMetadata(false));
    #endregion


    #region public ... Property {get;set;}
    public Dock MainTabStripPlacement {
      get { return (Dock)GetValue(MainTabStripPlacementProperty); }
      set { SetValue(MainTabStripPlacementProperty, value); }
    }

    public bool CloseSettingsView
    {
      get { return (bool)GetValue(CloseSettingsViewProperty); }
      set { SetValue(CloseSettingsViewProperty, value); }
    }

    public bool ShowSaveChangesDialog
    {
        get { return (bool)GetValue(ShowSaveChangesDialogProperty); }
        set { SetValue(ShowSaveChangesDialogProperty, value); }
    }
    #endregion

    public SettingsView()
    {
      InitializeComponent();
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);

      // Resetting the trigger to false in _ExecuteShowSaveChangesDialog re-enters this method but
      // fails the true check, so the dialog is not shown twice.
      if (e.Property == ShowSaveChangesDialogProperty
          && ShowSaveChangesDialog)
      {
          _ExecuteShowSaveChangesDialog();
      }
      else if(e.Property == MainTabStripPlacementProperty)
      {
        // Only Left collapses the close item; Top, Right and Bottom show it.
        if (MainTabStripPlacement == Dock.Left)
        {
          PART_CloseTabItem.Visibility = Visibility.Collapsed;
        }
        else
        {
          PART_CloseTabItem.Visibility = Visibility.Visible;
        }
      }
    }

    private void _ExecuteShowSaveChangesDialog()
    {
      bool? res = _ShowSaveChangesDialog();
      // Only an explicit false keeps the view open; both true and null set CloseSettingsView to
      // true.
      if (res.HasValue && !res.Value) {
        CloseSettingsView = false;
      }
      else {
        CloseSettingsView = true;
      }

      // The reset makes a later set to true a real value change, so the trigger fires again.
      ShowSaveChangesDialog = false;
    }


    private void _CloseTabItemSelected(object sender, RoutedEventArgs e)
    {
      try
      {
        // If DataContext is not a SettingsViewModel, the cast yields null and the resulting
        // exception is swallowed. The tab switch already made still stands, and e stays unhandled.
        PART_CloseTabItem.IsSelected = false;
        PART_SettingsTabControl.SelectedIndex = 1;
        (DataContext as ViewModels.Settings.SettingsViewModel).CloseEditorCommand.Execute(null);

        e.Handled = true;
      }
      catch (Exception) { }
    }

    private void _IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // This tests the control's own Visibility rather than the new IsVisible value, so it also
      // runs when IsVisible turns false while Visibility stays Visible.
      if(Visibility == Visibility.Visible)
      {
        PART_SettingsTabControl.SelectedIndex = 1;
      }
    }

    private void _PerspectiveTabSelected(object sender, RoutedEventArgs e)
    {
      try
      {
        ViewModels.Settings.SettingsViewModel viewModel = DataContext as ViewModels.Settings.SettingsViewModel;
        // Any null link in the chain leaves id null, and nothing is moved.
        Guid? id = viewModel?.State?.Perspective?.PerspectiveId;
        if (id != null) {
          viewModel.PerspectivesEditorViewModel.PerspectivesView.MoveCurrentTo(id.Value, false);
        }
      }
      // Do nothing
      catch (Exception)
      {
      }
    }
  }
}
