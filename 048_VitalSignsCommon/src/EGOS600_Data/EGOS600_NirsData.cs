/*
 * Parses framed EGOS600 messages and keeps the device state, equipment code, frame counter and
 * per-channel data they carry. ParseMessage verifies the checksum, reads the message-type byte and
 * dispatches on it. Standby and measuring messages refresh the equipment code, which fixes
 * ChannelCount, and then the per-channel probe status, plus values for measuring messages; alarm
 * messages set per-channel alarm states. Channel objects are created lazily and rebuilt whenever
 * the channel count changes, so ChannelData is null until a standby or measuring message arrives,
 * and earlier channel state is lost on a count change.
 */
using VitalSignsCommon;
using log4net;
using System;

namespace EGOS600_Data
{
    class EGOS600_NirsData
    {
        private static ILog _logger = LogManager.GetLogger(typeof(EGOS600_NirsData));

        public EGOS600_State                m_state;
        public byte                         m_equipmentCode;
        public uint                         m_frameCounter;

        public VitalSignsDeviceSlot DeviceSlot { get; set; }

        private EGOS600_Channel[]   _chData;

        /// <summary>
        /// Equipment code 10 maps to 4 channels, 11 to 2 and 12 to 1. Any other code yields 0 and
        /// leaves an empty channel array.
        /// </summary>
        public int                  ChannelCount {
            get
            {
                if (m_equipmentCode == 10)
                    return 4;
                if (m_equipmentCode == 11)
                    return 2;
                if (m_equipmentCode == 12)
                    return 1;
                return 0;
            }
        }

        public EGOS600_Channel[]    ChannelData
        {
            get
            {
                return _chData;
            }
        }

        /// <summary>
        /// Rebuilding replaces every channel object, so probe status, alarm state and values held
        /// in the old array are lost.
        /// </summary>
        private void _CreateChannelsIfNeeded()
        {
            if (null == _chData || _chData.Length != ChannelCount)
            {
                _chData = new EGOS600_Channel[ChannelCount];
                for (int i = 0; i < ChannelCount; i++)
                {
                    _chData[i] = new EGOS600_Channel(this.DeviceSlot, i);
                }
            }
        }

        public DateTime LastMeasurementTimeStamp { get; protected set; }

        /// <summary>
        /// Expects a complete frame as accepted by the receive buffer: three header bytes, a length
        /// byte at index 3, then that many bytes, the last being the checksum. For example, length
        /// 10 puts the message type at index 4 and the checksum at index 13, summed over indexes 4
        /// to 12.
        /// </summary>
        public EGOS600_Message ParseMessage(byte[] buffer)
        {
            byte dataLength  = buffer[3];

            // The short accumulator may wrap, but only its low byte is compared, and wrapping does
            // not change that byte.
            short sum = 0;
            int idx = 4; 
            int checkSumIdx = 4 + dataLength - 1; // check sum byte
            for ( ; idx < checkSumIdx; idx++)
            {
                sum += buffer[idx];
            }
            byte sumLow = (byte)(sum & 0xFF);
            if (buffer[checkSumIdx] != sumLow)
            {
                _logger.Warn("Bad Checksum in data received.");
                return EGOS600_Message.BadChecksum;
            }

            EGOS600_Message msgType = (EGOS600_Message)buffer[4];
            switch (msgType)
            {
                case EGOS600_Message.StandbyMessage:
                    {
                        m_equipmentCode = buffer[5];
                        // In a standby message the equipment code sits at index 5 and the probe
                        // status bytes start at index 16. Values are blanked because no
                        // measurement is carried.
                        _ReadProbeStatus(buffer, 16, true);
                        m_state = EGOS600_State.Standby;
                        break;
                    }
                case EGOS600_Message.StartingMessage:
                    {
                        m_state = EGOS600_State.Starting;
                        break;
                    }

                case EGOS600_Message.MeasuringMessage:
                    {
                        // The equipment code must be stored before _ReadMeasurmentMsg runs, since
                        // ChannelCount, the channel array and the byte layout all depend on it.
                        m_equipmentCode = buffer[9];
                        _ReadMeasurmentMsg(buffer);
                        m_state = EGOS600_State.Measuring;
                        break;
                    }
                case EGOS600_Message.AlarmMessage:
                    {
                        _ReadAlarmMsg(buffer);
                        m_state = EGOS600_State.Alarm;
                        break;
                    }
                case EGOS600_Message.StopMessage:
                    {
                        m_state = EGOS600_State.Stop;
                        break;
                    }
                // Mark messages are accepted without changing any state.
                case EGOS600_Message.MarkMessage:
                    break;
                default:
                    _logger.Warn("Unknown command byte received: " + msgType.ToString());
                    msgType = EGOS600_Message.UnknownMessage;
                    break;
            }
            return msgType;
        }

        /// <summary>
        /// Reads one probe status byte per channel at buffer[idx + ch] and stamps all channels with
        /// the same UTC time.
        /// </summary>
        private void _ReadProbeStatus(byte[] buffer, int idx, bool invalidateMeasuments)
        {
            _CreateChannelsIfNeeded();

            DateTime timeStamp = DateTime.UtcNow;
            int chCount = ChannelCount;
            for (int ch = 0; ch < chCount; ch++)
            {
                _chData[ch].SetProbeStatus(buffer[idx + ch], invalidateMeasuments, timeStamp);
            }
        }

        private void _ReadMeasurmentMsg(byte[] buffer)
        {
            _CreateChannelsIfNeeded();

            LastMeasurementTimeStamp = DateTime.UtcNow;

            // Bytes 5 to 8 hold the frame counter, most-significant byte first.
            var bytes = EGOS600_Channel.GetFourBytesReversed(buffer, 5);
            m_frameCounter = BitConverter.ToUInt32(bytes, 0);

            // Probe status is stored without blanking, so the values read next are marked with
            // this message's probe status.
            _ReadProbeStatus(buffer, 20, false);

            int chCount = ChannelCount;
            // The measurement floats follow the probe status bytes. With 4 channels they start at
            // 24, and channel 1 begins at 44. The 20-byte step must match the bytes
            // SetMeasurements consumes per channel.
            int idx = 20 + chCount; // skip probe Status text bytes;
            for (int ch = 0; ch < chCount; ch++)
            {
                _chData[ch].SetMeasurements(buffer, idx, LastMeasurementTimeStamp);
                idx += 20;// 5 Floats per channel.
            }
        }

        private void _ReadAlarmMsg(byte[] buffer)
        {
            // An alarm message arriving before any standby or measuring message is ignored,
            // because the channel count is not yet known.
            if (null == _chData)
                return;

            _CreateChannelsIfNeeded();

            DateTime timeStamp = DateTime.UtcNow;
            // Byte 6 carries channels 0 and 1 in its low and high nibbles, and byte 7 carries
            // channels 2 and 3 the same way.
            byte alarmByte = buffer[6];
            if (ChannelCount > 0)
                _chData[0].SetAlarmStatus((EGOS600_AlarmStatus)((int)alarmByte & 0x0f), timeStamp);
            if (ChannelCount > 1)
                _chData[1].SetAlarmStatus((EGOS600_AlarmStatus)(((int)alarmByte & 0xf0) >> 4), timeStamp);
            if (ChannelCount > 2)
            {
                alarmByte = buffer[7];
                _chData[2].SetAlarmStatus((EGOS600_AlarmStatus)((int)alarmByte & 0x0f), timeStamp);
                _chData[3].SetAlarmStatus((EGOS600_AlarmStatus)(((int)alarmByte & 0xf0) >> 4), timeStamp);
            }
        }

        /// <summary>
        /// True for message codes 0x21 through 0x26 inclusive.
        /// </summary>
        public static bool IsValidMessage(EGOS600_Message msgType)
        {
            return ((byte)msgType >= 0x21 && (byte)msgType <= 0x26);
        }
    }
}
