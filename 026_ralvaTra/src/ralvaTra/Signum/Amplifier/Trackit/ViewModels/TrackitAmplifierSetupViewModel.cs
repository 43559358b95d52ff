/*
 * Adapts the general amplifier setup view model to one amplifier family. It fixes which common and
 * per-channel sampling rates are offered, keeps channels switched off when the channel limit would
 * be exceeded, and keeps the paired hardware channels 8–15 and 16–23 consistent. It finds devices
 * either by reading Bluetooth entries from the Windows registry or by opening an FTDI USB
 * connection. A config cache change that touches label info rebuilds the input collections before
 * the base handler runs. Amplifier status changes from the recorder proxy lock common sampling
 * rate and channel editing while recording to the amplifier.
 */
using ralvaTra.Signum.Amplifier.Trackit.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using Microsoft.Win32;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.ViewModels.Logics;
using TrackIt;

namespace ralvaTra.Signum.Amplifier.Trackit.ViewModels
{
    /// <summary>
    /// Inherits setup state such as SelectedSetup, Labels, FENVEZAInputs and XpodInputs from
    /// AmplifierSetupViewModel and overrides its hooks with amplifier-specific rules.
    /// </summary>
    public class TrackitAmplifierSetupViewModel : AmplifierSetupViewModel
    {
        #region Construction.

        /// <summary>
        /// Creates new instance of TrackitAmplifierSetupViewModel
        /// </summary>
        /// <param name="configCache">Signum configuration data (Settings cache)</param>
        /// <param name="perspectiveSelector">Signum perspective selector data. Used to access all application settings.</param>
        /// <param name="proxy">Recorder proxy. Used to communicate with the Signum.Amplifier module.</param>
        public TrackitAmplifierSetupViewModel(ConfigCacheProxy configCache,
                                              PerspectiveSelector perspectiveSelector,
                                              RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        { }

        #endregion

        /// <summary>
        /// Prefix that SearchForAmplifier matches case-insensitively against a Bluetooth device's
        /// friendly name; being virtual, a subclass can search for a different name.
        /// </summary>
        protected virtual string _GetAmplifierSearchString()
        {
            return "Trackit";
        }

        /// <summary>
        /// Called when cache is applied and we have to access it.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected override void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                // Only applied changes are inspected; added, modified and deleted items are
                // merged, and a rebuild happens if any of them is label info.
                if (e.Applied)
                {
                    if (e.Added.Union(e.Modified).Union(e.Deleted)
                        .Any(l => ((IInfoBase)l).InfoType == InfoTypes.LabelInfo))
                    {
                        // The rebuild happens before the base handler is called, so the base
                        // handler runs against the refreshed input collections.
                        _RefreshVMs();
                    }
                }

                base._ConfigCacheStatusChanged(sender, e);
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so it never reaches the cache event's
                // raiser; if the refresh throws, the base handler is skipped for that event.
                _Logger.Error("_ConfigCacheStatusChanged event handler error.", ex);
            }
        }

        protected override void _CheckChannelLimits(SetupChannelViewModel item)
        {
            // The setup channel is matched by amplifier input id; when the item's input is not in
            // the setup, c is null and no limit check happens.
            var c = SelectedSetup.Channels.FirstOrDefault(i => i.AmplifierInputId == item.AmplifierInputId);
            
            //if channel is not on in current Setup and we wish to put it on then we have to check limits and
            //if they are exceeded we have to keep it off.
            if (c != null && !c.On && item.On && !AmplifierInputTypes.IsVitalSignsInputType(c.AmplifierInput.Type.AmplifierInputTypeId) && _IsChannelsLimitsExceeded(true))
            {
                // The requested on state is reverted only when the channel is currently off in the
                // setup, is being turned on, is not a vital-signs input, and the limit check
                // reports the limit exceeded.
                item.On = false;
            }
        }

        protected override void _RemoveOtherChannelFromSamePhysicalInput(List<ChannelDescription> channels, ChannelDescription channel)
        {
            // Hardware channels 8 to 23 form pairs offset by 8, e.g. 10 pairs with 18 and 20 pairs
            // with 12; channels outside this range have no partner and are left alone.
            if (8 <= channel.HardwareChannel && channel.HardwareChannel <= 23)
            {
                int? otherHardwareChannelIndex = null;
                // The partner index is 8 higher for 8–15 and 8 lower for 16–23, so the pairing is
                // symmetric.
                if (channel.HardwareChannel < 16) otherHardwareChannelIndex = channel.HardwareChannel + 8;
                else otherHardwareChannelIndex = channel.HardwareChannel - 8;

                // SingleOrDefault requires at most one setup channel per hardware index; more than
                // one would throw here, and this method does not catch it.
                var ch = SelectedSetup.Channels.SingleOrDefault(i => i.HardwareChannel == otherHardwareChannelIndex);
                // The caller's list is changed in place; if the partner is not in that list,
                // Remove returns false and the list is unchanged.
                if (ch != null) channels.Remove(ch);
            }
        }

        protected override void _RemoveOtherChannelFromSamePhysicalInput(SetupChannelViewModel item, int sr)
        {
            // Applies only when the item's input is not yet in the setup, it has no label, and its
            // hardware channel lies in the paired range 8–23.
            if (SelectedSetup.Channels.Count(i => i.AmplifierInputId == item.AmplifierInputId) == 0 &&
                string.IsNullOrEmpty(item.LabelName) &&
                8 <= item.HardwareChannel && item.HardwareChannel <= 23)
            {
                int? otherHardwareChannelIndex = null;
                if (item.HardwareChannel < 16) otherHardwareChannelIndex = item.HardwareChannel + 8;
                else otherHardwareChannelIndex = item.HardwareChannel - 8;

                // The partner is found the same way as in the list overload, e.g. item channel 9
                // gives partner 17.
                var ch = SelectedSetup.Channels.SingleOrDefault(i => i.HardwareChannel == otherHardwareChannelIndex);

                //if other channel exists then update setup channel
                if (ch != null)
                    SelectedSetup.UpdateInput(ch.AmplifierInputId, item.LabelName, item.ReferenceName, sr, item.On,
                                              Labels);
            }
        }

        /// <summary>
        /// Base collections are cleared first, then XpodInputs, which the base clear does not
        /// cover.
        /// </summary>
        protected override void _OnClearCollections()
        {
            base._OnClearCollections();
            XpodInputs.Clear();
        }

        private void _RefreshVMs()
        {
            // Clearing must come before repopulating; the reverse order would wipe out the freshly
            // built inputs.
            _OnClearCollections();
            _SetPossibleInputs();
        }

        /// <summary>
        /// Provides list of supported common sampling rates regardless of what is configured on amplifier.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
        {
            // Only 200 Hz and 256 Hz are offered as common rates, independent of the amplifier's
            // stored configuration.
            return new[]
            {
                new SamplingRateViewModel(new SamplingRate(200)),
                new SamplingRateViewModel(new SamplingRate(256))
            };
        }

        /// <summary>
        /// Provides list of supported sampling rates for the amplifier and current common sampling rate.
        /// </summary>
        protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
        {
            // Without a selected setup or amplifier there is nothing to offer, so an empty array
            // is returned rather than null.
            if (SelectedSetup == null) return new SamplingRateViewModel[0];
            if (SelectedSetup.Amplifier == null) return new SamplingRateViewModel[0];

            // At 256 Hz the list starts with the "Common" entry followed by 128 down to 1 Hz, each
            // 256 divided by a power of two, e.g. 256 / 2^3 = 32.
            if (SelectedSetup.CommonSamplingRate == 256)
            {
                return new[]
                {
                    new SamplingRateViewModel("Common", SelectedSetup.CommonSamplingRate),
                    new SamplingRateViewModel(string.Format("{0} Hz", 128), new SamplingRate(128)),
                    new SamplingRateViewModel(string.Format("{0} Hz", 64), new SamplingRate(64)),
                    new SamplingRateViewModel(string.Format("{0} Hz", 32), new SamplingRate(32)),
                    new SamplingRateViewModel(string.Format("{0} Hz", 16), new SamplingRate(16)),
                    new SamplingRateViewModel(string.Format("{0} Hz", 8), new SamplingRate(8)),
                    new SamplingRateViewModel(string.Format("{0} Hz", 4), new SamplingRate(4)),
                    new SamplingRateViewModel(string.Format("{0} Hz", 2), new SamplingRate(2)),
                    new SamplingRateViewModel(string.Format("{0} Hz", 1), new SamplingRate(1))
                };
            }
            // At 200 Hz the list offers "Common" plus 150, 100, 50 and 25 Hz.
            if (SelectedSetup.CommonSamplingRate == 200)
            {
                return new[]
                {
                    new SamplingRateViewModel("Common", SelectedSetup.CommonSamplingRate),
                    new SamplingRateViewModel(string.Format("{0} Hz", 150), new SamplingRate(150)),
                    new SamplingRateViewModel(string.Format("{0} Hz", 100), new SamplingRate(100)),
                    new SamplingRateViewModel(string.Format("{0} Hz", 50), new SamplingRate(50)),
                    new SamplingRateViewModel(string.Format("{0} Hz", 25), new SamplingRate(25))
                };
            }
            // Any other common rate, including one not offered by
            // _GetSupportedCommonSamplingRates, yields no choices.
            return new SamplingRateViewModel[0];
        }

        /// <summary>
        /// Gets type of supported connections for this amplifier.
        /// </summary>
        public override AmplifierConnectionType SupportedConnectionTypes
        {
            // The flags combine both transports; SearchForAmplifier itself handles one transport
            // per call.
            get { return AmplifierConnectionType.USB | AmplifierConnectionType.Bluetooth; }
        }        

        /// <summary>
        /// Creates setup view for the control
        /// </summary>
        /// <returns>Creates new Trackit control view</returns>
        protected override UserControl _CreateSetupViewControl()
        {
            return new TrackitAmplifierSetupView();
        }

        #region AmplifierBluetoothViewModel implementation

        /// <summary>
        /// Gets bool flag that indicates if searching for Amplifier is supported.
        /// </summary>
        public override bool IsSearchingSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Gets default connection type for this Amplifier.
        /// </summary>
        public override AmplifierConnectionType DefaultConnectionType
        {
            // Bluetooth is the default even though USB is also listed as supported.
            get { return AmplifierConnectionType.Bluetooth; }
        }
        #endregion

        /// <summary>
        /// Returns the connections found for the requested transport. Because type is compared with
        /// ==, a combined USB | Bluetooth value matches neither branch and yields an empty array.
        /// </summary>
        public override AmplifierConnection[] SearchForAmplifier(AmplifierConnectionType type)
        {
            _logger.Info("Searching for Trackit: " + type);

            var list = new List<AmplifierConnection>();

            //search for bluetooth via windows registry:
            if (type == AmplifierConnectionType.Bluetooth)
            {
                // Opens HKLM through the 32-bit registry view; the subkey chain leads to
                // SYSTEM\CurrentControlSet\Enum\BTHENUM.
                using (var masterKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (var systemSubkey = masterKey.OpenSubKey("SYSTEM", false))
                    {
                        // OpenSubKey returns null for a missing key; a missing BTHENUM key
                        // leaves the Bluetooth list empty.
                        using (var currentControlSetSubKey = systemSubkey.OpenSubKey("CurrentControlSet", false))
                        {
                            using (var enumSubKey = currentControlSetSubKey.OpenSubKey("Enum", false))
                            {
                                using (var bthenumSubKey = enumSubKey.OpenSubKey("BTHENUM", false))
                                {
                                    if (bthenumSubKey != null)
                                    foreach (var deviceModule in bthenumSubKey.GetSubKeyNames()) //One module for all bluetooth devices
                                    {
                                        // Per-module try: a failure inside one module is logged
                                        // and the loop continues with the next module.
                                        try
                                        {
                                            using (var deviceModuleSubKey = bthenumSubKey.OpenSubKey(deviceModule))
                                            {
                                                foreach (var serialNumber in deviceModuleSubKey.GetSubKeyNames()) //MAC address
                                                {
                                                    using (var deviceSubKey = deviceModuleSubKey.OpenSubKey(serialNumber))
                                                    {
                                                        // Per-device try: a bad device entry is logged and
                                                        // the remaining devices of that module are still
                                                        // examined.
                                                        try
                                                        {
                                                            // Value names are read once and searched
                                                            // case-insensitively for FriendlyName and
                                                            // HardwareID.
                                                            var serialsOfConnectedDevices = deviceSubKey.GetValueNames();
                                                            //We assume that bluetooth device has these members:
                                                            //FriendlyName     = DeviceName
                                                            //DeviceID         = \Dev_deviceModule\serialNumber
                                                            //HardwardID       = BTHENUM\Dev_deviceModule

                                                            var deviceFriendlyNameKey =
                                                                serialsOfConnectedDevices.SingleOrDefault(s =>
                                                                                                          s.Equals("FriendlyName",
                                                                                                                   StringComparison
                                                                                                                       .InvariantCultureIgnoreCase));
                                                            // Devices without a FriendlyName value are skipped;
                                                            // continue leaves the using and try blocks normally.
                                                            if (string.IsNullOrEmpty(deviceFriendlyNameKey))
                                                                continue;

                                                            // The value is converted with ToString before the
                                                            // prefix test.
                                                            var friendlyName =
                                                                deviceSubKey.GetValue(deviceFriendlyNameKey).ToString();
                                                            // Only names that start with the search prefix pass,
                                                            // e.g. a name beginning "trackit" matches because
                                                            // case is ignored, while a name with the prefix in
                                                            // the middle does not.
                                                            if (string.IsNullOrEmpty(friendlyName) ||
                                                                !friendlyName.StartsWith(_GetAmplifierSearchString(),
                                                                                         StringComparison.
                                                                                             InvariantCultureIgnoreCase))
                                                                continue;

                                                            var hardwardIdKey =
                                                                serialsOfConnectedDevices.SingleOrDefault(s =>
                                                                                                          s.Equals("HardwareID",
                                                                                                                   StringComparison
                                                                                                                       .InvariantCultureIgnoreCase));
                                                            // The address comes from HardwareID, so devices
                                                            // without it cannot be listed.
                                                            if (string.IsNullOrEmpty(hardwardIdKey))
                                                                continue; //HardwardID must be present

                                                            // HardwareID is read as a multi-string; its first
                                                            // entry has the "BTHENUM\Dev_" prefix stripped and
                                                            // what remains becomes the address. If the value is
                                                            // not a string array, the as cast yields null and
                                                            // the resulting exception is logged by the
                                                            // per-device catch.
                                                            var serialOfModule =
                                                                (deviceSubKey.GetValue(
                                                                    hardwardIdKey) as
                                                                 string[]).First().Replace("BTHENUM\\Dev_", "");

                                                            // Each matching device entry adds one connection,
                                                            // keyed by module serial and friendly name.
                                                            list.Add(new AmplifierConnection()
                                                            {
                                                                Address = serialOfModule,
                                                                AmplifierName = friendlyName
                                                            });
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            _logger.Error("Error parsing BTHENUM device. DeviceModule=" +
                                                                          serialNumber, e);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            _logger.Error("Error searching for Trackit Bluetooth devices in Registry",
                                                          e);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            // The USB check does not enumerate devices; it only tries whether one connection can
            // be opened.
            if (type == AmplifierConnectionType.USB)
            {
                try
                {
                    // The connection is disposed when the using block ends, whether the open
                    // succeeded or not; it is used only as a probe.
                    using (var conn = _GetFTDIConnetion())
                    {
                        if (conn.Open())
                        {
                            // Returns at most one USB entry, whose address is the literal "USB"
                            // rather than a device identifier.
                            return new[]
                                   {
                                       new AmplifierConnection
                                           {
                                               AmplifierName = _AmplifierSearchName,
                                               Address = "USB"
                                           }
                                   };
                        }
                        else
                        {
                            _logger.Debug("No connection to Amplifier on USB");
                        } 
                    }
                }
                catch (Exception e)
                {
                    // Errors from creating or opening the connection are logged and the method
                    // falls through to return the empty list.
                    _logger.Error(e);
                }
                
            }

            return list.ToArray();
        }

        public string SerialOfConnectedAmplifier { get; set; }

        /// <summary>
        /// Factory hook for the USB probe; a subclass can return a different FTDI connection.
        /// </summary>
        protected virtual TrackIt.FTDIConnection _GetFTDIConnetion()
        {
            return new TrackitFTDIConnection();
        }

        /// <summary>
        /// Gets used to search Trackit in search engine.
        /// </summary>
        protected virtual string _AmplifierSearchName
        {
            // Name given to an amplifier found on USB, since that path has no friendly name to
            // read.
            get { return "Trackit"; }
        }

        protected override void _OnCommonSamplingRateChanged()
        {
            // The base update runs first; the loop below is skipped when no common rate is
            // selected.
            base._OnCommonSamplingRateChanged();

            if (SelectedCommonSamplingRate == null) return;

            // Only inputs whose setup channel follows the common rate are updated; channels with
            // their own rate keep it.
            foreach (var item in FENVEZAInputs)
            {
                var ch = SelectedSetup.Channels.SingleOrDefault(c => c.AmplifierInputId == item.AmplifierInputId);
                if (ch != null && ch.UseCommonSamplingRate)
                {
                    item.SamplingRate = _GetCommonSamplingRageForInput();
                }
            }
        }

        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base._OnRecorderProxyPropertyChanged(sender, e);

            if (e.PropertyName == "AmplifierStatus")
            {
                var enabled = true;

                // Editing is locked only when the amplifier is recording and the recording goes to
                // the amplifier; any other status re-enables it.
                if (((RecordingStatus)RecorderProxy.AmplifierStatus).IsRecording && RecorderProxy.IsRecordingToAmplifier)
                    enabled = false;

                // The chained assignment gives both flags the same value.
                CanChangeCommonSamplingRatio = CanChangeAmplifierChannels = enabled;
            }
        }

        /// <summary>
        /// Static logger shared by all instances; used by the search path.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof (TrackitAmplifierSetupViewModel));
    }
}
