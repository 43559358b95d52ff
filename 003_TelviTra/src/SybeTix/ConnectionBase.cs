/*
 * Routes requests for an amplifier connection. SendPacket reads a packet's type, passes the packet
 * and a fresh response packet to the matching handler, and then either returns that response or
 * queues it. Subclasses supply connecting, disposing and every handler except the special-settings
 * one, which stores key/value pairs locally. Queued responses are collected by Flush, so a caller
 * that sends with a zero timeout must drain the queue later to see the reply. _RespondAck and
 * _RespondNack give handlers a common way to fill the response.
 */
using log4net;
using SelraLor;
using SelraLor.Config;
using SelraLor.Packets;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Toolbox.Utils;
using static System.Net.Mime.MediaTypeNames;

namespace SybeTix
{
    /// <summary>
    /// The public methods here do the routing and queueing, and derived classes do the work for
    /// each packet type.
    /// </summary>
    public abstract class ConnectionBase : IStratusConnection
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConnectionBase));

        /// <summary>
        /// Holds the last set of special settings received; each AmplifierSpecialSettings packet
        /// replaces the whole set rather than merging into it.
        /// </summary>
        protected Dictionary<string, string> _amplifierSpecialSettings = new();

        /// <summary>
        /// Holds responses to packets sent without a positive timeout; a concurrent queue allows
        /// SendPacket to enqueue while Flush drains it on another thread.
        /// </summary>
        protected ConcurrentQueue<StratusPacket> _responseQueue;




        public ConnectionBase()
        {
            _logger.Debug("ConnectionBase ctor called");

            _responseQueue = new ConcurrentQueue<StratusPacket>();
        }

        /// <summary>
        /// Delegates to the derived _Connect and returns its result unchanged, telling the caller
        /// whether the link could be opened.
        /// </summary>
        public bool Connect()
        {
            return _Connect();
        }

        /// <summary>
        /// Runs the derived cleanup first and then drops the queue. Flush and SendPacket both use
        /// that queue, so neither may be called after Dispose.
        /// </summary>
        public void Dispose()
        {
            _Dispose();

            _responseQueue = null;
        }

        /// <summary>
        /// Drains every queued response in arrival order and returns them in a new list, which is
        /// empty when nothing was queued. Derived classes may override it.
        /// </summary>
        public virtual List<IStratusPacket> Flush()
        {
            List<IStratusPacket> ret = new List<IStratusPacket>();
            while (!_responseQueue.IsEmpty)
            {
                // TryDequeue can still fail if another consumer emptied the queue between the
                // IsEmpty check and this call; the loop then checks IsEmpty again.
                if (_responseQueue.TryDequeue(out StratusPacket resp))
                {
                    ret.Add(resp);
                }
            }

            return ret;
        }

        /// <summary>
        /// Handles one packet synchronously on the calling thread: the handler runs before this
        /// returns, whatever the timeout. Returns null for a null input and for every call with a
        /// timeout of 0 or less, in which case the response goes to the queue for Flush.
        /// </summary>
        public IStratusPacket SendPacket(IStratusPacket packetIn, int timeout = 0)
        {
            if (null == packetIn)
            {
                _logger.Error("Send packet should not be called on null packet. Nothing done.");
                return null;
            }

            // The input must be a StratusPacket; any other IStratusPacket makes this cast yield
            // null and the type lookup below throw.
            StratusPacket packet = packetIn as StratusPacket;
            // Each request gets its own empty response; handlers fill its payload, often with an
            // Ack or Nack through the helpers below.
            StratusPacket response = new StratusPacket();

            // The packet type number is read as StratusPacketTypes and sent to exactly one
            // handler.
            switch ((StratusPacketTypes)packet.GetPacketType())
            {
               case StratusPacketTypes.SetIPaddress:
                   _ProcessSetIPaddressForConnection(packet, response);
                   break;

                // The only type with default handling in this class; every other case calls an
                // abstract member.
                case StratusPacketTypes.AmplifierSpecialSettings:
                    _ProcessAmplifierSpecialSettings(packet, response);
                    break;

                case StratusPacketTypes.GetConnectionTcpStatus:
                    _ProcessGetConnectionTcpStatus(packet, response);
                    break;

                case StratusPacketTypes.ExamInfo:
                    _ProcessExamInfo(packet, response);
                    break;

                case StratusPacketTypes.ExamInfoRequest:
                    _ProcessExamInfoRequest(packet, response);
                    break;

                case StratusPacketTypes.RecordingCommand:
                    _ProcessRecordingCommand(packet, response);
                    break;

                case StratusPacketTypes.AmplifierSetup:
                    _ProcessAmplifierSetup(packet, response);
                    break;

                case StratusPacketTypes.AmplifierSetupRequest:
                    _ProcessAmplifierSetupRequest(packet, response);
                    break;

                case StratusPacketTypes.AmplifierStatusRequest:
                    _ProcessAmplifierStatusRequest(packet, response);
                    break;

                case StratusPacketTypes.Ping:
                    _ProcessPing(packet, response);
                    break;

                case StratusPacketTypes.EndOfRecording:
                    _ProcessEndOfRecording(packet, response);
                    break;

                case StratusPacketTypes.DataSegmentRequest:
                    _ProcessDataSegmentRequest(packet, response);
                    break;

                case StratusPacketTypes.OSTime:
                    _ProcessOSTime(packet, response);
                    break;

                case StratusPacketTypes.AuthenticationKey:
                    _ProcessAuthenticationKey(packet, response);
                    break;

                case StratusPacketTypes.AmplifierVersionRequest:
                    _ProcessAmplifierVersionInfoRequest(packet, response);
                    break;

                case StratusPacketTypes.DaisyChainRequest:
                    _ProcessDaisyChainRequest(packet, response);
                    break;

                case StratusPacketTypes.AmplifierConfiguration:
                    _ProcessAmplifierConfiguration(packet, response);
                    break;

                case StratusPacketTypes.AmplifierConfigurationRequest:
                    _ProcessAmplifierConfigurationRequest(packet, response);
                    break;

                case StratusPacketTypes.Deblock:
                    _ProcessDeblock(packet, response);
                    break;

                case StratusPacketTypes.Calibration:
                    _ProcessCalibration(packet, response);
                    break;

                case StratusPacketTypes.RemoveData:
                    _ProcessRemoveData(packet, response);
                    break;

                case StratusPacketTypes.SerialConfiguration:
                    _ProcessSerialInterfaceConfiguration(packet, response);
                    break;

                case StratusPacketTypes.TriggerOutputConfiguration:
                    _ProcessTriggerOutputConfiguration(packet, response);
                    break;

                case StratusPacketTypes.InterfaceSetup:
                    _ProcessInterfaceSetup(packet, response);
                    break;


                case StratusPacketTypes.InterfaceSetupRequest:
                    _ProcessInterfaceSetupRequest(packet, response);
                    break;

                case StratusPacketTypes.SendSerialData:
                    _ProcessSendSerialData(packet, response);
                    break;

                case StratusPacketTypes.WifiConnect:
                    _ProcessWifiConnect(packet, response);
                    break;

                case StratusPacketTypes.WifiForget:
                    _ProcessWifiForget(packet, response);
                    break;

                case StratusPacketTypes.ImpedanceConfiguration:
                    _ProcessImpedanceConfiguration(packet, response);
                    break;

                case StratusPacketTypes.ImpedanceThreshold:
                    _ProcessImpedanceThreshold(packet, response);
                    break;

                case StratusPacketTypes.UpdateFirmware:
                    _ProcessUpdateFirmware(packet, response);
                    break;

                case StratusPacketTypes.AvailableWifiNetworksRequest:
                    _ProcessAvailableWifiNetworksRequest(packet, response);
                    break;

                case StratusPacketTypes.NetworkStatusRequest:
                    _ProcessNetworkStatusRequest(packet, response);
                    break;

                case StratusPacketTypes.HostInfoRequest:
                    _ProcessHostInfoRequest(packet, response);
                    break;

                case StratusPacketTypes.OSTimeRequest:
                    _ProcessOSTimeRequest(packet, response);
                    break;

                case StratusPacketTypes.ParameterInfoRequest:
                    _ProcessParameterInfoRequest(packet, response);
                    break;

                // Unlisted types still produce a response packet, so even unknown packets are
                // answered or queued.
                default:
                    _ProcessUnknownPacket(packet, response);
                    break;
            }

            // A positive timeout only chooses returning over queueing; no waiting happens here, so
            // the value is never used as a duration.
            if (0 < timeout)
            {
                return response; // caller thread expects this response right away.
            }

            _responseQueue.Enqueue(response); // Look for responses somewhere in the flush
            return null;
        }



        /// <summary>
        /// Fills the response with an Ack whose status byte is the enum value; without an argument
        /// the status is OK.
        /// </summary>
        protected void _RespondAck(StratusPacket response, AckStatus ackStatus = AckStatus.OK)
        {
            Ack ack = new()
            {
                status = (byte)ackStatus
            };

            response.SetPayload(ack);
        }

        /// <summary>
        /// Fills the response with a Nack whose error code byte is the enum value; there is no
        /// default, so each caller must pick the reason.
        /// </summary>
        protected void _RespondNack(StratusPacket response, NackStatus nackStatus)
        {
            Nack nack = new()
            {
                error_code = (byte)nackStatus
            };

            response.SetPayload(nack);
        }

        /// <summary>
        /// Opens the underlying link; Connect returns this result unchanged.
        /// </summary>
        protected abstract bool _Connect();
        /// <summary>
        /// Releases the derived class's resources; Dispose calls it before dropping the response
        /// queue.
        /// </summary>
        protected abstract void _Dispose();

        /// <summary>
        /// Each handler receives the request and the response created in SendPacket and must set
        /// the response payload; these methods return nothing, so results travel only through that
        /// packet.
        /// </summary>
        protected abstract void _ProcessGetConnectionTcpStatus(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessSetIPaddressForConnection(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessUnknownPacket(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessOSTimeRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessHostInfoRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessNetworkStatusRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessAvailableWifiNetworksRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessUpdateFirmware(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessImpedanceThreshold(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessImpedanceConfiguration(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessWifiForget(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessWifiConnect(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessSendSerialData(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessInterfaceSetupRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessInterfaceSetup(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessTriggerOutputConfiguration(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessSerialInterfaceConfiguration(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessRemoveData(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessCalibration(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessDeblock(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessAmplifierConfigurationRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessAmplifierConfiguration(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessAuthenticationKey(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessOSTime(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessDataSegmentRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessAmplifierStatusRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessAmplifierSetupRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessPing(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessExamInfoRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessEndOfRecording(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessExamInfo(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessAmplifierSetup(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessRecordingCommand(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessAmplifierVersionInfoRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessDaisyChainRequest(StratusPacket packet, StratusPacket response);
        protected abstract void _ProcessParameterInfoRequest(StratusPacket packet, StratusPacket response);

        /// <summary>
        /// Default handling for special settings, which derived classes may override. A payload of
        /// another type leaves the stored settings untouched, yet the request is still
        /// acknowledged.
        /// </summary>
        protected virtual void _ProcessAmplifierSpecialSettings(StratusPacket packet, StratusPacket response)
        {
            AmplifierSpecialSettingsInfo specialSettingsInfo = packet.GetPayload() as AmplifierSpecialSettingsInfo;
            if (null != specialSettingsInfo)
            {
                // Clearing first makes the packet the complete new set, so an empty
                // key_value_pairs list removes every stored setting.
                _amplifierSpecialSettings.Clear();
                foreach (AmplifierSpecialSettingInfo ass in specialSettingsInfo.key_value_pairs)
                {
                    // Dictionary.Add throws on a name repeated within one packet, which stops the
                    // loop after the clear and keeps only the entries added before it.
                    _amplifierSpecialSettings.Add(ass.GetSettingName(), ass.GetSettingValue());
                }
            }

            _RespondAck(response);
        }
    }
}
