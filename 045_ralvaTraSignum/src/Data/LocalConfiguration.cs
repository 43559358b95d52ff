/*
 * Holds the per-user reader settings: one calibration record per screen and a mapping from exam
 * type to the application that opens it. These settings live in a single shared instance that is
 * read from a file in the local application data folder. CurrentConfiguration loads that file once
 * under a lock, falling back to a new, immediately saved default. Edits to calibration pixel sizes
 * are forwarded to the base class as Calibration changes. Save writes the file and then notifies
 * listeners. Revert rereads the file and copies its values into the existing calibration objects,
 * so references held by callers stay valid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Interop;
using Toolbox.Utils;
using log4net;
using ralvaTra.Patient.Data;
using System.Windows.Forms;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class LocalConfiguration
        : ralvaTra.Patient.Data.ConfigurationBase<LocalConfigPropertiesChanged>
    {
        public const string defaultReaderName = "Review";
        /// <summary>
        /// Full path of the settings file: the local application data folder joined with the fixed
        /// file name below.
        /// </summary>
        private static string _currentUserConfigFilePath
        {
            get
            {
                return Path.Combine(CommonPaths.LocalAppData, _currentUserConfigFileName);
            }
        }
        private const string _currentUserConfigFileName = "Signum.Reader.User.Config.xml";
        private static LocalConfiguration _currentConfig;

        private static readonly object _currentConfigLock = new object();


        /// <summary>
        /// Lazily creates the shared instance; the lock makes concurrent first reads end up with
        /// one instance.
        /// </summary>
        public static LocalConfiguration CurrentConfiguration
        {
            get
            {
                lock (_currentConfigLock)
                {
                    if (_currentConfig == null)
                    {
                        try
                        {
                            // With no file present the load is skipped and the default branch
                            // below creates one.
                            if (System.IO.File.Exists(_currentUserConfigFilePath))
                            {
                                // The read is wrapped in an action so
                                // Tools.PerformIOActionWithRetry can rerun it within a five-second
                                // span; FileShare.Read lets other readers open the file meanwhile.
                                System.Action action = () =>
                                {
                                    using (FileStream file = new FileStream(_currentUserConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    {
                                        _currentConfig = _LoadConfig(file, true);
                                    }
                                };
                                Tools.PerformIOActionWithRetry(action, TimeSpan.FromSeconds(5));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed or unreadable load is only logged; _currentConfig then
                            // stays null and is replaced by defaults below.
                            LogManager.GetLogger(typeof(LocalConfiguration)).Error(ex);
                        }
                    }
                    // Reached when the file was missing or could not be loaded; the default is
                    // saved at once, so the next process finds a file on disk.
                    if (_currentConfig == null)
                    {
                        _currentConfig = new LocalConfiguration();
                        _currentConfig._Save();
                    }
                    return _currentConfig;
                }
            }
        }

        /// <summary>
        /// Reads the whole stream into one buffer and deserializes it. The subscribe flag hooks
        /// each calibration parameter's change event to this configuration. CurrentConfiguration
        /// passes true because that instance is the live one. Revert passes false because its copy
        /// only supplies values to CopyFrom and is then dropped.
        /// </summary>
        private static LocalConfiguration _LoadConfig(
            FileStream file,
            bool subscribe)
        {
            byte[] data = new byte[file.Length];
            file.Read(data, 0, data.Length);
            var config = Tools.DataContractDeserialize<LocalConfiguration>(data);
            if (subscribe)
            {
                foreach (var cp in config.CalibrationParameters)
                {
                    cp.PropertyChanged += config._CalibrationParameterPropertyChanged;
                }
            }
            return config;
        }

        /// <summary>
        /// Serialized field behind CalibrationParameters; GetCalibrationParameter grows it in place
        /// with Array.Resize.
        /// </summary>
        [DataMember]
        private CalibrationParameter[] _calibrationParameters;
        /// <summary>
        /// Starts with no calibration records and no pending changes; records are added per screen
        /// as windows ask for them.
        /// </summary>
        public LocalConfiguration()
        {
            CalibrationParameters = new CalibrationParameter[0];
            PendingChanges = false;
        }

        /// <summary>
        /// Drops the cached shared instance, so the next CurrentConfiguration read loads the file
        /// again; the instance this is called on is not changed.
        /// </summary>
        public void CloseCurrentConfig()
        {
            _currentConfig = null;
        }

        /// <summary>
        /// Listeners are notified and PendingChanges is cleared only after the write succeeds. On
        /// an exception the error is logged, and both the notification and the PendingChanges flag
        /// are left as they were.
        /// </summary>
        public override void  Save()
        {
 	        try
            {
                _Save();
                _NotifyConfigChanged();
                PendingChanges = false;
            }
            catch (Exception e)
            {
                LogManager.GetLogger(typeof(LocalConfiguration)).Error(e);
            }
        }

        /// <summary>
        /// Serializes before opening the file, so an error while serializing leaves the file as it
        /// was. FileShare.None keeps other readers out while the file is being written.
        /// </summary>
        private void _Save()
        {
            byte[] data = Tools.DataContractSerialize(this);
            Action action = () =>
            {
                using (FileStream file = new FileStream(_currentUserConfigFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                {
                    // OpenOrCreate does not truncate, so without this a shorter new content would
                    // leave the tail of the old bytes in the file.
                    file.SetLength(0);
                    file.Write(data, 0, data.Length);
                }
            };
            Tools.PerformIOActionWithRetry(action, TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Rereads the file without subscribing and copies its values into the current calibration
        /// objects instead of swapping them, so existing handlers and references still apply.
        /// PendingChanges is then cleared and listeners are told of the revert.
        /// </summary>
        public override void Revert()
        {
            _reverting = true;
            LocalConfiguration fromFile = null;
            Action action = () =>
            {
                using (FileStream file = new FileStream(_currentUserConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fromFile = _LoadConfig(file, false);
                }
            };
            Tools.PerformIOActionWithRetry(action, TimeSpan.FromSeconds(5));
            CopyFrom(fromFile);
            PendingChanges = false;
            _NotifyReverted();
        }

        /// <summary>
        /// Matches each current parameter to one in config by device name and exact bounds. A match
        /// copies its values across; no match resets the parameter to defaults. Parameters found
        /// only in config are not added. SingleOrDefault throws if config holds two matching
        /// records. For example, a current DISPLAY1 record at 0,0 1920x1080 with no such record in
        /// the file becomes uncalibrated with pixel size 0.282 x 0.282.
        /// </summary>
        public void CopyFrom(LocalConfiguration config)
        {
            for (int l = 0; l < CalibrationParameters.Length; l++)
            {
                var param = config.CalibrationParameters.SingleOrDefault((CalibrationParameter s)=> 
                {
                    return s.DeviceName == CalibrationParameters[l].DeviceName
                            && s.Bounds.X == CalibrationParameters[l].Bounds.X
                            && s.Bounds.Y == CalibrationParameters[l].Bounds.Y
                            && s.Bounds.Width == CalibrationParameters[l].Bounds.Width
                            && s.Bounds.Height == CalibrationParameters[l].Bounds.Height;
                });
                if (param == null)
                {
                    CalibrationParameters[l].CopyFrom(CalibrationParameter.CreateDefaultParameter(CalibrationParameters[l].DeviceName, CalibrationParameters[l].Bounds));
                    continue;
                }
                CalibrationParameters[l].CopyFrom(param);
            }
        }


        /// <summary>
        /// Finds the screen the window is on and returns its calibration record, creating and
        /// storing a default when none matches. A null window gives null. A new record is only held
        /// in memory until Save is called.
        /// </summary>
        public CalibrationParameter GetCalibrationParameter(Window window)
        {
            if (window == null)
            {
                return null;
            }
            Screen activeScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
            string deviceName = activeScreen.DeviceName;
            // The screen's device name can carry trailing NUL characters, so it is cut at the
            // first one; a name "DISPLAY1" followed by NULs becomes "DISPLAY1".
            if (deviceName.Contains((char)0))
            {
                deviceName = deviceName.Substring(0, activeScreen.DeviceName.IndexOf((char)0));
            }
            // A record matches only when the device name and all four bounds values are equal, so
            // moving or resizing a screen creates a new record.
            var calParam = CalibrationParameters.SingleOrDefault((CalibrationParameter s) => 
            {
                return s.DeviceName == deviceName
                        && s.Bounds.X == activeScreen.Bounds.X
                        && s.Bounds.Y == activeScreen.Bounds.Y
                        && s.Bounds.Width == activeScreen.Bounds.Width
                        && s.Bounds.Height == activeScreen.Bounds.Height;
            });
            if (calParam == null)
            {
                calParam = CalibrationParameter.CreateDefaultParameter(deviceName, activeScreen.Bounds);
                // Subscribing here lets later pixel size edits on the new record reach listeners
                // like records loaded from the file.
                calParam.PropertyChanged += _CalibrationParameterPropertyChanged;
                Array.Resize<CalibrationParameter>(ref _calibrationParameters, CalibrationParameters.Length + 1);
                CalibrationParameters[CalibrationParameters.Length - 1] = calParam;
            }
            return calParam;
        }

        /// <summary>
        /// Only pixel size edits are forwarded, as a Calibration change; changes to device name,
        /// bounds or the calibrated flag raise nothing at this level.
        /// </summary>
        private void _CalibrationParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PixelSize")
            {
                UnitPropertyChanged(sender, new ralvaTra.Patient.Data.ExtendedPropertyChangedEventArgs(e.PropertyName, 0), LocalConfigPropertiesChanged.Calibration);
            }
        }

        public CalibrationParameter[] CalibrationParameters
        {
            get
            {
                return _calibrationParameters;
            }
            private set
            {
                _calibrationParameters = value;
            }
        }

        /// <summary>
        /// One exam type to application pairing; the exam type id is stored as the string form of
        /// its Guid, and lookups compare those strings.
        /// </summary>
        [DataContract]
        public class ApplicationToExamType
        {
            [DataMember]
            public string ExamTypeId
            {
                get;
                set;
            }
            [DataMember]
            public string ApplicationName
            {
                get;
                set;
            }
            [DataMember]
            public string ApplicationPath
            {
                get; 
                set;
            }
        }

        [DataMember]
        private LocalConfiguration.ApplicationToExamType[] _applicationToExamType;

        /// <summary>
        /// Creates an empty array when the field is null, for example after loading a file that has
        /// no such member.
        /// </summary>
        public ApplicationToExamType[] ApplicationsToExamTypes
        {
            get
            {
                if (this._applicationToExamType == null)
                {
                    this._applicationToExamType = new LocalConfiguration.ApplicationToExamType[0];
                }
                return this._applicationToExamType;
            }
        }

        /// <summary>
        /// Updates the entry for the exam type in place, or appends a new one by rebuilding the
        /// array. The change is held only in memory until Save is called.
        /// </summary>
        public void SetExamTypeApplication(string applicationName, string applicationPath, Guid examTypeId)
        {
            if (_applicationToExamType == null)
            {
                _applicationToExamType = new LocalConfiguration.ApplicationToExamType[0];
            }
            var set = this._applicationToExamType.FirstOrDefault((ApplicationToExamType e) => { return e.ExamTypeId == examTypeId.ToString(); });
            if (set == null)
            {
                set = new LocalConfiguration.ApplicationToExamType();
                var list = new List<LocalConfiguration.ApplicationToExamType>(this._applicationToExamType);
                list.Add(set);
                this._applicationToExamType = list.ToArray();
            }
            set.ApplicationPath = applicationPath;
            set.ApplicationName = applicationName;
            set.ExamTypeId = examTypeId.ToString();
        }
        /// <summary>
        /// Finds the application for the exam type, using the default reader name when none is set.
        /// When the list is still null it is seeded with a default entry for this id, which is
        /// stored. When the list exists but has no entry, a default is returned without being
        /// stored. Both defaults have no application path.
        /// </summary>
        public ApplicationToExamType GetApplicationFromExamType(Guid examTypeId)
        {
            if (this._applicationToExamType == null)
            {
                this._applicationToExamType = new LocalConfiguration.ApplicationToExamType[]
                {
                     new LocalConfiguration.ApplicationToExamType
                    {
                        ExamTypeId = examTypeId.ToString(),
                        ApplicationName = LocalConfiguration.defaultReaderName
                    }
                };
            }
            var set = this._applicationToExamType.FirstOrDefault((ApplicationToExamType e) => { return e.ExamTypeId == examTypeId.ToString(); });
            if (set == null)
            {
                return new LocalConfiguration.ApplicationToExamType
                {
                    ExamTypeId = examTypeId.ToString(),
                    ApplicationName = LocalConfiguration.defaultReaderName
                };
            }
            return set;
        }

        /// <summary>
        /// Calibration record for one screen, identified by device name and bounds. Changes to its
        /// pixel size, including edits to the PixelSize object itself, surface as a "PixelSize"
        /// change.
        /// </summary>
        [DataContract]
        public class CalibrationParameter : NotifyPropertyChanged
        {
            [DataMember]
            private string _deviceName;
            [DataMember]
            private Rectangle _bounds;
            [DataMember]
            private PixelSize _pixelSize;
            [DataMember]
            private bool _calibrated;
            /// <summary>
            /// Not serialized, so it is false on a loaded record and tells the PixelSize getter to
            /// hook the event of the deserialized object.
            /// </summary>
            private bool _subscribed;

            public string DeviceName
            {
                get
                {
                    return _deviceName;
                }
                set
                {
                    _deviceName = value;
                    _SendPropertyChanged("DeviceName");
                }

            }

            public Rectangle Bounds
            {
                get{ return _bounds; }
                set
                {
                    _bounds = value;
                    _SendPropertyChanged("Bounds");
                }
            }

            public PixelSize PixelSize
            {
                get
                {
                    // Deserialization sets _pixelSize directly without the setter, so the first
                    // read hooks its change event here.
                    if (!_subscribed)
                    {
                        _pixelSize.PropertyChanged += _PixelSizePropertyChanged;
                        _subscribed = true;
                    }
                    return _pixelSize;
                }
                set 
                { 
                    _pixelSize = value;
                    _pixelSize.PropertyChanged += _PixelSizePropertyChanged;
                    _SendPropertyChanged("PixelSize"); 
                }
            }

            /// <summary>
            /// Turns edits inside the PixelSize object into a change of this record's PixelSize
            /// property.
            /// </summary>
            private void _PixelSizePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                _SendPropertyChanged("PixelSize");
            }

            public bool Calibrated
            {
                
                get
                {
                    return _calibrated;
                }
                set
                {
                    _calibrated = value;
                    _SendPropertyChanged("Calibrated");
                }
            }

            /// <summary>
            /// Default record for a screen: not calibrated, pixel size 0.282 by 0.282. The object
            /// initializer runs the PixelSize setter, which hooks the pixel size change event.
            /// </summary>
            public static CalibrationParameter CreateDefaultParameter(string deviceName, Rectangle bounds)
            {
                return new CalibrationParameter
                {
                    DeviceName = deviceName,
                    Calibrated = false,
                    PixelSize = new PixelSize
                    {
                        Width = 0.282,
                        Height = 0.282,
                    },
                    Bounds = bounds
                };
            }

            /// <summary>
            /// Copies values into the existing PixelSize object rather than replacing it, so the
            /// handler hooked on that object stays in place.
            /// </summary>
            internal void CopyFrom(CalibrationParameter newParameter)
            {
                DeviceName = newParameter.DeviceName;
                Calibrated = newParameter.Calibrated;
                PixelSize.Height = newParameter.PixelSize.Height;
                PixelSize.Width = newParameter.PixelSize.Width;
                Bounds = newParameter.Bounds;
            }
        }
    }
}
