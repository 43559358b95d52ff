/*
 * Lays out one DisplaySettings editor per monitor setup and coordinates cell selection across
 * them. When the DataContext becomes a list of monitor setup view models, the grid is refilled
 * with editors placed two per row, each bound to its own setup. A single click in one editor
 * clears the highlighted cells in all the others and stores the clicked cell in the first setup's
 * layout settings. A double click asks that same layout settings object to change the monitor
 * position for the clicked cell's exam space.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Settings;

namespace ralvaTra.Monitoring.CentralMonitor.Controls.SettingsView
{
    public partial class DisplayCollection
    {
        public DisplayCollection()
        {
            InitializeComponent();
            DataContextChanged += _OnDataContextChanged;
        }

        private void _OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is List<MonitorSetupViewModel>)
            {
                var monitorSetupViewModelCollection = (List<MonitorSetupViewModel>)e.NewValue;
                if (e.NewValue == null)
                {
                    return;
                }

                // Clearing first means a new list replaces all editors rather than adding to them.
                MonitorCollectionGrid.Children.Clear();

                for (int i = 0; i < monitorSetupViewModelCollection.Count; i++)
                {
                    // Editors fill two columns row by row: index 3 gives row 1, column 1, and
                    // index 4 gives row 2, column 0.
                    int positionX = i / 2;
                    int positionY = i % 2;

                    var displaySettings = new DisplaySettings
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };
                    displaySettings.PropertyChangedButtonSingleClick += _MonitorSetupOnPropertyChangedButtonSingleClick;
                    displaySettings.PropertyChangedButtonDoubleClick += _MonitorSetupOnPropertyChangedButtonDoubleClick;
                    // Binding with the setup as Source makes it the editor's DataContext, which
                    // triggers that editor to build its own cell grid.
                    displaySettings.SetBinding(DataContextProperty, new Binding
                    {
                        Source = monitorSetupViewModelCollection[i]
                    });

                    Grid.SetRow(displaySettings, positionX);
                    Grid.SetColumn(displaySettings, positionY);

                    MonitorCollectionGrid.Children.Add(displaySettings);
                }
            }
        }

        private void _MonitorSetupOnPropertyChangedButtonDoubleClick(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            List<MonitorSetupViewModel> monitorSetupViewModels = DataContext as List<MonitorSetupViewModel>;
            if (monitorSetupViewModels != null)
            {
                DisplaySettings displaySettings = sender as DisplaySettings;

                // Only the first setup's LayoutSettingsViewModel receives the change, whichever
                // editor was double-clicked; nothing happens when the list is empty or the sender
                // is not a DisplaySettings.
                MonitorSetupViewModel monitorSetupViewModel = monitorSetupViewModels.FirstOrDefault();
                if (monitorSetupViewModel != null && displaySettings != null)
                {
                    monitorSetupViewModel.LayoutSettingsViewModel.ChangeMonitorPosition(displaySettings.SettingsCellInfo.ExamSpace);
                }
            }
        }

        private void _MonitorSetupOnPropertyChangedButtonSingleClick(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            DisplaySettings displaySettings = sender as DisplaySettings;

            // Other editors have their cell highlights reset, so only the clicked editor can show
            // a selected cell.
            foreach (object monitor in MonitorCollectionGrid.Children)
            {
                if (monitor is DisplaySettings && !Equals(monitor, displaySettings))
                {
                    ((DisplaySettings)monitor).ResetCellsState();
                }
            }

            if (displaySettings != null)
            {
                List<MonitorSetupViewModel> monitorSetupViewModels = DataContext as List<MonitorSetupViewModel>;
                if (monitorSetupViewModels == null)
                {
                    return;
                }

                MonitorSetupViewModel monitorSetupViewModel = monitorSetupViewModels.FirstOrDefault();
                if (monitorSetupViewModel != null)
                {
                    // The editor's SettingsCellInfo already holds the cell that the click set or
                    // cleared, since the editor updates it before raising the event.
                    monitorSetupViewModel.LayoutSettingsViewModel.SettingsCell = displaySettings.SettingsCellInfo;
                }
            }
        }
    }
}
