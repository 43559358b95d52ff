/*
 * Reads and writes the application's settings in an XML configuration file under the local
 * application data folder, and creates an empty configuration document there if the file is
 * missing. Every read or write reopens the file through _GetConfiguration. The only cached state
 * is the thumbnail cell list: _ReadSettings loads it lazily on first use, and SaveMonitorsSection
 * resets it to null so the next read reloads it. When IsConfig is false nothing is read from the
 * file: the count getters return their defaults, and the Thumbnails lookups return null or an
 * empty list. Errors from reading or saving are logged and swallowed, which leaves the defaults in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ralvaTra.Patient.Data;
using System.IO;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels.Config
{
    /// <summary>
    /// Настройки из конфигурационного файла
    /// </summary>
    public class AppConfig
    {
        private const string CONFIG_FILE_NAME = "CentralMonitor.Config.xml";
        private const int DEFAULT_PANELS_COUNT = 4;
        private const int DEFAULT_MONITORS_COUNT = 1;

        /// <summary>
        /// Cached cell settings. Null means not loaded yet or cleared after a save. An empty list
        /// means the file was loaded and holds no cells.
        /// </summary>
        private List<ThumbnailConfigElement> _thumbnails;

        private int _panelsPerScreenCount;
        private int _monitorsCount;

        /// <summary>
        /// Defaults to false, in which case the file is never consulted for counts or cells.
        /// </summary>
        public AppConfig(bool useConfig = false)
        {
            IsConfig = useConfig;
        }
        /// <summary>
        /// Использовать конфиг или читать данные с сервера
        /// </summary>
        public bool IsConfig { get; }

        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(OperatorViewModel));

        /// <summary>
        /// Количество панелей на мониторе
        /// </summary>
        public int PanelsPerScreenCount
        {
            get
            {
                // Reset to the default on every get, so a value assigned through the setter is
                // replaced the next time the property is read.
                _panelsPerScreenCount = DEFAULT_PANELS_COUNT;

                try
                {
                    // Forces the lazy cell load. The panel count itself is read straight from
                    // appSettings on every call.
                    _ReadSettings();
                    // A missing key makes the indexer return null, and reading .Value then throws.
                    // The catch logs it and the default 4 is returned. A non-numeric value fails
                    // TryParse and also keeps the default.
                    if (IsConfig && int.TryParse(_GetConfiguration().AppSettings.Settings[ConfigHelper.NumberOfPanelsPerScreen].Value, out int result))
                    {
                        _panelsPerScreenCount = result;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }

                return _panelsPerScreenCount;
            }

            set => _panelsPerScreenCount = value;
        }


        /// <summary>
        /// Количество мониторов
        /// </summary>
        public int MonitorsCount
        {
            get
            {
                // Reset to the default 1 on every get, in the same way as PanelsPerScreenCount.
                _monitorsCount = DEFAULT_MONITORS_COUNT;
                try
                {
                    _ReadSettings();

                    if (IsConfig && int.TryParse("1", out int result))
                    {
                        _monitorsCount = result;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
                return _monitorsCount;
            }
            set => _monitorsCount = value;

        }

        /// <summary>
        /// Все настройки ячеек всех мониторов конфигурации
        /// </summary>
        /// <returns></returns>
        public List<ThumbnailConfigElement> Thumbnails()
        {
            // Loads only on the first call. After that, every caller receives the same list
            // instance, so a change made to it is seen by all of them.
            _ReadSettings();
            return _thumbnails;
        }

        /// <summary>
        /// Все настройки ячеек конкретного монитора конфигурации
        /// </summary>
        /// <param name="monitorUid"></param>
        /// <returns></returns>
        public List<ThumbnailConfigElement> Thumbnails(string monitorUid)
        {
            // When no cells are loaded this returns an empty list instead of null, so callers can
            // enumerate the result directly.
            return Thumbnails()?.FindAll(x => x.MonitorUID == monitorUid) ?? new List<ThumbnailConfigElement>();
        }

        /// <summary>
        /// Получение конфигурации одной конкретной ячейки
        /// </summary>
        /// <param name="monitorUid"></param>
        /// <param name="positionX"></param>
        /// <param name="positionY"></param>
        /// <returns></returns>
        public ThumbnailConfigElement Thumbnails(string monitorUid, int positionX, int positionY)
        {
            // Returns the first matching element. It returns null when nothing matches or nothing
            // is loaded. If several elements share a monitor and position, only the first one is
            // used.
            return Thumbnails()?.Find(x => x.PositionX == positionX && x.PositionY == positionY && x.MonitorUID == monitorUid);
        }

        private void _ReadSettings()
        {
            // Once loaded, the cache is reused until SaveMonitorsSection clears it.
            if (_thumbnails != null)
            {
                return;
            }

            if (IsConfig)
            {
                _ReadConfig();
            }
        }

        /// <summary>
        /// Чтение конфигурации из файла
        /// </summary>
        private void _ReadConfig()
        {
            // The cast yields null if the section is absent. The list is created anyway, so an
            // absent section counts as loaded with zero cells and is not read again.
            var section = _GetConfiguration().GetSection(ConfigHelper.DisplayConfig) as DisplayConfig;
            _thumbnails = new List<ThumbnailConfigElement>();

            if (section != null)
            {
                foreach (object config in section.Instance)
                {
                    if (config is ThumbnailConfigElement thumbnailConfigElement)
                    {
                        _thumbnails.Add(thumbnailConfigElement);
                    }
                }
            }
        }

        public void Set(string param, string value)
        {
            try
            {
                var configuration = _GetConfiguration();
                // The key is added when absent and overwritten otherwise, and then only the
                // modified parts are saved.
                if (!configuration.AppSettings.Settings.AllKeys.Contains(param))
                {
                    configuration.AppSettings.Settings.Add(new System.Configuration.KeyValueConfigurationElement(param, value));
                }
                else
                {
                    configuration.AppSettings.Settings[param].Value = value;
                }

                configuration.Save(System.Configuration.ConfigurationSaveMode.Modified);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public void SaveMonitorsSection(IList<Settings.MonitorSetupViewModel> singleMonitorsCollection)
        {
            try
            {
                var configuration = _GetConfiguration();

                var displayConfig = configuration.GetSection(ConfigHelper.DisplayConfig) as DisplayConfig;
                // If the file has no DisplayConfig section, one is added and then fetched again,
                // so the typed instance used below belongs to this configuration object.
                if (displayConfig == null)
                {
                    configuration.Sections.Add(ConfigHelper.DisplayConfig, new DisplayConfig());
                    displayConfig = configuration.GetSection(ConfigHelper.DisplayConfig) as DisplayConfig;
                }

                ThumbnailConfigCollection thumbConfigCollection = new ThumbnailConfigCollection();

                foreach (Settings.MonitorSetupViewModel monitorSetupViewModel in singleMonitorsCollection)
                {
                    foreach (Settings.SettingsCellInfo cell in monitorSetupViewModel.MonitorCells)
                    {
                        // Cells without a positive position, an exam space or a monitor id are
                        // skipped, so unassigned cells are not written. The element takes its
                        // monitor id from the monitor, not from the cell.
                        if (cell.PositionX <= 0 || cell.PositionY <= 0 || string.IsNullOrEmpty(cell.ExamSpace) || string.IsNullOrEmpty(cell.MonitorUID))
                            continue;

                        var config = new ThumbnailConfigElement
                        {
                            MonitorUID = monitorSetupViewModel.MonitorUID,
                            PositionX = cell.PositionX,
                            PositionY = cell.PositionY,
                            ExamSpace = cell.ExamSpace
                        };
                        thumbConfigCollection.Add(config);
                    }
                }

                // The whole collection is replaced, so any cell missing from the input is removed
                // from the file.
                displayConfig.Instance = thumbConfigCollection;
                configuration.Save(System.Configuration.ConfigurationSaveMode.Full);

                // The cache is cleared only after the save succeeds, so the next Thumbnails call
                // rereads the new file. If the save throws, the old cache stays.
                _thumbnails = null;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private System.Configuration.Configuration _GetConfiguration()
        {
            var configFileMap = new System.Configuration.ExeConfigurationFileMap();

            string configFilePath = Path.Combine(CommonPaths.LocalAppData, CONFIG_FILE_NAME);

            configFileMap.ExeConfigFilename = configFilePath;

            // A missing file is seeded with an empty configuration root so it can be opened and
            // saved. A failed write is only logged, and the open below still runs.
            if (!File.Exists(configFilePath))
            {
                try
                {
                    XDocument doc = new XDocument(
                            new XElement("configuration")
                        );
                    doc.Save(configFilePath);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }

            return System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configFileMap, System.Configuration.ConfigurationUserLevel.None);
        }
    }
}
