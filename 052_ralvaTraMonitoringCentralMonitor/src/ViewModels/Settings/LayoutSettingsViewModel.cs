/*
 * Edits the monitor and panel layout on the settings screen. It keeps a list of
 * MonitorSetupViewModel objects, one per monitor, and each holds the SettingsCellInfo cells that
 * assign exam spaces to grid positions. The main constructor builds the monitors and their cells
 * from AppConfig. It then copies the configured counts into MonitorsCount and PanelsCount while
 * _initLoading is true, so those setters rebuild nothing. After construction, changing
 * MonitorsCount rebuilds the monitor list and keeps cells by monitor id, while changing
 * PanelsCount updates the panel count of every monitor. ChangeMonitorPosition moves or swaps an
 * exam space into the cell held in SettingsCell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Config;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Utils;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels.Settings
{
    public class LayoutSettingsViewModel : CentralMonitorViewModelBase
    {
        public List<int> NumberOfMonitorsList { get; set; } = new List<int>();
        /// <summary>
        /// Keys are panel counts as strings and values are display text. Every key is a perfect
        /// square, so the display grid comes out square.
        /// </summary>
        public Dictionary<string,string> NumberOfPanelsList { get; set; } = new Dictionary<string, string>();

        private SettingsCellInfo _settingsCellInfo;
        public SettingsCellInfo SettingsCell
        {
            get => _settingsCellInfo;
            set
            {
                _settingsCellInfo = value;
                // Only the debug string is announced; SettingsCell itself raises no change
                // notification.
                _SendPropertyChanged("SelectedCellInfoDebugString");
            }
        }

        public string SelectedCellInfoDebugString
        {
            get
            {
                if (_settingsCellInfo == null)
                {
                    return "";
                }

                // For example, a cell on monitor "M1" at x 2 and y 3 gives "M1 2 3".
                return string.Format("{0} {1} {2}", _settingsCellInfo.MonitorUID, _settingsCellInfo.PositionX, _settingsCellInfo.PositionY);
            }
        }


        /// <summary>
        /// Guards the count setters during construction and is set to false as the constructor's
        /// last step.
        /// </summary>
        bool _initLoading = true;
        public LayoutSettingsViewModel() { 
        
        }
        public LayoutSettingsViewModel(MainViewModel mainViewModel) : base(mainViewModel) {
            _monitors = new List<MonitorSetupViewModel>();
            _settingsCellInfo = new SettingsCellInfo();
            NumberOfMonitorsList = new List<int>()
                {
                   1,2,3,4,5
                };

            NumberOfPanelsList = new Dictionary<string, string>()
            {
                {"1","1 panel" },
                {"4","4 panels" },
                {"9","9 panels" },
                {"16","16 panels" }
            };

            // Must run before the counts are copied. While _initLoading is still true, the setters
            // only store values, so the cells just loaded are kept.
            _LoadCellsFromConfig();
            MonitorsCount = MainViewModel.Config.MonitorsCount;
            PanelsCount = MainViewModel.Config.PanelsPerScreenCount;
            _initLoading = false;
        }


        private List<MonitorSetupViewModel> _monitors;
        public List<MonitorSetupViewModel> Monitors
        {
            get => _monitors;
            set
            {
                _monitors = value;
                _SendPropertyChanged("Monitors");
            }
        }


        /// <summary>
        /// Количество отображаемых мониторов
        /// </summary>
        private int _monitorsCount;
        public int MonitorsCount
        {
            get => _monitorsCount;
            set
            {
                // Rebuilding is skipped during construction so the cells loaded from config are
                // not replaced.
                _monitorsCount = value; _SendPropertyChanged("MonitorsCount");
                if (!_initLoading)
                {
                    _ReinitMonitorContextMonitorAction();
                }
            }
        }

        private int _panelsCount;
        /// <summary>
        /// Количество отображаемых панелей
        /// </summary>
        public int PanelsCount
        {
            get => _panelsCount;
            set
            {
                _panelsCount = value; _SendPropertyChanged("PanelsCount");
                if (!_initLoading)
                {
                    // Updates the panel count on the existing monitors and leaves their cells
                    // untouched.
                    _ReinitMonitorContextPanelAction();
                }
            }
        }


        //общий метод для загрузки конфига
        private void _LoadCellsFromConfig()
        {
           // The counts here come from AppConfig, because this view model's count properties are
           // not set yet.
           List<MonitorSetupViewModel> monitors= _CreateMonitors(true);

            foreach (MonitorSetupViewModel monitorSetupViewModel in monitors)
            {
                List<SettingsCellInfo> cells = new List<SettingsCellInfo>();
                // The cells are copied, so edits made here leave AppConfig's cached elements
                // unchanged until a save.
                foreach (ThumbnailConfigElement config in MainViewModel.Config.Thumbnails(monitorSetupViewModel.MonitorUID))
                {
                    SettingsCellInfo settingsCellInfo = new SettingsCellInfo
                    {
                        PositionX = config.PositionX,
                        PositionY = config.PositionY,
                        MonitorUID = config.MonitorUID,
                        ExamSpace = config.ExamSpace
                    };
                    cells.Add(settingsCellInfo);
                }
                monitorSetupViewModel.MonitorCells = cells;
            }
            Monitors = monitors;
        }


    

        //связка
        private void _ReinitMonitorContextPanelAction()
        {
            var monitorSettings = Monitors;

            foreach (var setup in monitorSettings)
            {
                setup.PanelsCount = PanelsCount;
            }

            // Assigning null and then the same list raises two notifications. A binding that would
            // otherwise see the same reference therefore re-reads the items that were changed in
            // place.
            Monitors = null;
            Monitors = monitorSettings;
        }
        private void _ReinitMonitorContextMonitorAction()
        {
            //создаем мониторы по кол-ву мониторов
            List<MonitorSetupViewModel> monitorSettings = _CreateMonitors(false);
            // Monitor ids repeat by index. For example, going from 2 to 3 monitors keeps the cells
            // of the first two and gives the third an empty list. Going from 3 to 2 drops the
            // third monitor's cells.
            foreach (MonitorSetupViewModel monitorSetupViewModel in monitorSettings)
            {
                List<SettingsCellInfo> cells = new List<SettingsCellInfo>();
                // Every new monitor receives copies of the cells of the old monitor with the same
                // MonitorUID.
                foreach (MonitorSetupViewModel oldMonitor in Monitors.Where(m => m.MonitorUID == monitorSetupViewModel.MonitorUID))
                {
                    foreach (SettingsCellInfo oldCell in oldMonitor.MonitorCells)
                    {
                        SettingsCellInfo settingsCellInfo = new SettingsCellInfo
                        {
                            PositionX = oldCell.PositionX,
                            PositionY = oldCell.PositionY,
                            MonitorUID = oldCell.MonitorUID,
                            ExamSpace = oldCell.ExamSpace
                        };
                        cells.Add(settingsCellInfo);
                    }
                }
                monitorSetupViewModel.MonitorCells = cells;
            }

            Monitors = monitorSettings;
        }


        /// <summary>
        /// Places examSpaceName in the cell held in SettingsCell. If that cell already holds
        /// another exam space, the other one moves to examSpaceName's old cell, so the two swap.
        /// For example, suppose SettingsCell is monitor A at (1,1) holding "Bed 2", and "Bed 5"
        /// sits on A at (2,1). Then "Bed 5" goes to (1,1) and "Bed 2" goes to (2,1).
        /// </summary>
        public void ChangeMonitorPosition(string examSpaceName)
        {
            // Takes the first cell already holding this exam space, scanning monitors in order.
            // Later matches are ignored.
            SettingsCellInfo currentCell = null;
            foreach (var monitor in Monitors)
            {
                if (currentCell == null)
                {
                    currentCell = monitor.MonitorCells.FirstOrDefault(x => { return x.ExamSpace == examSpaceName; });
                }
            }


            //не нашли его в конфиге =(
            if (currentCell == null)
            {
                // Position 0,0 with an empty monitor id matches no monitor. A displaced exam space
                // is therefore removed rather than moved when the incoming one had no cell.
                currentCell = new SettingsCellInfo {
                    PositionX = 0,
                    PositionY = 0,
                    MonitorUID = "",
                    ExamSpace = examSpaceName
                };
            }

            // The move becomes a swap only when the selected cell already holds an exam space.
            bool inConfig = !string.IsNullOrEmpty(SettingsCell.ExamSpace);

            //убираем из конфигурации
            foreach (var monitor in Monitors)
            {
                string currExamSpaceName = examSpaceName;
                // Both exam spaces are removed from every monitor first, so after the re-adds
                // below neither one appears in more than one cell.
                monitor.MonitorCells.RemoveAll(x => x.ExamSpace == currExamSpaceName);

                if (inConfig)
                {
                    monitor.MonitorCells.RemoveAll(x => x.ExamSpace == SettingsCell.ExamSpace);
                }
            }

            //перемещаем настройки
            List<MonitorSetupViewModel> monitors = new List<MonitorSetupViewModel>();
            foreach (var monitor in Monitors)
            {
                // The same outcome applies to every monitor. It is true unless the selected cell
                // is exactly the exam space's current cell.
                if (SettingsCell.ExamSpace != currentCell.ExamSpace ||
                    SettingsCell.MonitorUID != currentCell.MonitorUID ||
                    SettingsCell.PositionX != currentCell.PositionX ||
                    SettingsCell.PositionY != currentCell.PositionY)
                {
                    if (monitor.MonitorUID == SettingsCell.MonitorUID)
                    {
                        monitor.MonitorCells.Add(new SettingsCellInfo()
                        {
                            ExamSpace = examSpaceName,
                            MonitorUID = SettingsCell.MonitorUID,
                            PositionX = SettingsCell.PositionX,
                            PositionY = SettingsCell.PositionY,
                        });
                    }
                    if (inConfig && monitor.MonitorUID == currentCell.MonitorUID)
                    {
                        monitor.MonitorCells.Add(new SettingsCellInfo()
                        {
                            ExamSpace = SettingsCell.ExamSpace,
                            MonitorUID = currentCell.MonitorUID,
                            PositionX = currentCell.PositionX,
                            PositionY = currentCell.PositionY,
                        });
                    }

                }

                monitors.Add(monitor);
            }

            // Clearing the selection ends the move, and the list reassignment raises a Monitors
            // change for the view.
            SettingsCell = null;
            Monitors = monitors;
        }



        /// <summary>
        /// Создаем отображение из переданных данных
        /// </summary>
        /// <param name="isConfig"></param>
        /// <returns></returns>
        private List<MonitorSetupViewModel> _CreateMonitors(bool isConfig)
        {
            // isConfig selects AppConfig's stored counts for the initial load, and the live
            // properties for a rebuild.
            int monitorsCount = isConfig ? MainViewModel.Config.MonitorsCount : MonitorsCount;

            List<MonitorSetupViewModel> monitors = new List<MonitorSetupViewModel>();
            for (int i = 0; i < monitorsCount; i++)
            {
                var monitor = new MonitorSetupViewModel(this)
                {
                    HeaderText = _GetMonitorHeaderText(i),
                    MonitorUID = _GetMonitorUid(i),
                };

                monitor.PanelsCount = isConfig ? MainViewModel.Config.PanelsPerScreenCount : PanelsCount;
                monitors.Add(monitor);
            }
            return monitors;
        }

  



        /// <summary>
        /// An index beyond the known monitor names gets a generated label. For example, index 4
        /// gives "Monitor 5".
        /// </summary>
        private string _GetMonitorHeaderText(int index)
        {
            if (index >= MonitorsHelper.Names.Count)
            {
                return "Monitor " + (index + 1);
            }
            
            return MonitorsHelper.Names[index];
        }

        /// <summary>
        /// The fallback produces the same text as the header, so a monitor without a known name has
        /// an id equal to its label.
        /// </summary>
        private string _GetMonitorUid(int index)
        {
            if (index >= MonitorsHelper.Names.Count)
            {
                return "Monitor " + (index + 1);
            }

            return MonitorsHelper.UIDs[index];
        }
    }
    /// <summary>
    /// Plain data holder with no change notification. Changes become visible because the layout
    /// view model replaces its whole Monitors list.
    /// </summary>
    public class MonitorSetupViewModel
    {
        public string HeaderText { get; set; }
        public string MonitorUID { get; set; }

        public int PanelsCount { get; set; }

        public LayoutSettingsViewModel LayoutSettingsViewModel { get; }

        public List<SettingsCellInfo> MonitorCells { get; set; }

        public MonitorSetupViewModel(LayoutSettingsViewModel layoutSettingsViewModel)
        {
            LayoutSettingsViewModel = layoutSettingsViewModel;
        }
    }
    /// <summary>
    /// One cell assignment. Positions start at 1. SaveMonitorsSection skips any cell with a
    /// position of 0 or less, an empty exam space or an empty monitor id.
    /// </summary>
    public class SettingsCellInfo
    {
        public string ExamSpace { get; set; }
        public string MonitorUID { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }

        /// <summary>
        /// На случай, если в дальнейшем потребуется индивидуальные настройки просмотра для клеток
        /// </summary>
        public Guid ElementId { get; set; }
    }
}
