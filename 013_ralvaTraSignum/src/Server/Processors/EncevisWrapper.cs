/*
 * Wraps a native interface library through P/Invoke so that a plugin can be driven through start,
 * configuration, data, result reading and exit. Each instance owns one unmanaged interface object,
 * created in the constructor and destroyed in Dispose after disconnecting. Each public call
 * invokes one native function and checks its return code with _Validate. Most calls then block in
 * _Acknowledge, polling until the plugin reports a result or 60 seconds pass. _Validate logs,
 * throws on failure, counts pending "string" results on the Plugin and frees the native
 * result-type string. Callers must Connect and then StartPlugin before anything else, because
 * StartPlugin fills the source and target IDs that every later call sends.
 */
using log4net;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using ralvaTra.Signum.Data;
using System.Threading;

namespace ralvaTra.Signum.Server.Processors
{
    public class EncevisWrapper : IDisposable
    {
        #region DLL imports

        /// <summary>
        /// Every import except aitCreateAITInterfaceObj takes the handle it returns as its first
        /// argument, and _Validate treats negative int returns as failure.
        /// </summary>
        [DllImport("AITInterfaceDll.dll")]
        private static extern IntPtr aitCreateAITInterfaceObj();
        [DllImport("AITInterfaceDll.dll")]
        private static extern void aitDestroyAITInterfaceObj(IntPtr ptr);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitConnectToDistributor(IntPtr aitInterfaceDllPtr, string ipAddress, uint port, out IntPtr availablePlugins);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitDisconnectFromDistributor(IntPtr aitInterfaceDllPtr);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitStartUpPlugin(IntPtr aitInterfaceDllPtr, out uint sourceID, out uint targetID, string productName, int isOnlineFlag);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitStartUpPluginV2(IntPtr aitInterfaceDllPtr, out uint sourceID, out uint targetID, string productName, uint licensingMode);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitRequestPluginInfo (IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitPausePlugin(IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitContinuePlugin(IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitResetPlugin(IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitExitPlugin(IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitSendData(IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID, string dataType, uint numDims, uint[] dimensions, uint bytes, byte[] data);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitSendPluginSpecificMessage(IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID, string messageType, string xmlString);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitSendMarker(IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID, string markerType, string markerString);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitPollResult(IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID, out IntPtr resultType);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitReadResultString(IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID, out IntPtr resultString);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitReadResultBinary(IntPtr aitInterfaceDllPtr, uint sourceID, uint targetID, out uint bytes, out IntPtr data);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitIsConnected(IntPtr aitInterfaceDllPtr);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitFreeMemory(IntPtr aitInterfaceDllPtr, IntPtr bufferPointer);
        [DllImport("AITInterfaceDll.dll")]
        private static extern int aitReadUDI(IntPtr aitInterfaceDllPtr, out IntPtr udiString);
        #endregion;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(EncevisWrapper));
        
        /// <summary>
        /// Unmanaged handle owned by this instance; it is set back to zero once destroyed so a
        /// second release is skipped.
        /// </summary>
        private IntPtr _interface;
        /// <summary>
        /// Guards Dispose(bool) so that it runs its release steps once, whether called by Dispose
        /// or by the finalizer.
        /// </summary>
        private bool _disposed;

        public EncevisWrapper()
        {
            _interface = aitCreateAITInterfaceObj();
            // A zero handle means the native object could not be created, so construction fails
            // rather than leaving an unusable wrapper.
            if (_interface == IntPtr.Zero)
            {
                string errorMsg = "Failed to create AIT Interface object.";
                _logger.Error(errorMsg);
                throw new InvalidOperationException(errorMsg);
            }
        }

        ~EncevisWrapper()
        {
            // Dispose(bool) does not branch on disposing, so the finalizer path also disconnects
            // and destroys the native object.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The native object has been released, so finalizing this instance again is
            // unnecessary.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (_interface != IntPtr.Zero)
                {
                    try
                    {
                        // Disconnect runs before the object is destroyed, and any exception is
                        // logged but not rethrown, so Dispose does not throw from here and
                        // _disposed is still set.
                        Disconnect();
                        aitDestroyAITInterfaceObj(_interface);
                        _interface = IntPtr.Zero;
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }
                _disposed = true;
            }
        }

        public void Connect(string ipAddress, uint port)
        {
            try
            {
                IntPtr availablePlugins;

                // Connect to distributor
                int ret = aitConnectToDistributor(_interface, ipAddress, port, out availablePlugins);
                // availablePlugins is passed in the result-type slot, so _Validate reads it as an
                // ANSI string, logs it, throws if it starts with "error", and frees it with
                // aitFreeMemory.
                _Validate(ret, "Connect to distributor", null, availablePlugins);

                // Check connection
                ret = aitIsConnected(_interface);
                // The connect call alone is not relied on; a negative aitIsConnected return also
                // fails Connect.
                _Validate(ret, "Check connection");
            }
            catch (Exception e)
            {
                string errMsg = "Could not connect to distributor.";
                _logger.Error($"{errMsg} {e.Message}");
                // Every native failure surfaces to callers as InvalidOperationException with the
                // original exception kept as the inner one.
                throw new InvalidOperationException(errMsg, e);
            }
        }

        public void Disconnect()
        {
            try
            {
                // Disconnect
                int ret = aitDisconnectFromDistributor(_interface);
                _Validate(ret, "Disconnect from distributor");
            }
            catch (Exception e)
            {
                string errMsg = "Could not disconnect from distributor.";
                _logger.Error($"{errMsg} {e.Message}");
                throw new InvalidOperationException(errMsg, e);
            }
        }

        public void StartPlugin(Plugin plugin)
        {
            try
            {
                // Start plugin
                uint mode = 0;
                // The native call writes the new IDs straight into the plugin's sourceID and
                // targetID fields, which later calls then read; licensing mode 0 is passed.
                int ret = aitStartUpPluginV2(_interface, out plugin.sourceID, out plugin.targetID, plugin.Name, mode);
                _Validate(ret, "Start plugin", plugin);
                // Blocks until the plugin posts a result for the start request or the 60-second
                // acknowledgment timeout throws.
                _Acknowledge(plugin);
            }
            catch (Exception e)
            {
                string errMsg = $"Starting {plugin.Name} failed.";
                _logger.Error($"{errMsg} {e.Message}");
                throw new InvalidOperationException(errMsg, e);
            }
        }

        public void ExitPlugin(Plugin plugin)
        {
            try
            {
                // Exit plugin
                int ret = aitExitPlugin(_interface, plugin.sourceID, plugin.targetID);
                _Validate(ret, "Exit plugin", plugin);
                _Acknowledge(plugin);

                // Give the plugin time to process its remaining data
                Thread.Sleep(5000);
                // One extra poll after the wait picks up a last result; if its type is "string",
                // _Validate increments NumResults.
                ret = aitPollResult(_interface, plugin.sourceID, plugin.targetID, out IntPtr resultType);
                _Validate(ret, "Poll result", plugin, resultType);
            }
            catch (Exception e)
            {
                string errMsg = $"Exiting {plugin.Name} failed.";
                _logger.Error($"{errMsg} {e.Message}");
                throw new InvalidOperationException(errMsg, e);
            }
        }

        /// <summary>
        /// Each channelSetup tuple is a positive electrode label and a channel type;
        /// _BuildXmlString writes them as Channel elements against the "Ref" label.
        /// </summary>
        public void SendInitialConfig(Plugin plugin, DateTime beginTime, SamplingRate samplingRate, List<(string positiveName, string type)> channelSetup)
        {
            try
            {
                // Send initial configuration
                var xmlString = _BuildXmlString(plugin, beginTime, samplingRate, channelSetup);
                // The native message type is the fixed "pluginConfig", while the messageType
                // attribute inside the XML comes from plugin.InitialConfig.
                int ret = aitSendPluginSpecificMessage(_interface, plugin.sourceID, plugin.targetID, "pluginConfig", xmlString);
                _Validate(ret, "Send configuration message", plugin);
                _Acknowledge(plugin);

                // Give the plugin time to process
                Thread.Sleep(10000);
            }
            catch (Exception e)
            {
                string errMsg = $"Sending configuration message to {plugin.Name} failed.";
                _logger.Error($"{errMsg} {e.Message}");
                throw new InvalidOperationException(errMsg, e);
            }
        }

        /// <summary>
        /// The byte count and number of dimensions come from the arrays themselves; in
        /// TestInterface, 64 samples by 26 float channels give 64 * 26 * 4 = 6656 bytes.
        /// </summary>
        public void SendData(Plugin plugin, byte[] data, uint[] dimensions, string dataType)
        {
            try
            {
                uint bytes = (uint) data.Length;
                uint numDims = (uint) dimensions.Length;
                _logger.Info($"Sending {bytes} bytes of data.");

                // Send data
                int ret = aitSendData(_interface, plugin.sourceID, plugin.targetID, dataType, numDims, dimensions, bytes, data);
                _Validate(ret, "Send data", plugin);
                _Acknowledge(plugin);
            }
            catch (Exception e)
            {
                string errMsg = $"Sending data to {plugin.Name} failed.";
                _logger.Error($"{errMsg} {e.Message}");
                throw new InvalidOperationException(errMsg, e);
            }
        }

        public string ReadResults(Plugin plugin)
        {
            try
            {
                // No results if we don't read from DB
                if (plugin.NumResults == 0)
                {
                    return string.Empty;
                }

                int ret = aitReadResultString(_interface, plugin.sourceID, plugin.targetID, out IntPtr resultString);
                // The native char* is copied into a managed string with ANSI decoding.
                string result = Marshal.PtrToStringAnsi(resultString);
                // resultString is passed in the result-type slot, so _Validate also frees it
                // through aitFreeMemory after it has been copied.
                _Validate(ret, "Read result string", plugin, resultString);
                _Acknowledge(plugin);
                // Consumes one pending result, so each ReadResults call matches one counted
                // "string" result.
                plugin.NumResults--;

                return result;
            }
            catch (Exception e)
            {
                string errMsg = $"Reading result from {plugin.Name} failed.";
                _logger.Error($"{errMsg} {e.Message}");
                throw new InvalidOperationException(errMsg, e);
            }
        }

        /// <summary>
        /// Self-contained run against a distributor at the local loopback address, port 7000:
        /// start, configure with fixed values, push 240 identical blocks, then read one result.
        /// </summary>
        public static void TestInterface()
        {
            var encevis = new EncevisWrapper();
            encevis.Connect("127.0.0.1", 7000);

            // Start 
            var plugin = new Plugin(Plugins.EpiSpike);
            encevis.StartPlugin(plugin);

            // Send config
            encevis._SendTestMessage(plugin);

            // Send data
            string dataType = "float";
            uint channels = 26;
            uint samples = 64;
            uint[] dimensions = { samples, channels };
            // 26 channels times 64 samples times 4 bytes per float gives a 6656-byte buffer.
            uint numBytes = channels * samples * sizeof(float);
            var buffer = new byte[numBytes];
            for (int i = 0; i < numBytes; i++)
            {
                // The value rises by one every 25 bytes and wraps past 255 on the byte cast; for
                // example, i = 6655 gives 266, which is stored as 10.
                buffer[i] = (byte)(i / 25);
            }
            for (int i = 0; i < 240; i++)
            {
                // Each send waits for its own acknowledgment, so the 240 iterations run one after
                // another.
                encevis.SendData(plugin, buffer, dimensions, dataType);
            }

            // Read result
            _logger.Info(encevis.ReadResults(plugin));
        }

        /// <summary>
        /// Polls every 50 ms until the native call returns nonzero or hands back a non-null
        /// result-type pointer; the loop then passes both to _Validate, which throws on a negative
        /// code and frees the pointer.
        /// </summary>
        private void _Acknowledge(Plugin plugin)
        {
            // Wait for acknowledgment of message with some timeout duration
            // If no result is received, the plugin will recognize that connection is lost
            using (var source = new CancellationTokenSource())
            {
                // The token source serves only as a 60-second timer; nothing observes its token,
                // and the loop checks IsCancellationRequested after every sleep.
                source.CancelAfter(TimeSpan.FromSeconds(60));
                int ret;
                IntPtr resultType;

                // Wait for a result to be available
                do
                {
                    ret = aitPollResult(_interface, plugin.sourceID, plugin.targetID, out resultType);
                    Thread.Sleep(50);
                    if (source.IsCancellationRequested)
                    {
                        throw new OperationCanceledException("Timeout occurred while waiting for acknowledgment from Encevis.");
                    }
                } while (ret == 0 && resultType == IntPtr.Zero);

                _Validate(ret, "Poll result", plugin, resultType);
            }
        }

        /// <summary>
        /// A negative result throws. Otherwise success is logged, and when a result-type pointer is
        /// supplied its string is read, counted if it equals "string", turned into a throw if it
        /// starts with "error", and then freed.
        /// </summary>
        private void _Validate(int result, string methodName, Plugin plugin = null, IntPtr? resultType = null)
        {
            string errorMsg = $"{methodName} failed.";

            // Check return value
            if (result < 0)
            {
                // Plugin IDs are appended so the log shows which plugin instance failed.
                if (plugin != null)
                {
                    errorMsg += $" {plugin.Name} source ID {plugin.sourceID}, target ID {plugin.targetID}.";
                }
                _logger.Error(errorMsg);
                throw new InvalidOperationException(errorMsg);
            }
            
            string infoMsg = $"{methodName} succeeded.";
            if (plugin != null)
            {
                infoMsg += $" {plugin.Name} source ID {plugin.sourceID}, target ID {plugin.targetID}.";
            }
            _logger.Info(infoMsg);

            // Check result
            if (resultType != null)
            {
                // The unmanaged pointer resultType points to a string (char*) that describes the result
                string result_type = Marshal.PtrToStringAnsi(resultType.Value);
                // Only a result type of exactly "string" adds to NumResults, which ReadResults
                // later uses to decide whether a result string exists.
                if (plugin != null && result_type == "string")
                {
                    plugin.NumResults++;
                }
                _logger.Info($"A result is available: '{result_type}'");

                if (!string.IsNullOrEmpty(result_type) && result_type.StartsWith("error"))
                {
                    // The exception reuses the "<method> failed." text, since the native return
                    // code itself was not negative.
                    throw new InvalidOperationException(errorMsg);
                }

                // The free call is checked with _Validate without a pointer, so this nested check
                // cannot recurse further.
                result = aitFreeMemory(_interface, resultType.Value);
                _Validate(result, "Free memory");
            }
        }

        /// <summary>
        /// Builds the configuration XML: fixed session and plugin-control settings, the sampling
        /// rate as a fraction, the begin time, and one Channel element per channel tuple.
        /// </summary>
        private string _BuildXmlString(Plugin plugin, DateTime beginTime, SamplingRate samplingRate, List<(string, string)> channelSetup)
        {
            // The rate is sent as a fraction, so SamplingRate(256, 1) becomes "256/1".
            var sampleRate = $"{samplingRate.Numerator}/{samplingRate.Denominator}";
            IEnumerable<XElement> channels = channelSetup.Select(channel => 
                new XElement("Channel", 
                    new XAttribute("posLabel", channel.Item1), 
                    new XAttribute("negLabel", "Ref"),
                    new XAttribute("channelType", channel.Item2)
                )
            );
            // Result storage in the database and the GUI are switched off and marker transfer on,
            // so results are retrieved by polling and read through ReadResults.
            XDocument xmlDoc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("PluginSpecificMessage",
                    new XAttribute("messageType", plugin.InitialConfig),
                    new XElement("SessionInformation",
                        new XElement("SessionID", "1"),
                        new XElement("ResultStorageLocation", "C:/ProgramData/AIT"),
                        new XElement("DatabaseName", "AITDatabase.FDB"),
                        new XElement("DatabasePort"),
                        new XElement("DatabaseUserName"),
                        new XElement("DatabasePassword"),
                        new XElement("TrustServerCertificate", "false")
                    ),
                    new XElement("PluginControl",
                        new XElement("GUIEnabled", "off"),
                        new XElement("ShowGUIOnStartUp", "off"),
                        new XElement("WindowTitle", ""),
                        new XElement("ResultStorageInDBEnabled", "off"),
                        new XElement("TransferMarkerEnabled", "on")
                    ),
                    new XElement("PatientSourceDataInformation",
                        new XElement("SamplesPerSecond", sampleRate),
                        new XElement("BeginTime", beginTime.ToString("yyyy-MM-dd HH:mm:ss")),
                        new XElement("ChannelSetup",
                            channels
                        )
                    )
                )
            );
            // XDocument.ToString omits the XML declaration, so the declaration is prepended
            // explicitly.
            return xmlDoc.Declaration?.ToString() + xmlDoc.ToString();
        }

        /// <summary>
        /// Follows the same steps as SendInitialConfig with fixed values, but logs the exception
        /// and rethrows it unwrapped.
        /// </summary>
        private void _SendTestMessage(Plugin plugin)
        {
            try
            {
                // Hard-coded channel setup
                string messageType = "pluginConfig";
                var beginTime = new DateTime(2013, 11, 26, 15, 58, 43);
                var sampleRate = new SamplingRate(256, 1);
                // 26 channels, matching the channel count and dimensions that TestInterface uses
                // for its data blocks.
                var channels = new List<(string, string)>
                {
                    ("FP1", "FENVEZA"), 
                    ("F3", "FENVEZA"), 
                    ("C3", "FENVEZA"), 
                    ("P3", "FENVEZA"), 
                    ("O1", "FENVEZA"), 
                    ("FP2", "FENVEZA"), 
                    ("F4", "FENVEZA"), 
                    ("C4", "FENVEZA"), 
                    ("P4", "FENVEZA"), 
                    ("O2", "FENVEZA"), 
                    ("F7", "FENVEZA"), 
                    ("T7", "FENVEZA"), 
                    ("P7", "FENVEZA"), 
                    ("F8", "FENVEZA"), 
                    ("T8", "FENVEZA"), 
                    ("P8", "FENVEZA"), 
                    ("FT9", "FENVEZA"), 
                    ("TP9", "FENVEZA"), 
                    ("FT10", "FENVEZA"), 
                    ("TP10", "FENVEZA"), 
                    ("Fz", "FENVEZA"), 
                    ("Cz", "FENVEZA"), 
                    ("Pz", "FENVEZA"), 
                    ("RSH", "RSH"),
                    ("EKG", "EKG"),
                    ("Oz", "FENVEZA")
                };
                var xmlString = _BuildXmlString(plugin, beginTime, sampleRate, channels);

                int ret = aitSendPluginSpecificMessage(_interface, plugin.sourceID, plugin.targetID, messageType, xmlString);
                _Validate(ret, "Send message", plugin);
                _Acknowledge(plugin);

                // Give the plugin time to process
                Thread.Sleep(10000);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }
    }
}
