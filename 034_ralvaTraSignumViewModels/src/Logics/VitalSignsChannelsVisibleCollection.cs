/*
 * Keeps a list of hardware channels for each vital-signs device type, with a visibility flag and a
 * checkbox-enabled flag per channel, and saves the visibility choices to an XML file. Initialize
 * builds a default list for every supported device type, with all channels visible and named from
 * the amplifier inputs. It then overlays the visibility read from the file, and Dispose writes the
 * lists back. In between, a view can bind to a sorted CollectionViewSource per device and listen
 * for PropertyChanged on each channel, while other code queries or changes visibility and checkbox
 * state. Each public method catches and logs its exceptions instead of throwing.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.VitalSignsHelpers;
using VitalSignsHelpers = ralvaTra.Signum.Data.VitalSignsHelpers;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Xml.Serialization;
using Toolbox.Utils;
using VitalSignsCommon;

namespace ralvaTra.Signum.ViewModels.Logics
{
    public class VitalSignsChannelsVisibleCollection : IDisposable
    {
        /// <summary>
        /// One entry per supported device type, built by Initialize. It stays null until Initialize
        /// has run, and every lookup goes through it.
        /// </summary>
        protected List<VS_DeviceChannelsVisibleForDevice> _channelsVisibleForDevice;

        #region IDisposable
        //-----------------------------------------------------------------
        public void Dispose()
        {
            // Saving comes before the lists are cleared below. In the other order the file would
            // hold device entries with empty channel lists, and the next read would restore
            // nothing.
            _SaveUserSettingsToFile();

            if (_channelsVisibleForDevice != null)
            {
                foreach (var deviceChannelsVisible  in _channelsVisibleForDevice)
                {
                    foreach(var channelVisible in deviceChannelsVisible.ChannelsVisibleList)
                    {
                        channelVisible.Dispose();
                    }

                    // Clearing leaves the device entries in place, so later lookups find the
                    // device but no channels, and IsChannelVisible answers true.
                    deviceChannelsVisible.ChannelsVisibleList.Clear();
                }
            }
        }
        #endregion //  IDisposable
        //-----------------------------------------------------------------



        #region Interface methods
        //-----------------------------------------------------------------
        public void Initialize(List<AmplifierInput> ampInputs)
        {
            // An exception here ends the build early and is only logged, leaving
            // _channelsVisibleForDevice partly filled.
            try
            {
                // Initialize all channels to default visibility state
                _channelsVisibleForDevice = new List<VS_DeviceChannelsVisibleForDevice>();
                foreach (var deviceType in VitalSignsHelpers.VShelper.GetSupportedDeviceTypes())
                {
                    VS_DeviceChannelsVisibleForDevice chVisForDev = new VS_DeviceChannelsVisibleForDevice()
                    {
                        DeviceType = deviceType,
                        ChannelsVisibleList = new VS_DeviceChannelsVisibleList()
                    };

                    // Get list of default activated hardware channels from patient server to initialize list of visible/invisible channels
                    foreach (var hwChannel in VitalSignsHelpers.VShelper.GetVSDeviceHardwareChannelsList(deviceType))
                    {
                        // The name comes from the first amplifier input with the same hardware
                        // channel. For example, with no input on channel 5, that channel is still
                        // listed and is named "? missing ?".
                        var input = ampInputs.FirstOrDefault(i => i.HardwareChannel == hwChannel);
                        string channelName = input != null ? input.AmplifierInputName : "? missing ?";

                        // Add channel to default visible channel list
                        VS_DeviceChannelVisible newVisInfo = new VS_DeviceChannelVisible(true, channelName, hwChannel);
                        chVisForDev.ChannelsVisibleList.Add(newVisInfo);
                    }

                    // Each device entry is added complete. After the loop the saved settings are
                    // read last, so they can only override the visibility of channels built here.
                    _channelsVisibleForDevice.Add(chVisForDev);
                }

                // Load user settings if existent
                _ReadUserSettingsFromFile();
            }
            catch(Exception ex)
            {
                // Failures are logged, not rethrown, so the caller cannot tell whether the
                // defaults or the saved settings were loaded.
                _logger.Error("Initialize failed.", ex);
            }
        }

        //-----------------------------------------------------------------
        public CollectionViewSource GetDeviceChannelsVisibleViewSource(VitalSignsDeviceType deviceType, System.ComponentModel.PropertyChangedEventHandler eventHandler)
        {
            try
            {
                var devChs = _GetListForDevice(deviceType);
                // Returns null both for a device type without an entry and, through the catch
                // below, when the lookup throws, for example before Initialize has run.
                if (devChs == null || devChs.ChannelsVisibleList == null)
                {
                    return null;
                }

                CollectionViewSource cvs = new CollectionViewSource();
                // The view shows channels in ascending HardwareChannel order, while the underlying
                // list keeps the order Initialize gave it.
                cvs.IsLiveSortingRequested = true;
                cvs.LiveSortingProperties.Add("HardwareChannel");
                cvs.SortDescriptions.Add(new System.ComponentModel.SortDescription("HardwareChannel", System.ComponentModel.ListSortDirection.Ascending));

                cvs.Source = devChs.ChannelsVisibleList;

                foreach (var ch in devChs.ChannelsVisibleList)
                {
                    // The handler is attached to each channel now in the list. The caller must
                    // pass the same handler to Unsubscribe for this device type to detach it, and
                    // calling this twice attaches it twice.
                    ch.PropertyChanged += eventHandler;
                }

                return cvs;
            }
            catch(Exception ex)
            {
                _logger.Error("GetDeviceChannelsVisibleViewSource failed.", ex);
                return null;
            }
        }

        //-----------------------------------------------------------------
        public void Unsubscribe(VitalSignsDeviceType deviceType, System.ComponentModel.PropertyChangedEventHandler eventHandler)
        {
            try
            {
                var devChs = _GetListForDevice(deviceType);
                if (devChs != null)
                {
                    foreach (var ch in devChs.ChannelsVisibleList)
                    {
                        // Removing a handler that was never attached leaves the event unchanged.
                        ch.PropertyChanged -= eventHandler;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Unsubscribe failed.", ex);
            }
        }

        //-----------------------------------------------------------------
        public bool IsChannelVisible(VitalSignsDeviceType deviceType, int hardwareChannel)
        {
            try
            {
                var devChVis = _GetListForDevice(deviceType);
                if (devChVis != null)
                {
                    // A channel missing from the list counts as visible. For example, asking about
                    // channel 9 when only channels 1 to 8 are listed returns true.
                    return devChVis.ChannelsVisibleList.FirstOrDefault(ch => ch.HardwareChannel == hardwareChannel)?.IsVisible ?? true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("IsChannelVisible failed.", ex);
            }

            // Reached for an unknown device type or after an exception, so the default answer here
            // is visible.
            return true;
        }

        //-----------------------------------------------------------------
        public void SetChannelCheckBoxEnabled(VitalSignsDeviceType deviceType, int hardwareChannel, bool isEnabled)
        {
            try
            {
                var devChVis = _GetListForDevice(deviceType);
                if (devChVis != null)
                {
                    var chVis = devChVis.ChannelsVisibleList.FirstOrDefault(ch => ch.HardwareChannel == hardwareChannel);
                    if (chVis != null)
                    {
                        // The checkbox state is [XmlIgnore] on the channel, so it is not saved and
                        // starts as true after each Initialize.
                        chVis.IsCheckBoxEnabled = isEnabled;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("SetChannelCheckBoxEnabled failed.", ex);
            }
        }
        #endregion // Interface methods
        //-----------------------------------------------------------------

        #region Protected methods
        //-----------------------------------------------------------------
        protected VS_DeviceChannelsVisibleForDevice _GetListForDevice(VitalSignsDeviceType deviceType)
        {
            // Returns the first entry for the device type, or null if there is none. A null
            // _channelsVisibleForDevice makes this throw, which each caller catches.
            return _channelsVisibleForDevice.FirstOrDefault(d => d.DeviceType == deviceType);
        }
        #endregion // Protected methods
        //-----------------------------------------------------------------


        #region User config file stuff
        //-----------------------------------------------------------------
        protected string _SettingsPathName
        {
            get
            {
                // One file holds the settings of all device types together.
                return Path.Combine(CommonPaths.LocalAppData, "VitalSignsVisibleChannels.xml");
            }
        }

        //-----------------------------------------------------------------
        protected void _ReadUserSettingsFromFile()
        {
            try
            {
                // XmlSerializer needs the public parameterless constructor of
                // VS_DeviceChannelVisible to rebuild each channel.
                XmlSerializer ser = new XmlSerializer(typeof(List<VS_DeviceChannelsVisibleForDevice>));
                List<VS_DeviceChannelsVisibleForDevice> userSettingsList;
                // FileMode.Open throws when the file does not exist yet, as on first use. That is
                // logged below and the defaults stay in place.
                using (FileStream fileStream = new FileStream(_SettingsPathName, FileMode.Open))
                {
                    userSettingsList = ser.Deserialize(fileStream) as List<VS_DeviceChannelsVisibleForDevice>;
                }

                if (userSettingsList != null)
                {
                    foreach(var devChVisible in userSettingsList)
                    {
                        // Entries are matched first by device type, then by hardware channel.
                        // Devices or channels in the file that the defaults lack are skipped, and
                        // default channels absent from the file keep their visibility.
                        var existentList = _channelsVisibleForDevice.FirstOrDefault(d => d.DeviceType == devChVisible.DeviceType);
                        if (existentList != null)
                        {
                            // Copy user state
                            foreach(var chVisible in devChVisible.ChannelsVisibleList)
                            {
                                var existChVis = existentList.ChannelsVisibleList.FirstOrDefault(ch => ch.HardwareChannel == chVisible.HardwareChannel);
                                if (existChVis != null)
                                {
                                    // Only visibility is copied. Names from the amplifier inputs
                                    // and the checkbox state stay as Initialize set them.
                                    existChVis.IsVisible = chVisible.IsVisible;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_ReadUserSettingsFromFile failed.", ex);
            }
        }

        //-----------------------------------------------------------------
        protected void _SaveUserSettingsToFile()
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(List<VS_DeviceChannelsVisibleForDevice>));
                // FileMode.Create replaces any earlier file, so a successful save leaves only the
                // current lists in it.
                using (FileStream fileStream = new FileStream(_SettingsPathName, FileMode.Create))
                {
                    // Only DeviceType, HardwareChannel and IsVisible are written, because
                    // ChannelName and IsCheckBoxEnabled carry [XmlIgnore].
                    ser.Serialize(fileStream, _channelsVisibleForDevice);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_SaveUserSettingsToFile failed.", ex);
            }
        }
        #endregion // User config file stuff
        //-----------------------------------------------------------------

        //-----------------------------------------------------------------
        static private log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(VitalSignsChannelsVisibleCollection));

    }

    #region Helper classes
    //-----------------------------------------------------------------
    public class VS_DeviceChannelsVisibleForDevice
    {
        /// <summary>
        /// Key used by each lookup in VitalSignsChannelsVisibleCollection. Initialize creates one
        /// entry per supported device type.
        /// </summary>
        public VitalSignsDeviceType DeviceType { get; set; }
        public VS_DeviceChannelsVisibleList ChannelsVisibleList { get; set; }
    }

    //-----------------------------------------------------------------
    public class VS_DeviceChannelsVisibleList : System.Collections.Generic.List<VS_DeviceChannelVisible>
    {
    }

    //-----------------------------------------------------------------
    public class VS_DeviceChannelVisible : NotifyPropertyChanged
    {
        /// <summary>
        /// Both flags start true, so a channel built by the parameterless constructor, such as one
        /// read from XML without an IsVisible element, is visible with its checkbox enabled.
        /// </summary>
        protected bool _isVisible = true;
        protected bool _isCheckBoxEnabled = true;

        public VS_DeviceChannelVisible()
        {
        }

        public VS_DeviceChannelVisible(bool isVisible, string name, int harwareChannel)
        {
            // Setting IsVisible to true here raises no event, because the setter only notifies
            // when the value changes.
            IsVisible = isVisible;
            ChannelName = name;
            HardwareChannel = harwareChannel;
        }

        //-----------------------------------------------------------------
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Assigning the same value is ignored, so restoring a saved visibility that
                // matches the default sends no PropertyChanged.
                if (value != _isVisible)
                {
                    _isVisible = value;
                    _SendPropertyChanged("IsVisible");
                }
            }
        }

        //-----------------------------------------------------------------
        [XmlIgnore]
        public bool IsCheckBoxEnabled
        {
            get { return _isCheckBoxEnabled; }
            set
            {
                if (value != _isCheckBoxEnabled)
                {
                    _isCheckBoxEnabled = value;
                    _SendPropertyChanged("IsCheckBoxEnabled");
                }
            }
        }

        //-----------------------------------------------------------------
        [XmlIgnore]
        public string ChannelName { get; set; }

        //-----------------------------------------------------------------
        public int HardwareChannel { get; set; }

        //-----------------------------------------------------------------
        public override string ToString()
        {
            // Channels read from XML have no name, since ChannelName is ignored, so they fall back
            // to the base text. A named one reads, for example, "A1(3), Visible=True,
            // ChkBxEna=False".
            if (ChannelName != null)
            {
                return ChannelName + "(" + HardwareChannel.ToString() + "), Visible=" + IsVisible.ToString() + ", ChkBxEna=" + IsCheckBoxEnabled.ToString();
            }
            else
            {
                return base.ToString();
            }
        }
    }
    #endregion // Helper classes
    //-----------------------------------------------------------------
}
