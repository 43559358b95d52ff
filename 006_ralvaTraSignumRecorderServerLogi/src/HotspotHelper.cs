using NativeWifi;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using ralvaTra.Signum.Data;
using System.Collections.Generic;
using System.Configuration;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// Keeps a Windows hosted network running through netsh. It restarts the network when Wi-Fi
    /// state changes or when known cameras stop answering pings.
    /// </summary>
    class HotspotHelper
    {
        class _CameraSettingsPingStatus
        {
            /// <summary>
            /// The camera settings received from UI
            /// </summary>
            public CameraSetting CameraSettings { get; set; }
            /// <summary>
            /// Was the last ping to this camera successful
            /// </summary>
            public bool IsPingSuccessful { get; set; }
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(HotspotHelper));

        private bool _failed;
        private string _stepOneSuccessMessage;
        private string _stepTwoSuccessMessage;

        /// <summary>
        /// The list of cameras to look for 
        /// </summary>
        private List<_CameraSettingsPingStatus> _cameras = new List<_CameraSettingsPingStatus>();

        /// <summary>
        /// The flag to monitor changes in networks 
        /// </summary>
        private volatile bool _isMonitoringWifiChanges;

        /// <summary>
        /// Was the network change detected?
        /// </summary>
        private volatile bool _networkChangesDetected;

        /// <summary>
        /// The value of the flag is set from the task monitoring changes in networks 
        /// </summary>
        private volatile bool _isConnectedToWifi;

        /// <summary>
        /// Was the value of the _isConnectedToWifi true when the network change was detected?
        ///</summary>
        private volatile bool _wasTurningOn;
    
        /// <summary>
        /// Indicating we are already in the controlled process of starting hotspot
        /// </summary>
        private object _hotspotLock = new object();

        /// <summary>
        /// The information to be able to reconnect to WiFi
        /// </summary>
        private Wlan.WlanConnectionAttributes? _connectionAttributes;

        /// <summary>
        /// The handle to Native Wifi 
        /// </summary>
        private WlanClient _client;

        public void StartHotspot()
        {
            try
            {
                string b = ConfigurationManager.AppSettings["IsHotspotEnabled"];
                if (string.IsNullOrEmpty(b))
                {
                    _logger.Info("IsHotspotEnabled not set");
                    return;
                }

                // Any value other than "false", ignoring case, enables the hotspot.
                if (b.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger.Info("IsHotspotEnabled set to false");
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Not starting hotspot:", ex);
                return;
            }
            // These defaults are substrings looked for in netsh output. They can be overridden in
            // config for other output languages.
            _stepOneSuccessMessage = "successfully";
            _stepTwoSuccessMessage = "hosted network started";
            try
            {
                string g = System.Configuration.ConfigurationManager.AppSettings["successfullyString"];
                if (!string.IsNullOrEmpty(g))
                {
                    _stepOneSuccessMessage = g;
                }
                g = System.Configuration.ConfigurationManager.AppSettings["hostedNetworkStartedString"];
                if (!string.IsNullOrEmpty(g))
                {
                    _stepTwoSuccessMessage = g;
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Error loading hotspot messages: ", exception);
            }

            Task.Factory.StartNew(() =>
            {
                if (!_PrepareStartHotspot())
                {
                    _logger.Error("Failed to start hotspot!");
                    return;
                }
                // All three flags are set before the workers start, so the first pass of
                // _WaitForNetworkChanges runs a forced start at once.
                _isMonitoringWifiChanges = true;
                _wasTurningOn = true;
                _networkChangesDetected = true;

                Task.Factory.StartNew(_MonitorWifiNetworkChanges);

                Task.Factory.StartNew(_WaitForNetworkChanges);
            });


        }


        private void _WaitForNetworkChanges()
        {
            while (_isMonitoringWifiChanges)
            {

                int ticks = 0;

                // Camera reachability is refreshed every 5 s while idle, so
                // _ForceStartHostedNetwork can tell a camera that went silent from one that never
                // answered.
                while (!_networkChangesDetected)
                {
                    Thread.Sleep(1000);

                    if ((++ticks) % 5 == 0)
                    {
                        ticks = 0;

                        lock (_cameras)
                        {
                            foreach (var camera in _cameras)
                            {
                                camera.IsPingSuccessful = _Ping(camera.CameraSettings.CameraIP);
                            }
                        }
                    }
                }
                _networkChangesDetected = false;
                _logger.Info("Network changes detected");

                if (_isConnectedToWifi || _wasTurningOn)
                {
                    if (_wasTurningOn)
                    {
                        // After turning on, the wait gives the adapter time to settle before netsh
                        // is used again.
                        System.Threading.Thread.Sleep(4000);
                    }

                    _wasTurningOn = false;
                    _ForceStartHostedNetwork();
                    // Changes flagged during the slow restart are cleared here, so they do not
                    // trigger a second restart right away.
                    _networkChangesDetected = false;
                }
            }
        }

        private bool _Ping(string ip)
        {
            _logger.Debug("Pinging " + ip);
            var pingSender = new Ping();
            // Send uses the default timeout. An address that cannot be pinged counts as no answer.
            try
            {
                PingReply reply = pingSender.Send(ip);
                _logger.Debug("Ping result: " + reply.Status.ToString());
                return reply.Status == IPStatus.Success;
            }
            catch (Exception ex)
            {
                _logger.Debug("Ping failed for " + ip, ex);
                return false;
            }
        }

        public void SetVideoSettings(CameraSetting[] cameraSettings)
        {
            lock (_cameras)
            {
                _cameras.Clear();
                foreach (var r in cameraSettings)
                {
                    _cameras.Add(new _CameraSettingsPingStatus() { CameraSettings = r, IsPingSuccessful = false });
                }
            }
        }

        /// <summary>
        /// Shuts down the hosted network and if that fails reqests WiFi shutdown until the cameras start responding
        /// </summary>
        private void _ForceStartHostedNetwork()
        {

            lock (_cameras)
            {
                bool restart = false;
                bool detectedOnePing = false;

                // Each camera costs at least 15 s, and 30 s plus two more pings if it used to
                // answer. The lock is held the whole time, so SetVideoSettings blocks.
                foreach (var camera in _cameras)
                {
                    _logger.Debug("_ForceStartHostedNetwork called. Wait 15 seconds before pinging the camera.");
                    Thread.Sleep(15000);
                    bool ping = _Ping(camera.CameraSettings.CameraIP);
                    if (ping)
                    {
                        detectedOnePing = true;
                    }
                    else if (!ping && camera.IsPingSuccessful)
                    {
                        _logger.Debug("First ping failed. Try again in 15 seconds");
                        Thread.Sleep(15000);
                        if (!_Ping(camera.CameraSettings.CameraIP) && !_Ping(camera.CameraSettings.CameraIP))
                        {
                            restart = true;
                            break;
                        }
                    }
                }

                // Restarting is skipped only if one camera answered and none went silent. With no
                // cameras set, detectedOnePing stays false and the network is always restarted.
                if (!restart & detectedOnePing)
                {
                    _logger.Debug("_ForceStartHostedNetwork: No need to restart hotspot");
                    return;
                }
            }
            //wifi is connected bool
            var c = _isConnectedToWifi;
            _logger.Info("_ForceStartHostedNetwork: isConnectedToWifi? " + c.ToString());
            try
            {
                var proc = Process.Start(new ProcessStartInfo("netsh", "wlan stop hostednetwork") { UseShellExecute = false });
                proc.WaitForExit();

                //Sleep for a second to allow the hostednetwork to stop properly
                Thread.Sleep(1000);

                // Escalation: restart alone, then restart after disconnecting and possibly
                // reconnecting Wi-Fi, then restart with Wi-Fi left off.
                if (!_StartHostedNetwork())
                {
                    _logger.Error("Failed to start hosted network");
                    _logger.Info("Disconnecting wifi");
                    _DisconnectWifi();

                    Thread.Sleep(2000);
                    var proc2 = Process.Start(new ProcessStartInfo("netsh", "wlan stop hostednetwork") { UseShellExecute = false });
                    proc2.WaitForExit();

                    Thread.Sleep(2000);

                    _logger.Info("Reconnecting wifi");
                    // Reconnect only if Wi-Fi was connected before. _ReconnectWifi uses the
                    // attributes saved by _DisconnectWifi.
                    if (c)
                    {
                        _ReconnectWifi();
                        Thread.Sleep(4000);
                    }

                    if (!_StartHostedNetwork())
                    {
                        _logger.Error("Still failing to start hosted network");
                        _logger.Error("Must have WiFi turned off. Hotspot can't run with this WiFi for some reason");
                        _logger.Info("Disconnecting wifi again");
                        _DisconnectWifi();

                        System.Threading.Thread.Sleep(2000);
                        if (!_StartHostedNetwork())
                        {
                            _logger.Error("Hotspot can't be started this time. Quitting!");
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            _logger.Info("Hosted network successfully started");
                        }
                    }
                    else
                    {
                        _logger.Info("Hosted network successfully started");
                    }
                }
                else
                {
                    _logger.Info("Hosted network successfully started");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_ForceStartHostedNetwork", ex);
            }
        }

        

        private bool _StartHostedNetwork()
        {

            var exe = new ProcessStartInfo("netsh", "wlan start hostednetwork");
            exe.UseShellExecute = false;
            exe.RedirectStandardOutput = true;
            bool successfullyStartedHostedNetwork = false;

            using (var netshshow = Process.Start(exe))
            {
                // The handler is attached after reading starts, so early output lines can be
                // missed. The result is true only if a line contains the configured success text.
                netshshow.BeginOutputReadLine();
                netshshow.OutputDataReceived +=
                    delegate (object sender, DataReceivedEventArgs obj)
                    {
                        if (obj != null && !String.IsNullOrEmpty(obj.Data))
                        {
                            if (obj.Data.Contains(_stepTwoSuccessMessage))
                            {
                                successfullyStartedHostedNetwork = true;
                            }
                        }
                    };
                netshshow.WaitForExit();
            }

            return successfullyStartedHostedNetwork;
        }

        private void _MonitorWifiNetworkChanges()
        {
            int counter = 0;
            WlanClient clientOld = null;

            try
            {
                clientOld = new WlanClient();
            }
            catch (Exception ex)
            {
                _logger.Error("Initializing wifi client failed", ex);
            }

            if (clientOld == null)
                return;

            var previousInterfaceState = (bool?)null;
            var previousLocalNetworkState = (bool?)null;
            var networkStateUpdateCount = 0;
            while (_isMonitoringWifiChanges)
            {
                try
                {
                    // With no Wi-Fi interface, it checks again every 5 s. Only the first interface
                    // is ever watched.
                    if (clientOld.Interfaces.Count() == 0)
                    {
                        Thread.Sleep(5000);
                        continue;
                    }


                    //Detect changes in wifi networks
                    bool interfaceState = clientOld.Interfaces[0].InterfaceState == Wlan.WlanInterfaceState.Disconnected;
                    _isConnectedToWifi = !interfaceState;


                    try
                    {
                        // Throws Win32Exception while the radio is off. The
                        // previousLocalNetworkState flag records which side of that switch the
                        // last pass was on, so each switch raises one change.
                        clientOld.Interfaces[0].GetNetworkBssList();
                        if (previousLocalNetworkState != null && previousLocalNetworkState == true)
                        {
                            _wasTurningOn = true;
                            _networkChangesDetected = true;
                        }

                        previousLocalNetworkState = false;
                    }
                    catch (Win32Exception)
                    {
                        //We're not interested in the exception, we just need to determine if GetNetworkBssList() is
                        //working in the first place. We also need to work around the fact that the state of the WiFi may
                        //be altered between calls to GetNetworkBssList() since we run in a continous loop without caching
                        //this state between iterations.
                        if (previousLocalNetworkState != null && previousLocalNetworkState == false)
                        {
                            previousLocalNetworkState = true;
                            _isConnectedToWifi = false;
                            _networkChangesDetected = true;
                            interfaceState = true; //To avoid still having state in limbo and thus causing two detections, set this to same as _isConnectedToWifi
                        }
                    }

                    // previousInterfaceState stores the negated value, so equality here means the
                    // connection state flipped since the last pass.
                    if (previousInterfaceState != null && interfaceState == previousInterfaceState)
                    {
                        _networkChangesDetected = true;
                    }

                    previousInterfaceState = !interfaceState;

                    // At 500 ms per pass, this is about every 5.5 s. A hosted network found not
                    // running sets a forced restart.
                    if (networkStateUpdateCount++ >= 10) //Make sure that no change in connection state gets past our radar just because it coincided with the check above
                    {
                        //Every 5 seconds
                        networkStateUpdateCount = 0; //Reset counter for network state update check;
                        if (!_IsHostedNetworkTurnedOn())
                        {
                            _wasTurningOn = true;
                            _networkChangesDetected = true;
                        }
                    }

                    Thread.Sleep(500);
                }
                catch (Win32Exception ex)
                {
                    //NativeWifi may start to behave erroneously; the error condition can't be corrected within
                    //the assembly, so a handle to a new instance of WlanClient is acquired instead.
                    _logger.Error("_MonitorWifiNetworkChanges", ex);

                    Thread.Sleep(1000);
                    try
                    {
                        // A fresh WlanClient replaces the one that began throwing. If creating it
                        // fails, the old client is kept and tried again.
                        clientOld = new WlanClient();
                    }
                    catch (Exception ex2)
                    {
                        _logger.Error("Trying to create new handle failed for the !" + ++counter + " time!", ex2);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("_MonitorWifiNetworkChanges", ex);
                    Thread.Sleep(5000);
                }
            }
        }


        /// <summary>
        /// Fixes adapter and starts
        /// </summary>
        private bool _PrepareStartHotspot()
        {
            try
            {
                var stop = Process.Start(new ProcessStartInfo("netsh", "wlan stop hostednetwork") { UseShellExecute = false });
                stop.WaitForExit();

                //Sleep for a second to allow the hostednetwork to stop properly
                Thread.Sleep(1000);

                var name = System.Environment.MachineName;
                _logger.Info("Hotspot Machine Name: " + name);
                var exe = new ProcessStartInfo("netsh",
                    string.Format("wlan set hostednetwork mode=allow ssid=\"{0}\" key=HOTSPOT_KEY_PLACEHOLDER", System.Environment.MachineName.Replace("\"", string.Empty)));
                exe.UseShellExecute = false;
                exe.RedirectStandardError = true;
                exe.RedirectStandardOutput = true;


                //This variable and it's state is altered by a delegate below. Can't be removed, even if compiler
                //eventually(?) will warn about it.
                _failed = true;
                int loopCounter = 0;
                // netsh set is retried every second until its output contains the step-one text.
                // It gives up once twelve tries have ended without it.
                while (_failed)
                {
                    using (var netshshow = Process.Start(exe))
                    {
                        netshshow.BeginOutputReadLine();
                        netshshow.OutputDataReceived +=
                            delegate (object sender, DataReceivedEventArgs e)
                            {
                                if (String.IsNullOrEmpty(e.Data))
                                    return;

                                // The output and the configured success text are both lower-cased
                                // before they are compared.
                                if (e.Data.ToLower().Contains(_stepOneSuccessMessage.ToLower()))
                                    _failed = false;

                                _logger.Info(e.Data);
                            };
                        netshshow.WaitForExit();
                    }

                    // If failed to set the hosted network, wait a little before retrying
                    if (_failed)
                    {
                        Thread.Sleep(1000);
                    }

                    if (loopCounter++ > 10)
                        return false;
                }

                _logger.Info("Hotspot step 1 completed");

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return false;
        }

        private bool _IsHostedNetworkTurnedOn()
        {
            try
            {
                var exe = new ProcessStartInfo("netsh", "wlan show hostednetwork");
                exe.UseShellExecute = false;
                exe.RedirectStandardOutput = true;

                using (var netshshow = Process.Start(exe))
                {
                    var output = new System.Collections.Generic.List<string>();
                    netshshow.BeginOutputReadLine();
                    netshshow.OutputDataReceived +=
                        delegate (object sender, DataReceivedEventArgs obj)
                        {
                            if (obj != null && !String.IsNullOrEmpty(obj.Data))
                            {
                                output.Add(obj.Data);
                            }
                        };
                    netshshow.WaitForExit();

                    var hostNetworkStatusFound = false;
                    foreach (var outline in output)
                    {
                        // Looks for the first line containing "status" after the status heading.
                        // The network counts as on only if that line contains ": started".
                        if (outline.ToLower().Contains("hosted network status"))
                        {
                            //Found catalogue with status
                            hostNetworkStatusFound = true;
                            continue;
                        }

                        if (hostNetworkStatusFound && outline.ToLower().Contains("status"))
                        {
                            //Status line found
                            return outline.ToLower().Contains(": started");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_IsHostedNetworkTurnedOn", ex);
            }
            return false;
        }

        /// <summary>
        /// Forces disconnect from current WiFi network to be able to start hosted network
        /// </summary>
        private void _DisconnectWifi()
        {
            _logger.Info("Attempting to turn WiFi off");
            try
            {
                _client = new WlanClient();

                if (_client.Interfaces.Count() == 0)
                    return;

                //There may be cards that isn't reporting connected even if they are.
                if (_client.Interfaces[0].InterfaceState != Wlan.WlanInterfaceState.Disconnected)
                {
                    //Store settings before disconnecting to be able to reconnect efter sleep
                    _connectionAttributes = _client.Interfaces[0].CurrentConnection;

                    var exe = new ProcessStartInfo("netsh", "wlan disconnect");
                    exe.UseShellExecute = false;
                    using (var netshshow = Process.Start(exe))
                    {
                        netshshow.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_DisconnectWifi", ex);
            }
        }

        /// <summary>
        /// Resumes WiFi network after hosted network has been stopped
        /// </summary>
        private void _ReconnectWifi()
        {
            _logger.Info("Attempting to start WiFi again");
            try
            {
                // This needs both _client and saved attributes from an earlier _DisconnectWifi
                // that found a connection. Otherwise it fails and is only logged.
                _client.Interfaces[0].Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any,
                    _connectionAttributes.Value.profileName);
                _connectionAttributes = null;
            }
            catch (Exception ex)
            {
                _logger.Error("_ReconnectWifi:", ex);
            }
        }

        internal void StopHotspot()
        {
            // The monitor loop and the outer wait loop stop at their next check. A wait already
            // blocked for changes keeps running until a change is flagged.
            _isMonitoringWifiChanges = false;
        }
    }
}
