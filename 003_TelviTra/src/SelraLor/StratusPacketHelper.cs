/*
 * Converts Stratus packets between their framed byte form and typed packet objects, in both
 * directions. Parse reads the marshalled Header that follows the start marker and two-byte
 * checksum, copies and optionally decrypts the payload, and _Parse switches on the packet type to
 * build the matching payload structure. ToArray runs the other way: Serialize turns the payload
 * into bytes, ToArray pads and encrypts them when a crypto helper is given, and then frames them
 * with start marker, checksum, header and end marker. Both directions rely on the struct
 * marshalling helpers Serialize<T> and Deserialize<T>. The IsStartOfPacket, GetTotalPacketLength
 * and GetHexString helpers let stream-reading code find frames and log bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using SelraLor.Packets;

namespace SelraLor
{
    public static partial class StratusPacketHelper
    {
        /// <summary>
        /// Each frame begins with these four bytes and ends with the four bytes of EndOfPacket;
        /// ToArray writes both markers, and IsStartOfPacket matches the start marker.
        /// </summary>
        public static readonly byte[] StartOfPacket = { 0xAA, 0xAA, 0xAA, 0xAA };
        public static readonly byte[] EndOfPacket = { 0x99, 0x99, 0x99, 0x99 };
        /// <summary>
        /// Static readonly fields are initialized in text order, so these length fields must stay
        /// below the marker arrays they read; if one is moved above them, it would see a null array
        /// and the type initializer would fail.
        /// </summary>
        private static readonly int _headersize = Marshal.SizeOf(typeof(Header));
        private static readonly int _beginning_of_packet_length = StartOfPacket.Length;
        /// <summary>
        /// The header checksum written by _Obtain_CRC_Header is always two bytes and sits between
        /// the start marker and the header.
        /// </summary>
        private static readonly int _crc_header_length = 2;
        private static readonly int _end_of_packet_length = EndOfPacket.Length;

        /// <summary>
        /// Byte count from the start of a frame to the first payload byte: start marker plus
        /// checksum plus marshalled Header. It depends on the three fields above, so it must stay
        /// declared after them.
        /// </summary>
        public static readonly int SizeOfHeader = _beginning_of_packet_length + _crc_header_length + _headersize;

        /// <summary>
        ///     Parses an Stratus message byte array and returns an StratusPacket object with all the interpreted data.
        /// </summary>
        /// <param name="packetData"> Stratus message to be parsed. </param>
        /// <returns> StratusPacket containing the interpreted data. </returns>
        public static IStratusPacket Parse(byte[] packetData, StratusCryptoHelper stratusCryptoHelper)
        {
            // Treats the whole array as one frame that starts with the start marker at index 0.
            return Parse(packetData, 0, packetData.Length, stratusCryptoHelper);
        }

        public static IStratusPacket Parse(byte[] buffer, int offset, int length_of_packet,
            StratusCryptoHelper stratusCryptoHelper)
        {
            // The header is located by skipping the start marker and the checksum; neither is read
            // or compared here.
            var header_offset = offset + _beginning_of_packet_length + _crc_header_length;
            // Fewer bytes than the struct size would leave the trailing fields zero, because
            // Deserialize copies only _headersize bytes into a zeroed block.
            var header = Deserialize<Header>(buffer, header_offset, _headersize);
            // The padded length counts the header too, so the header size is subtracted to get the
            // number of payload bytes, padding included, that follow it.
            var payloadLength = header.GetPaddedPacketLength() - _headersize;
            var payload_offset = offset + _beginning_of_packet_length + _crc_header_length + _headersize;
            // The payload must fit inside both the caller's window and the real array. With offset
            // 100 and length_of_packet 300, for example, the payload starts at 106 plus the header
            // size, so payloadLength may be at most 294 minus the header size. A negative value,
            // which comes from a header that reports less than its own size, is rejected too.
            if (payloadLength < 0 || payloadLength > length_of_packet - (payload_offset - offset) ||
                payloadLength > buffer.Length - payload_offset)
            {
                throw new ArgumentException("Packet length in header does not match the available data.");
            }
            // The copy lets decryption and _Parse work on a zero-based array without touching the
            // caller's buffer.
            var payload = new byte[payloadLength];
            Array.Copy(buffer, payload_offset, payload, 0, payload.Length);
            // With no crypto helper the payload bytes are used as received; with one, the padded
            // payload is decrypted as a whole, and _Parse later drops the padding using the
            // header's payload_padding count.
            if (stratusCryptoHelper != null) {
                payload = stratusCryptoHelper.Decrypt(payload);
            }
            // The header is passed along because _Parse needs its type for dispatch and its
            // payload_padding to trim variable-length data.
            return _Parse(payload, header);
        }

        /// <summary>
        /// Builds a StratusPacket by choosing a payload structure from the header's packet type.
        /// Fixed-size types are marshalled straight from the payload, list types go through
        /// _ParseLayeredPacket, and raw-byte types keep everything after their sub-header except
        /// the padding. A type value with no case leaves the payload unset, and the header is still
        /// attached.
        /// </summary>
        private static IStratusPacket _Parse(byte[] payload, Header header)
        {
            var packet = new StratusPacket();
            byte[] data;
            var result_type = header.GetPacketType();

            // Three decode shapes recur: a single struct read from the start of the payload, a
            // header struct followed by a counted run of fixed-size items, and a header struct
            // followed by raw bytes whose length is found by subtracting the padding.
            switch (result_type)
            {
                case (ushort)StratusPacketTypes.Data:
                {
                    // The data header is read from the first HeaderLength bytes, and sample bytes
                    // start right after it.
                    var HeaderLength = Marshal.SizeOf(typeof(DataHeader));

                    var header_packet = Deserialize<DataHeader>(payload.Take(HeaderLength).ToArray());
                    
                    // The sample byte count is what remains after the data header and the
                    // encryption padding. For example, a 48-byte payload with an 8-byte DataHeader
                    // and payload_padding 11 leaves 48 - 8 - 11 = 29 data bytes.
                    var dataLength = payload.Length - (HeaderLength + header.payload_padding);
                    // This check covers padding or a header that claims more bytes than the
                    // payload holds; without it the array allocation below would throw an
                    // OverflowException instead of this clearer message.
                    if (dataLength < 0)
                    {
                        throw new ArgumentException("Data packet is shorter than its header and padding.");
                    }
                    data = new byte[dataLength];
                    Buffer.BlockCopy(payload, HeaderLength, data, 0, dataLength);
                    var data_payload = new Data
                    {
                        header = header_packet,
                        data_array = data
                    };
                    packet.SetPayload(data_payload);
                }
                    break;

                case (ushort)StratusPacketTypes.AmplifierSetup:
                {
                    var inputs = new List<InputDescription>();
                    // _ParseLayeredPacket appends the decoded items to the list passed in and
                    // returns only the header, so the list has to be created first and then
                    // attached to the payload object.
                    var headerAmplifierSetup = _ParseLayeredPacket<AmplifierSetupHeader, AmplifierSetup, InputDescription>
                        (payload, inputs);
                    var ampl_setup = new AmplifierSetup
                    {
                        header = headerAmplifierSetup,
                        inputs = inputs
                    };
                    packet.SetPayload(ampl_setup);
                }
                    break;

                case (ushort)StratusPacketTypes.DataSegmentInfo:
                {
                    var data_segments = new List<DataSegment>();
                    var headerDataSegmentInfo =
                        _ParseLayeredPacket<DataSegmentInfoHeader, DataSegmentInfo, DataSegment>(payload,
                            data_segments);
                    var datasegment_info = new DataSegmentInfo
                    {
                        header = headerDataSegmentInfo,
                        segments = data_segments
                    };
                    packet.SetPayload(datasegment_info);
                }
                    break;

                case (ushort)StratusPacketTypes.DaisyChain:
                {
                    var module_datas = new List<DaisyChainModule>();
                    var dc = _ParseLayeredPacket<DaisyChainHeader, DaisyChain, DaisyChainModule>(payload, module_datas);

                    var dc_info = new DaisyChain
                    {
                        header = dc,
                        modules = module_datas
                    };

                    packet.SetPayload(dc_info);
                }
                    break;
                
                case (ushort)StratusPacketTypes.InterfaceSetup:
                {
                    // This case does the same header-plus-items decode as _ParseLayeredPacket, but
                    // inline, and takes the item count from the header's interface_setup_count
                    // field.
                    var headerSize = Marshal.SizeOf(typeof(InterfaceSetupHeader));
                    var interface_header = Deserialize<InterfaceSetupHeader>(payload.Take(headerSize).ToArray());
                    var interface_size = Marshal.SizeOf(typeof(Interface));
                    var interfaceSetup = new List<Interface>();
                    // Only whole items that fit after the header are counted. For example, a
                    // 50-byte payload with a 10-byte header and 8-byte items gives (50 - 10) / 8 =
                    // 5, and the 2-byte remainder is ignored.
                    var availableInterfaces = interface_size > 0 ? (payload.Length - headerSize) / interface_size : 0;
                    // The loop stops at whichever limit is smaller: with interface_setup_count 7
                    // and 5 items available, only 5 are read and nothing throws.
                    for (var i = 0; i < interface_header.interface_setup_count && i < availableInterfaces; i++)
                    {
                        // Item i starts at headerSize + i * interface_size, because items are
                        // packed back to back with no gap after the header.
                        var eachinterface = Deserialize<Interface>(payload.Skip(headerSize + (i * interface_size)).Take(interface_size).ToArray());
                        interfaceSetup.Add(eachinterface);
                    }
                    
                    var interface_setup_info = new InterfaceSetup
                    {
                        header = interface_header,
                        interfaces = interfaceSetup
                    };
                    packet.SetPayload(interface_setup_info);
                }
                    break;

                case (ushort)StratusPacketTypes.AvailableWifiNetworks:
                {
                    var networks = new List<AvailableWifiNetwork>();
                    var headerAvailableWifiNetwork = _ParseLayeredPacket<AvailableWifiNetworksHeader,
                        AvailableWifiNetworks, AvailableWifiNetwork>(payload, networks);
                    var availableWifiNetworks = new AvailableWifiNetworks
                    {
                        header = headerAvailableWifiNetwork,
                        networks = networks
                    };
                    packet.SetPayload(availableWifiNetworks);
                }
                    break;

                case (ushort)StratusPacketTypes.ReceiveSerial:
                {
                    // The serial header comes first and the serial bytes follow it.
                    var headerSize = Marshal.SizeOf(typeof(ReceiveSerialDataHeader));
                    var receiveSerialDataHeader =
                        Deserialize<ReceiveSerialDataHeader>(payload.Take(headerSize).ToArray());
                    // Everything after the header is kept, except the trailing padding bytes added
                    // for encryption, as counted in payload_padding.
                    data = payload.Skip(headerSize).Take(payload.Length - headerSize - header.payload_padding).ToArray();
                    var receiveSerialData = new ReceiveSerialData
                    {
                        header = receiveSerialDataHeader,
                        data_array = data
                    };
                    packet.SetPayload(receiveSerialData);
                }
                    break;

                case (ushort)StratusPacketTypes.SendSerialData:
                {
                    var headerSize = Marshal.SizeOf(typeof(SendSerialDataHeader));
                    var sendSerialDataHeader = Deserialize<SendSerialDataHeader>(payload.Take(headerSize).ToArray());
                    // Trimmed the same way as the receive-serial case: the bytes after the header,
                    // minus payload_padding. If the padding is bigger than what is left, Take gets
                    // a count of zero or less and returns an empty array.
                    data = payload.Skip(headerSize).Take(payload.Length - headerSize - header.payload_padding).ToArray();
                    var sendSerialData = new SendSerialData
                    {
                        header = sendSerialDataHeader,
                        data_array = data
                    };
                    packet.SetPayload(sendSerialData);
                }
                    break;
                    
                case (ushort)StratusPacketTypes.AmplifierSetupResponse:
                {
                    var inputs = new List<InputResponseDescription>();
                    var headerAmplifierSetup = _ParseLayeredPacket<AmplifierSetupResponseHeader, AmplifierSetupResponse,
                        InputResponseDescription>(payload, inputs);
                    var amplifierSetupResponse = new AmplifierSetupResponse
                    {
                        header = headerAmplifierSetup,
                        inputs = inputs
                    };
                    packet.SetPayload(amplifierSetupResponse);
                }
                    break;

                case (ushort)StratusPacketTypes.DataRequest:
                {
                    var intervals = new List<DataRequestInterval>();
                    var headerDataRequest =
                        _ParseLayeredPacket<DataRequestHeader, DataRequest, DataRequestInterval>(payload, intervals);
                    var data_request = new DataRequest
                    {
                        header = headerDataRequest,
                        intervals = intervals
                    };
                    packet.SetPayload(data_request);
                }
                    break;

                case (ushort)StratusPacketTypes.ExamInfo:
                {
                    // A payload longer than the struct, such as one that still carries encryption
                    // padding, is read only up to the struct size; a shorter one is zero-filled by
                    // Deserialize before marshalling.
                    var my_message = Deserialize<ExamInfo>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.RecordingCommand:
                {
                    var recordingCommand = Deserialize<RecordingCommand>(payload);
                    packet.SetPayload(recordingCommand);
                }
                    break;

                case (ushort)StratusPacketTypes.EndOfRecording:
                {
                    // No bytes are read for this type; a fresh default instance is used as the
                    // payload.
                    packet.SetPayload(new EndOfRecording());
                }
                    break;

                case (ushort)StratusPacketTypes.AmplifierConfiguration:
                {
                    var ampliferConfig = Deserialize<AmplifierConfiguration>(payload);
                    packet.SetPayload(ampliferConfig);
                }
                    break;

                case (ushort)StratusPacketTypes.ImpedanceConfiguration:
                {
                    var z_config = Deserialize<ImpedanceConfiguration>(payload);
                    packet.SetPayload(z_config);
                }
                    break;

                case (ushort)StratusPacketTypes.Deblock:
                {
                    // Like EndOfRecording, this type is built as a default instance and its
                    // payload bytes are ignored.
                    packet.SetPayload(new Deblock());
                }
                    break;

                case (ushort)StratusPacketTypes.Calibration:
                {
                    var calibration = Deserialize<Calibration>(payload);
                    packet.SetPayload(calibration);
                }
                    break;

                case (ushort)StratusPacketTypes.ImpedanceThreshold:
                {
                    var z_thresh = Deserialize<ImpedanceThreshold>(payload);
                    packet.SetPayload(z_thresh);
                }
                    break;

                case (ushort)StratusPacketTypes.ImpedanceLedState:
                {
                    var infos = new List<ImpedanceLedStateItem>();
                    var headerImpedanceLedState =
                        _ParseLayeredPacket<ImpedanceLedStateHeader, ImpedanceLedState, ImpedanceLedStateItem>(payload,
                            infos);
                    var impedanceLedState = new ImpedanceLedState
                    {
                        header = headerImpedanceLedState,
                        infos = infos
                    };
                    packet.SetPayload(impedanceLedState);
                }
                    break;

                case (ushort)StratusPacketTypes.ParameterInfo:
                {
                    var my_message = Deserialize<ParameterInfo>(payload);
                    packet.SetPayload(my_message);
                }
                break;
                    
                case (ushort)StratusPacketTypes.OSTime:
                {
                    var osTime = Deserialize<OSTime>(payload);
                    packet.SetPayload(osTime);
                }
                break;
                    
                case (ushort)StratusPacketTypes.ApplySoftwareUpdate: 
                {
                    var appsoft_update_cmd = Deserialize<ApplySoftwareUpdateCommand>(payload);
                    packet.SetPayload(appsoft_update_cmd);
                }
                break;
                    
                case (ushort)StratusPacketTypes.DeleteSoftwareUpdateFile:
                {
                    var deletesoft_update_cmd = Deserialize<DeleteSoftwareUpdateFileCommand>(payload);
                    packet.SetPayload(deletesoft_update_cmd);
                }
                break;
                
                case (ushort)StratusPacketTypes.ExamInfoRequest:
                {
                    packet.SetPayload(new ExamInfoRequest());
                }
                    break;

                case (ushort)StratusPacketTypes.AmplifierSetupRequest:
                {
                    packet.SetPayload(Deserialize<AmplifierSetupRequest>(payload));
                }
                    break;

                case (ushort)StratusPacketTypes.Ping:
                {
                    packet.SetPayload(new Ping());
                }
                    break;

                case (ushort)StratusPacketTypes.AmplifierConfigurationRequest:
                {
                    packet.SetPayload(new AmplifierConfigurationRequest());
                }
                    break;

                case (ushort)StratusPacketTypes.DaisyChainRequest:
                {
                    packet.SetPayload(new DaisyChainRequest());
                }
                    break;

                case (ushort)StratusPacketTypes.DataSegmentRequest:
                {
                    packet.SetPayload(Deserialize<DataSegmentRequest>(payload));
                }
                    break;

                case (ushort)StratusPacketTypes.ParameterInfoRequest:
                {
                    var my_message = Deserialize<ParameterInfoRequest>(payload);
                    packet.SetPayload(my_message);
                }
                    break;

                case (ushort)StratusPacketTypes.OSTimeRequest:
                {
                    packet.SetPayload(new OSTimeRequest());
                }
                break;
                    
                case (ushort)StratusPacketTypes.Ack:
                {
                    var my_message = Deserialize<Ack>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.Nack:
                {
                    var my_message = Deserialize<Nack>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.Pong:
                {
                    var my_message = Deserialize<Pong>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.AmplifierStatus:
                {
                    var my_message = Deserialize<AmplifierStatus>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.Event:
                {
                    var my_message = Deserialize<Event>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.RemoveData:
                {
                    var my_message = Deserialize<RemoveData>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.SerialConfiguration:
                {
                    var my_message = Deserialize<SerialInterfaceConfiguration>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.TriggerOutputConfiguration:
                {
                    var my_message = Deserialize<TriggerOutputConfiguration>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.AuthenticationKey:
                {
                    var my_message = Deserialize<AuthenticationKey>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.InterfaceSetupRequest:
                {
                    var my_message = Deserialize<InterfaceSetupRequest>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.AmplifierStatusRequest:
                {
                    var my_message = Deserialize<AmplifierStatusRequest>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.AvailableWifiNetworksRequest:
                {
                    var my_message = Deserialize<AvailableWifiNetworksRequest>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.WifiConnect:
                {
                    var my_message = Deserialize<WifiConnect>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.NetworkStatusResponse:
                {
                    var network_infos = new List<NetworkStatusItem>();
                    // The item count comes from the decoded NetworkStatusInfoHeader, and items are
                    // read only while whole ones fit in the payload.
                    var headerNetworkStatusInfo =_ParseLayeredPacket<NetworkStatusInfoHeader, NetworkStatusInfo, NetworkStatusItem>(
                            payload, network_infos);
                    var networkStatusInfo = new NetworkStatusInfo();
                    networkStatusInfo.header = headerNetworkStatusInfo;
                    networkStatusInfo.network_infos = network_infos;
                    packet.SetPayload(networkStatusInfo);
                }
                break;

                case (ushort)StratusPacketTypes.NetworkStatusRequest:
                {
                    var my_message = Deserialize<NetworkStatusRequest>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.HOST_INFO:
                {
                    var my_message = Deserialize<HostInfo>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.HostInfoRequest:
                {
                    var my_message = Deserialize<HostInfoRequest>(payload);
                    packet.SetPayload(my_message);
                }
                break;
                    
                case (ushort)StratusPacketTypes.AmplifierVersionRequest:
                {
                    var my_message = Deserialize<AmplifierVersionInfoRequest>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.AmplifierVersionInfoResponse:
                {
                    var my_message = Deserialize<AmplifierVersionInfo>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.FileListRequest:
                {
                    var my_message = Deserialize<FileListRequest>(payload);
                    packet.SetPayload(my_message);
                }
                break;
                    
                case (ushort)StratusPacketTypes.FILE_LIST_INFO:
                {
                    var fileListInfos = new List<FileListInfoItem>();
                    // The second type argument takes no part in the decode, which uses only the
                    // header type and the item type.
                    var headerFileListInfo =_ParseLayeredPacket<FileListInfoHeader, NetworkStatusInfo, FileListInfoItem>(
                            payload, fileListInfos);
                    var fileListInfo = new FileListInfo();
                    fileListInfo.header = headerFileListInfo;
                    fileListInfo.fileListInfos = fileListInfos;
                    packet.SetPayload(fileListInfo);
                }
                break;

                case (ushort)StratusPacketTypes.FileTransferRequest:
                {
                    var my_message = Deserialize<FileTransferRequest>(payload);
                    packet.SetPayload(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.FileTransferData:
                {
                    var headerSize = Marshal.SizeOf(typeof (FileTransferDataHeader));
                    var fileTransferHeader = Deserialize<FileTransferDataHeader>(payload.Take(headerSize).ToArray());
                    // File bytes are whatever follows the FileTransferDataHeader, less the
                    // encryption padding; for example, a 64-byte payload with a 12-byte header and
                    // payload_padding 4 gives 48 file bytes.
                    data = payload.Skip(headerSize).Take(payload.Length - headerSize - header.payload_padding).ToArray();
                    var fileTransferData = new FileTransferData
                    {
                        header = fileTransferHeader,
                        file_data = data
                    };
                    packet.SetPayload(fileTransferData);
                }
                break;
                case (ushort)StratusPacketTypes.MissingDataPacket:
                {
                    var my_message = Deserialize<MissingData>(payload);
                    packet.SetPayload(my_message);
                }
                break;
            }

            // The header is attached after the switch so that packets of every type, including
            // those with no case, carry it.
            packet.SetHeader(header);
            return packet;
        }

        /// <summary>
        /// Decodes a THeader from the start of the payload, then reads fixed-size TSub items packed
        /// right after it into subs and returns the header. TMain takes no part in the body. The
        /// caller owns subs and gets the items through it.
        /// </summary>
        private static THeader _ParseLayeredPacket<THeader, TMain, TSub>(byte[] payload, List<TSub> subs)
            where THeader : struct
            where TSub : struct
        {
            var headerSize = Marshal.SizeOf(typeof(THeader));
            var subsSize = Marshal.SizeOf(typeof(TSub));

            // Take copies only the header bytes; if the payload is shorter, Deserialize zero-fills
            // the missing fields.
            var headerResult = Deserialize<THeader>(payload.Take(headerSize).ToArray());

            // The value _GetCount returns for the decoded header is the requested number of items;
            // the loop below never reads more than the payload holds.
            var count = _GetCount(headerResult);
            // The subsSize > 0 guard avoids a division by zero; with it, a zero-sized item type
            // yields no items at all.
            var available = subsSize > 0 ? (payload.Length - headerSize) / subsSize : 0;

            for (var i = 0; i < count && i < available; i++)
            {
                // The offset of item i is headerSize + i * subsSize. With a 4-byte header and
                // 6-byte items, for example, item 2 spans bytes 16 to 21.
                var subItem = Deserialize<TSub>(payload.Skip(headerSize + (i * subsSize)).Take(subsSize).ToArray());
                subs.Add(subItem);
            }

            return headerResult;
        }

        /// <summary>
        ///     Obtains the CRC HEADER based on a header array (not including the SOP)
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        private static byte[] _Obtain_CRC_Header(byte[] header)
        {
            // The checksum is the 16-bit sum of all header bytes, which drops any carry beyond 16
            // bits, stored low byte first. For example, bytes 0x10, 0xF0 and 0x05 sum to 0x0105
            // and give 0x05, 0x01.
            var crc_header = new byte[2];
            ushort sum = 0;
            for (var i = 0; i < header.Length; i++)
            {
                // The ushort cast keeps the sum in 16 bits as it grows, so a long header cannot
                // overflow it.
                sum = (ushort) (sum + header[i]);
            }

            crc_header[0] = (byte) sum;
            crc_header[1] = (byte) (sum >> 8);
            return crc_header;
        }

        /// <summary>
        /// Obtains an array of specified length filled with increasing values starting at 42
        /// </summary>
        /// <param name="num_bytes"></param>
        /// <returns></returns>
        private static byte[] _Obtain_padding_bytes(int num_bytes)
        {
            // The byte values run 42, 43, 44 and so on, so padding of 11 bytes holds 42 through
            // 52. Byte casting wraps them after 255, which cannot happen for the 1 to 15 bytes
            // ToArray asks for.
            var padding_array = new byte[num_bytes];
            for (var i = 0; i < num_bytes; i++)
            {
                padding_array[i] = (byte) (i + 42);
            }

            return padding_array;
        }

        /// <summary>
        /// Builds a complete frame: start marker, two-byte checksum of the serialized header,
        /// header, payload (padded and encrypted when a crypto helper is given), end marker. The
        /// packet's header is copied and changed locally, so the packet object keeps its original
        /// length and padding values.
        /// </summary>
        public static byte[] ToArray(IStratusPacket packetObject, StratusCryptoHelper stratusCryptoHelper)
        {
            var buffer = new List<byte>();
            // This must run first, because the header's length field is computed from the unpadded
            // payload size.
            var payloadBytes = Serialize(packetObject);

            var headerLength = Marshal.SizeOf(typeof(Header));
            var payloadLength = payloadBytes.Length;

            // Header is unboxed here into a local copy, and the length and padding are written to
            // that copy.
            var header = (Header) packetObject.GetHeader();
            // The stored length is header plus unpadded payload; the padding count goes in its own
            // field, so the receiver can strip it after decrypting.
            header.SetPacketLength(headerLength + payloadLength);

            // Encryption works on whole 16-byte blocks, so the payload is padded up to a multiple
            // of 16 first; without a helper no padding is added and payload_padding keeps the
            // packet's value.
            if (stratusCryptoHelper != null)
            {
                // The low four bits hold the remainder modulo 16. When it is zero the payload is
                // already aligned and no padding is added.
                if ((payloadLength & 0xF) != 0)
                {
                    // For example, a 37-byte payload has remainder 5, so 16 - 5 = 11 padding bytes
                    // make 48 bytes.
                    header.payload_padding = (byte) (0x10 - (payloadLength & 0xF));

                    var newPayloadBytes = new byte[payloadLength + header.payload_padding];
                    Buffer.BlockCopy(payloadBytes, 0, newPayloadBytes, 0, payloadLength);
                    // The padding bytes go after the real payload, and the count written into the
                    // header above tells the receiver how many to drop.
                    Buffer.BlockCopy(_Obtain_padding_bytes((int) header.payload_padding), 0, newPayloadBytes,
                        payloadLength,
                        header.payload_padding);
                    payloadBytes = newPayloadBytes;
                }

                // The encrypted bytes replace the payload; the header itself is never encrypted,
                // so a receiver can read lengths and type before decrypting.
                payloadBytes = stratusCryptoHelper.Encrypt(payloadBytes);
            }

            // The header is serialized only after payload_padding is set, so the frame and its
            // checksum carry the final padding count.
            var headerArray = Serialize<Header>(header);
            // The checksum covers only the header bytes; the start marker and the payload are not
            // part of it.
            var crc_header = _Obtain_CRC_Header(headerArray);
            buffer.AddRange(StartOfPacket);
            buffer.AddRange(crc_header);
            buffer.AddRange(headerArray);
            buffer.AddRange(payloadBytes);
            buffer.AddRange(EndOfPacket);
            return buffer.ToArray();
        }

        /// <summary>
        /// Concatenates a marshalled descriptor with each item marshalled in turn, with no
        /// separators and no count added; any item count has to be inside the descriptor already. A
        /// null item array gives just the descriptor bytes.
        /// </summary>
        private static byte[] _SerializeLayered<T, S>(T descriptor, S[] items)
            where T : struct
            where S : struct
        {
            var buffer = new List<byte>();

            buffer.AddRange(Serialize<T>(descriptor));
            // Several callers pass a list through ?.ToArray(), so a missing list reaches this
            // method as null and only the header is written.
            if (items != null)
            {
                foreach (var item in items)
                {
                    buffer.AddRange(Serialize<S>(item));
                }
            }


            return buffer.ToArray();
        }

        /// <summary>
        /// Writes the DataHeader followed by the raw sample bytes, mirroring how _Parse splits a
        /// Data payload at the DataHeader size.
        /// </summary>
        private static byte[] _SerializeData(DataHeader header, byte[] data_array)
        {
            var buffer = new List<byte>();

            buffer.AddRange(Serialize<DataHeader>(header));
            buffer.AddRange(data_array);

            return buffer.ToArray();
        }

        /// <summary>
        /// Turns a packet's payload object into its unpadded, unencrypted wire bytes by switching
        /// on the packet type. List payloads go through _SerializeLayered, raw-byte payloads append
        /// their array after the header, and the rest are marshalled as one struct. A packet type
        /// with no case returns null.
        /// </summary>
        public static byte[] Serialize(IStratusPacket packet)
        {
            byte[] payloadBytes = null;
            switch (packet.GetPacketType())
            {
                case (ushort)StratusPacketTypes.Data:
                {
                    // The payload is cast straight to the expected type, so a payload object of
                    // another type throws InvalidCastException.
                    var data = (Data) packet.GetPayload();
                    payloadBytes = _SerializeData(data.header, data.data_array);
                }
                    break;

                case (ushort)StratusPacketTypes.AmplifierSetupResponse:
                {
                    var amplifier_setup = (AmplifierSetupResponse) packet.GetPayload();
                    // The inputs list is converted without a null check, unlike the cases that use
                    // ?.ToArray(), so this payload must carry a list.
                    payloadBytes = _SerializeLayered(amplifier_setup.header, amplifier_setup.inputs.ToArray());
                }
                    break;

                case (ushort)StratusPacketTypes.AmplifierSetup:
                {
                    var amplifier_setup = (AmplifierSetup) packet.GetPayload();
                    payloadBytes = _SerializeLayered(amplifier_setup.header, amplifier_setup.inputs?.ToArray());
                }
                    break;

                case (ushort)StratusPacketTypes.DataSegmentInfo:
                {
                    var datasegment_info_payload = (DataSegmentInfo) packet.GetPayload();
                    payloadBytes = _SerializeLayered(datasegment_info_payload.header,
                        datasegment_info_payload.segments?.ToArray());
                }
                    break;
                   
                case (ushort)StratusPacketTypes.InterfaceSetup:
                {
                    var intervals = (InterfaceSetup) packet.GetPayload();
                    payloadBytes = _SerializeLayered(intervals.header, intervals.interfaces.ToArray());
                }
                    break;
                    
               case (ushort)StratusPacketTypes.ReceiveSerial:
                {
                    var intervals = (ReceiveSerialData) packet.GetPayload();
                    // Each element of data_array is a byte that marshals to one byte, so this call
                    // writes the header followed by the array unchanged; a null array gives only
                    // the header.
                    payloadBytes = _SerializeLayered(intervals.header, intervals.data_array);
                }
                    break;
                    
                case (ushort)StratusPacketTypes.SendSerialData:
                {
                    var intervals = (SendSerialData) packet.GetPayload();
                    payloadBytes = _SerializeLayered(intervals.header, intervals.data_array);
                }
                    break;
                    

                case (ushort)StratusPacketTypes.DaisyChain:
                {
                    var modules = (DaisyChain) packet.GetPayload();
                    payloadBytes = _SerializeLayered(modules.header, modules.modules?.ToArray());
                }
                    break;

                case (ushort)StratusPacketTypes.AvailableWifiNetworks:
                {
                    var networks = (AvailableWifiNetworks) packet.GetPayload();
                    payloadBytes = _SerializeLayered(networks.header, networks.networks?.ToArray());
                }
                    break;

                case (ushort)StratusPacketTypes.DataRequest:
                {
                    var datarequest = (DataRequest) packet.GetPayload();
                    payloadBytes = _SerializeLayered(datarequest.header, datarequest.intervals?.ToArray());
                }
                    break;

                case (ushort)StratusPacketTypes.ExamInfo:
                {
                    // Convert.ChangeType returns a value that is already of the target type as is,
                    // so for a correct payload this works as a plain cast.
                    var my_message = (ExamInfo) Convert.ChangeType(packet.GetPayload(), typeof (ExamInfo));
                    payloadBytes = Serialize<ExamInfo>(my_message);
                }
                break;

                case (ushort)StratusPacketTypes.RecordingCommand:
                {
                    var recordingCommand =
                        (RecordingCommand) Convert.ChangeType(packet.GetPayload(), typeof (RecordingCommand));
                    payloadBytes = Serialize<RecordingCommand>(recordingCommand);
                }
                break;

                case (ushort)StratusPacketTypes.EndOfRecording:
                {
                    var endOfRecording = (EndOfRecording) Convert.ChangeType(packet.GetPayload(),
                        typeof(EndOfRecording));
                    payloadBytes = Serialize<EndOfRecording>(endOfRecording);
                }
                    break;

                case (ushort)StratusPacketTypes.AmplifierConfiguration:
                {
                    var ampliferConfiguration = (AmplifierConfiguration) Convert.ChangeType(packet.GetPayload(),
                        typeof (AmplifierConfiguration));
                    payloadBytes = Serialize<AmplifierConfiguration>(ampliferConfiguration);
                }
                break;

                case (ushort)StratusPacketTypes.ImpedanceConfiguration:
                {
                    var z_config = (ImpedanceConfiguration) Convert.ChangeType(packet.GetPayload(),
                        typeof (ImpedanceConfiguration));
                    payloadBytes = Serialize<ImpedanceConfiguration>(z_config);
                }
                break;

                case (ushort)StratusPacketTypes.Deblock:
                {
                    var deblock = (Deblock) Convert.ChangeType(packet.GetPayload(), typeof (Deblock));
                    payloadBytes = Serialize<Deblock>(deblock);
                }
                break;

                case (ushort)StratusPacketTypes.Calibration:
                {
                    var calibration = (Calibration) Convert.ChangeType(packet.GetPayload(), typeof (Calibration));
                    payloadBytes = Serialize<Calibration>(calibration);
                }
                break;

                case (ushort)StratusPacketTypes.ImpedanceThreshold:
                {
                    var z_thresh = (ImpedanceThreshold) Convert.ChangeType(packet.GetPayload(),
                        typeof (ImpedanceThreshold));
                    payloadBytes = Serialize<ImpedanceThreshold>(z_thresh);
                }
                break;

                case (ushort)StratusPacketTypes.ImpedanceLedState:
                {
                    var impedanceLedState = (ImpedanceLedState) packet.GetPayload();
                    payloadBytes = _SerializeLayered(impedanceLedState.header, impedanceLedState.infos?.ToArray());
                }
                    break;

                case (ushort)StratusPacketTypes.ParameterInfo:
                {
                    var my_message = (ParameterInfo) packet.GetPayload();
                    payloadBytes = Serialize<ParameterInfo>(my_message);
                }
                break;
                    
                case (ushort)StratusPacketTypes.OSTime:
                {
                    var osTimeRequest = (OSTime) Convert.ChangeType(packet.GetPayload(), typeof (OSTime));
                    payloadBytes = Serialize<OSTime>(osTimeRequest);
                }
                break;
                    
                case (ushort)StratusPacketTypes.ApplySoftwareUpdate:
                {
                    var cmd = (ApplySoftwareUpdateCommand) Convert.ChangeType(packet.GetPayload(), typeof (ApplySoftwareUpdateCommand));
                    payloadBytes = Serialize<ApplySoftwareUpdateCommand>(cmd);
                }
                break;
                    
                case (ushort)StratusPacketTypes.DeleteSoftwareUpdateFile:
                {
                    var cmd = (DeleteSoftwareUpdateFileCommand) Convert.ChangeType(packet.GetPayload(), typeof (DeleteSoftwareUpdateFileCommand));
                    payloadBytes = Serialize<DeleteSoftwareUpdateFileCommand>(cmd);
                }
                break;

                case (ushort)StratusPacketTypes.ExamInfoRequest:
                {
                    var examInfoRequest = (ExamInfoRequest) Convert.ChangeType(packet.GetPayload(),
                        typeof (ExamInfoRequest));
                    payloadBytes = Serialize<ExamInfoRequest>(examInfoRequest);
                }
                break;

                case (ushort)StratusPacketTypes.AmplifierSetupRequest:
                {
                    var amplifierSetupRequest = (AmplifierSetupRequest) Convert.ChangeType(packet.GetPayload(),
                        typeof (AmplifierSetupRequest));
                    payloadBytes = Serialize<AmplifierSetupRequest>(amplifierSetupRequest);
                }
                break;

                case (ushort)StratusPacketTypes.Ping:
                {
                    var ping = (Ping) Convert.ChangeType(packet.GetPayload(), typeof (Ping));
                    payloadBytes = Serialize<Ping>(ping);
                }
                break;

                case (ushort)StratusPacketTypes.AmplifierConfigurationRequest:
                {
                    var ampliferConfigurationRequest = (AmplifierConfigurationRequest) Convert.ChangeType(
                        packet.GetPayload(), typeof (AmplifierConfigurationRequest));
                    payloadBytes = Serialize<AmplifierConfigurationRequest>(ampliferConfigurationRequest);
                }
                break;

                case (ushort)StratusPacketTypes.DaisyChainRequest:
                {
                    var daisyChainRequest = (DaisyChainRequest) Convert.ChangeType(packet.GetPayload(),
                        typeof (DaisyChainRequest));
                    payloadBytes = Serialize<DaisyChainRequest>(daisyChainRequest);
                }
                break;

                case (ushort)StratusPacketTypes.DataSegmentRequest:
                {
                    var dataSegmentRequest = (DataSegmentRequest) Convert.ChangeType(packet.GetPayload(),
                        typeof (DataSegmentRequest));
                    payloadBytes = Serialize<DataSegmentRequest>(dataSegmentRequest);
                }
                break;

                case (ushort)StratusPacketTypes.ParameterInfoRequest:
                {
                    var my_message = (ParameterInfoRequest) Convert.ChangeType(
                        packet.GetPayload(), typeof(ParameterInfoRequest));
                    payloadBytes = Serialize<ParameterInfoRequest>(my_message);
                }
                break;
                    
                case (ushort)StratusPacketTypes.OSTimeRequest:
                {
                    var osTimeRequest = (OSTimeRequest) Convert.ChangeType(packet.GetPayload(), typeof (OSTimeRequest));
                    payloadBytes = Serialize<OSTimeRequest>(osTimeRequest);
                }
                break;

                case (ushort)StratusPacketTypes.Ack:
                {
                    var ack = (Ack) Convert.ChangeType(packet.GetPayload(), typeof (Ack));
                    payloadBytes = Serialize<Ack>(ack);
                }
                break;

                case (ushort)StratusPacketTypes.Nack:
                {
                    var ack = (Nack) Convert.ChangeType(packet.GetPayload(), typeof (Nack));
                    payloadBytes = Serialize<Nack>(ack);
                }
                break;

                case (ushort)StratusPacketTypes.Pong:
                {
                    var pong = (Pong) Convert.ChangeType(packet.GetPayload(), typeof (Pong));
                    payloadBytes = Serialize<Pong>(pong);
                }
                break;

                case (ushort)StratusPacketTypes.AmplifierStatus:
                {
                    var amplifierStatus = (AmplifierStatus) Convert.ChangeType(packet.GetPayload(),
                        typeof (AmplifierStatus));
                    payloadBytes = Serialize<AmplifierStatus>(amplifierStatus);
                }
                break;

                case (ushort)StratusPacketTypes.Event:
                {
                    var my_event = (Event) Convert.ChangeType(packet.GetPayload(), typeof (Event));
                    payloadBytes = Serialize<Event>(my_event);
                }
                break;

                case (ushort)StratusPacketTypes.RemoveData:
                {
                    var removeData = (RemoveData) Convert.ChangeType(packet.GetPayload(), typeof (RemoveData));
                    payloadBytes = Serialize<RemoveData>(removeData);
                }
                break;

                case (ushort)StratusPacketTypes.SerialConfiguration:
                {
                    var serialInterfaceConfiguration = (SerialInterfaceConfiguration) Convert.ChangeType(
                        packet.GetPayload(), typeof (SerialInterfaceConfiguration));
                    payloadBytes = Serialize<SerialInterfaceConfiguration>(serialInterfaceConfiguration);
                }
                break;

                case (ushort)StratusPacketTypes.TriggerOutputConfiguration:
                {
                    var triggerOutput = (TriggerOutputConfiguration) Convert.ChangeType(packet.GetPayload(),
                        typeof (TriggerOutputConfiguration));
                    payloadBytes = Serialize<TriggerOutputConfiguration>(triggerOutput);
                }
                break;

                case (ushort)StratusPacketTypes.AuthenticationKey:
                {
                    var authKey = (AuthenticationKey) Convert.ChangeType(packet.GetPayload(),
                        typeof (AuthenticationKey));
                    payloadBytes = Serialize<AuthenticationKey>(authKey);
                }
                break;

                case (ushort)StratusPacketTypes.InterfaceSetupRequest:
                {
                    var interfaceSetup = (InterfaceSetupRequest) Convert.ChangeType(packet.GetPayload(),
                        typeof (InterfaceSetupRequest));
                    payloadBytes = Serialize<InterfaceSetupRequest>(interfaceSetup);
                }
                break;

                case (ushort)StratusPacketTypes.AmplifierStatusRequest:
                {
                    var amplifierStatusRequest = (AmplifierStatusRequest) Convert.ChangeType(packet.GetPayload(),
                        typeof (AmplifierStatusRequest));
                    payloadBytes = Serialize<AmplifierStatusRequest>(amplifierStatusRequest);
                }
                break;

                case (ushort)StratusPacketTypes.AvailableWifiNetworksRequest:
                {
                    var availableWifiNetworksRequest = (AvailableWifiNetworksRequest) Convert.ChangeType(
                        packet.GetPayload(), typeof (AvailableWifiNetworksRequest));
                    payloadBytes = Serialize<AvailableWifiNetworksRequest>(availableWifiNetworksRequest);
                }
                break;

                case (ushort)StratusPacketTypes.WifiConnect:
                {
                    var wifiConnect = (WifiConnect) Convert.ChangeType(packet.GetPayload(), typeof (WifiConnect));
                    payloadBytes = Serialize<WifiConnect>(wifiConnect);
                }
                break;
                    
                case (ushort)StratusPacketTypes.WifiForget: {
                    var wifiForget = (WifiForget) Convert.ChangeType (packet.GetPayload (), typeof (WifiForget));
                    payloadBytes = Serialize<WifiForget> (wifiForget);
                }
                break;


                case (ushort)StratusPacketTypes.NetworkStatusResponse:
                {
                    var networkStatusInfo = (NetworkStatusInfo) packet.GetPayload();
                    payloadBytes = _SerializeLayered(networkStatusInfo.header, networkStatusInfo.network_infos?.ToArray());
                }
                    break;

                case (ushort)StratusPacketTypes.NetworkStatusRequest:
                {
                    var networkStatusRequest = (NetworkStatusRequest) Convert.ChangeType(packet.GetPayload(),
                        typeof (NetworkStatusRequest));
                    payloadBytes = Serialize<NetworkStatusRequest>(networkStatusRequest);
                }
                break;

                case (ushort)StratusPacketTypes.HOST_INFO:
                {
                    var availableNetworks = (HostInfo) Convert.ChangeType(packet.GetPayload(), typeof (HostInfo));
                    payloadBytes = Serialize<HostInfo>(availableNetworks);
                }
                break;
                    
                case (ushort)StratusPacketTypes.HostInfoRequest:
                {
                    var blinkRequest = (HostInfoRequest) Convert.ChangeType(packet.GetPayload(), typeof (HostInfoRequest));
                    payloadBytes = Serialize<HostInfoRequest>(blinkRequest);
                }
                break;

                case (ushort)StratusPacketTypes.AmplifierVersionRequest:
                {
                    var amplifierVersionInfoRequest = (AmplifierVersionInfoRequest) Convert.ChangeType(packet.GetPayload(),
                        typeof (AmplifierVersionInfoRequest));
                    payloadBytes = Serialize<AmplifierVersionInfoRequest>(amplifierVersionInfoRequest);
                }
                break;

                case (ushort)StratusPacketTypes.AmplifierVersionInfoResponse:
                {
                    var amplifierVersionInfo = (AmplifierVersionInfo) Convert.ChangeType(packet.GetPayload(),
                        typeof (AmplifierVersionInfo));
                    payloadBytes = Serialize<AmplifierVersionInfo>(amplifierVersionInfo);
                }
                break;

                case (ushort)StratusPacketTypes.FileListRequest:
                {
                    var fileListRequest = (FileListRequest) Convert.ChangeType(packet.GetPayload(),
                        typeof (FileListRequest));
                    payloadBytes = Serialize<FileListRequest>(fileListRequest);
                }
                break;
                    
                case (ushort)StratusPacketTypes.FILE_LIST_INFO:
                {
                    var fileListInfo = (FileListInfo) packet.GetPayload();
                    payloadBytes = _SerializeLayered(fileListInfo.header, fileListInfo.fileListInfos?.ToArray());
                }
                    break;

                case (ushort)StratusPacketTypes.FileTransferRequest:
                {
                    var fileTransferRequest = (FileTransferRequest) Convert.ChangeType(packet.GetPayload(),
                        typeof (FileTransferRequest));
                    payloadBytes = Serialize<FileTransferRequest>(fileTransferRequest);
                }
                break;
                    
                case (ushort)StratusPacketTypes.FileTransferData:
                {
                    var fileTransferData = (FileTransferData) packet.GetPayload();
                    var buffer = new List<byte>();
                    // Same layout that _Parse reads for this type: header struct, then the file
                    // bytes, with no length prefix; file_data must not be null.
                    buffer.AddRange(Serialize<FileTransferDataHeader>(fileTransferData.header));
                    buffer.AddRange(fileTransferData.file_data);
                    payloadBytes = buffer.ToArray();
                }
                break;
                case (ushort)StratusPacketTypes.MissingDataPacket:
                {
                    var missingData = (MissingData) Convert.ChangeType(packet.GetPayload(),
                        typeof (MissingData));
                    payloadBytes = Serialize<MissingData>(missingData);
                }
                break;
                    
                case (ushort)StratusPacketTypes.FormatSDcard:
                {
                    var formatSd = (FormatSDcard) Convert.ChangeType(packet.GetPayload(),
                        typeof (FormatSDcard));
                    payloadBytes = Serialize<FormatSDcard>(formatSd);
                }
                break;
                    
                case (ushort)StratusPacketTypes.Reboot:
                {
                    var reboot = (Reboot) Convert.ChangeType(packet.GetPayload(),
                        typeof (Reboot));
                    payloadBytes = Serialize<Reboot>(reboot);
                }
                break;
            }

            // Null here means the packet type had no case above.
            return payloadBytes;
        }

        /// <summary>
        /// Marshals a struct to its unmanaged layout and returns a copy of those bytes; the size
        /// comes from T, so the object passed in should be of type T. The unmanaged block is
        /// allocated here and freed here.
        /// </summary>
        public static byte[] Serialize<T>(Object structure) where T : struct
        {
            var size = Marshal.SizeOf(typeof (T));
            var pointer = Marshal.AllocHGlobal(size);
            // Passing false means no earlier contents of the new block are released, which suits a
            // freshly allocated block.
            Marshal.StructureToPtr(structure, pointer, false);
            var myBuffer = new byte[size];
            Marshal.Copy(pointer, myBuffer, 0, size);
            Marshal.FreeHGlobal(pointer);
            return myBuffer;
        }

        /// <summary>
        /// Marshals the start of buffer into a T; extra bytes past the struct size are ignored.
        /// </summary>
        public static T Deserialize<T>(byte[] buffer) where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            // A short buffer is copied into a zeroed array of the full struct size, so missing
            // trailing fields come out as zero instead of being read from memory past the copy. A
            // 3-byte buffer for an 8-byte struct, for example, leaves bytes 3 to 7 zero.
            if (buffer.Length < size)
            {
                var padded = new byte[size];
                Buffer.BlockCopy(buffer, 0, padded, 0, buffer.Length);
                buffer = padded;
            }
            // The block holds the whole buffer, which after the step above is never smaller than
            // the struct, so PtrToStructure reads only copied bytes.
            var ptr = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, ptr, buffer.Length);
            var obj = Marshal.PtrToStructure<T>(ptr);
            Marshal.FreeHGlobal(ptr);
            return obj;
        }

        /// <summary>
        /// Reads a T from a slice of buffer without copying the slice out first. A slice shorter
        /// than the struct is zero-filled at the end; a longer one is read only up to the struct
        /// size.
        /// </summary>
        public static T Deserialize<T>(byte[] buffer, int offset, int length) where T : struct
        {
            // The block is at least as large as both the slice and the struct, so both copies
            // below and the struct read stay inside it.
            var size = Math.Max(length, Marshal.SizeOf(typeof(T)));
            var ptr = Marshal.AllocHGlobal(size);
            // Unmanaged memory from AllocHGlobal is not zeroed, so a zero array is copied in
            // first; without it, a short slice would leave random bytes in the trailing fields.
            Marshal.Copy(new byte[size], 0, ptr, size);
            // Only length bytes from offset are copied; for example, with a 6-byte slice and a
            // 10-byte struct, bytes 6 to 9 stay zero.
            Marshal.Copy(buffer, offset, ptr, length);
            var obj = Marshal.PtrToStructure<T>(ptr);
            Marshal.FreeHGlobal(ptr);
            return obj;
        }


        /// <summary>
        /// True when the four bytes from index on equal the start marker; the caller must make sure
        /// index + 3 is inside the list, or the indexer throws.
        /// </summary>
        internal static bool IsStartOfPacket(List<byte> buffer, int index)
        {
            return (buffer[index] == StartOfPacket[0]) && (buffer[index + 1] == StartOfPacket[1]) &&
                   (buffer[index + 2] == StartOfPacket[2]) && (buffer[index + 3] == StartOfPacket[3]);
        }

        internal static bool IsStartOfPacket(byte[] buffer, int index)
        {
            return (buffer[index] == StartOfPacket[0]) && (buffer[index + 1] == StartOfPacket[1]) &&
                   (buffer[index + 2] == StartOfPacket[2]) && (buffer[index + 3] == StartOfPacket[3]);
        }

        /// <summary>
        /// Works out the full frame size from the header bytes that follow a start marker at
        /// indexOfSOP, so a reader knows how many bytes to wait for. Positions 8, 9, 11 and 12 fall
        /// 2, 3, 5 and 6 bytes into the header, because the header starts 6 bytes after the marker;
        /// the list must hold at least indexOfSOP + 13 bytes.
        /// </summary>
        internal static int GetTotalPacketLength(List<byte> buffer, int indexOfSOP)
        {

            int packet_length_0 = buffer[indexOfSOP + 8];
            int packet_length_1 = buffer[indexOfSOP + 9];
            byte packet_length_2 = buffer[indexOfSOP + 11];
            byte padding_length = buffer[indexOfSOP + 12];
            // A 24-bit little-endian value built from bytes 8, 9 and 11; byte 10 is not used. For
            // example, 0x20, 0x01 and 0x00 give 0x0120 = 288.
            int packet_length = (packet_length_2 << 16) + (packet_length_1 << 8) + packet_length_0;
            // The total adds marker, checksum, the length value, the padding count and the end
            // marker. With 288 and padding 11, that is 4 + 2 + 288 + 11 + 4 = 309 bytes.
            return StartOfPacket.Length + 2 + packet_length + padding_length + EndOfPacket.Length;
        }

        /// <summary>
        /// Array version of the calculation above, reading the same positions and giving the same
        /// result; the array must also hold at least indexOfSOP + 13 bytes.
        /// </summary>
        internal static int GetTotalPacketLength(byte[] buffer, int indexOfSOP)
        {

            int packet_length_0 = buffer[indexOfSOP + 8];
            int packet_length_1 = buffer[indexOfSOP + 9];
            byte packet_length_2 = buffer[indexOfSOP + 11];
            byte padding_length = buffer[indexOfSOP + 12];
            int packet_length = (packet_length_2 << 16) + (packet_length_1 << 8) + packet_length_0;
            return StartOfPacket.Length + 2 + packet_length + padding_length + EndOfPacket.Length;
        }


        /// <summary>
        /// Formats up to maxBytes bytes from start as lowercase two-digit hex, each followed by one
        /// space, so a trailing space is always present when any byte is written.
        /// </summary>
        internal static string GetHexString(List<byte> buffer, int start, int maxBytes)
        {
            // A start past the end gives a negative count, which is clamped to zero and yields an
            // empty string.
            int count = buffer.Count - start;
            if (count < 0)
            {
                count = 0;
            }

            // For example, a 10-byte list with start 7 and maxBytes 16 gives count 3 and the
            // string "xx yy zz " for those three bytes.
            if (count > maxBytes) {
                count = maxBytes;
            }

            int end = start + count;
            if (end > buffer.Count) {
                end = buffer.Count;
            }

            // Three characters per byte (two hex digits and a space), so the initial capacity
            // already fits the full result.
            StringBuilder stringBuilder = new StringBuilder(count * 3);
            for (int i = start; i < end; i++)
            {
                stringBuilder.AppendFormat("{0:x2} ", buffer[i]);
            }

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Array version of the formatter above, with the same clamping and the same output format.
        /// </summary>
        internal static string GetHexString(byte[] buffer, int start, int maxBytes) {
            int count = buffer.Length - start;
            if (count < 0)
            {
                count = 0;
            }

            if (count > maxBytes) {
                count = maxBytes;
            }

            int end = start + count;
            if (end > buffer.Length) {
                end = buffer.Length;
            }

            var stringBuilder = new StringBuilder(count * 3);
            for (int i = start; i < end; i++)
            {
                stringBuilder.AppendFormat("{0:x2} ", buffer[i]);
            }

            return stringBuilder.ToString();
        }
    }
}
