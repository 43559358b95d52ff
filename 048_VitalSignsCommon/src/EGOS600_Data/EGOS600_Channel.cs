/*
 * Holds the state of one EGOS600 NIRS channel and turns device bytes into SpiNumericData records
 * that carry SPI parameter status words. The constructor builds one record per EGOS600_ChannelData
 * entry, each tagged with a per-channel data code. SetProbeStatus, SetMeasurements and
 * SetAlarmStatus first update ProbeStatus or AlarmStatus and then call _SetParameterStatus, which
 * derives each record's status word from those two fields. Values are kept twice, as doubles in
 * SpiData and as floats in m_measuredValues, and each path that changes a value writes both.
 */
using System;
using VitalSignsCommon;

namespace EGOS600_Data
{
    public class EGOS600_Channel
    {
        public byte ProbeStatus = 0;
        public EGOS600_AlarmStatus AlarmStatus = EGOS600_AlarmStatus.Normal;
        public float[] m_measuredValues = new float[(int)EGOS600_ChannelData.Count];
        public SpiNumericData[] SpiData { get; set; } = new SpiNumericData[(int)EGOS600_ChannelData.Count];
        public EGOS600_Channel(VitalSignsDeviceSlot deviceSlot, int channel)
        {
            // Each code is its series' channel-1 code plus the channel index, so channel 2 uses
            // cNI1 + 2. This relies on the enum listing each series' channel codes consecutively.
            SpiDataCode oxDataCode     = (SpiDataCode)((int)SpiDataCode.cNI1 + channel);
            SpiDataCode sumSqSigCode   = (SpiDataCode)((int)SpiDataCode.OXYSIGL1 + channel);
            SpiDataCode ambientLightCode=(SpiDataCode)((int)SpiDataCode.RGPH1     + channel);
            SpiDataCode cmmonModeSignalCode = (SpiDataCode)((int)SpiDataCode.CMSIGL1    + channel);
            SpiDataCode groinLevelCode = (SpiDataCode)((int)SpiDataCode.GRL1   + channel);
            // Any index other than NIRS, STATUS, AMBIENT_LIGHT and COM_MODE_SIG gets the
            // groin-level code. Units are percent for NIRS, dimensionless for STATUS and I16 for
            // every other entry.
            for (int i = 0; i < (int)EGOS600_ChannelData.Count; i++)
            {
                SpiData[i] = new SpiNumericData
                {
                    DeviceSlot=deviceSlot, 
                    DeviceType=VitalSignsDeviceType.EGOS600,
                    DataType = (i == (int)EGOS600_ChannelData.NIRS) ? oxDataCode : 
                                (i == (int)EGOS600_ChannelData.STATUS)? sumSqSigCode :
                                (i == (int)EGOS600_ChannelData.AMBIENT_LIGHT) ? ambientLightCode : 
                                (i == (int)EGOS600_ChannelData.COM_MODE_SIG) ? cmmonModeSignalCode : groinLevelCode,
                    UnitType = (i == (int)EGOS600_ChannelData.NIRS) ? SpiUnitCode.percent :
                                (i == (int)EGOS600_ChannelData.STATUS) ? SpiUnitCode.dimless : SpiUnitCode.I16
                };
            }
        }

        /// <summary>
        /// When invalidateMeasuments is false only the byte is stored, and the new status reaches
        /// the status words at the next SetMeasurements or SetAlarmStatus call.
        /// </summary>
        public void SetProbeStatus(byte probeStatus, bool invalidateMeasuments, DateTime timeStamp)
        {
            ProbeStatus = probeStatus;
            if (invalidateMeasuments) // to allow to skipping of clearing per EGOS600 spec
            {
                for (int i = 0; i < (int)EGOS600_ChannelData.Count; i++)
                {
                    SpiData[i].TimeStamp = timeStamp;
                    SpiData[i].Value = double.NaN;
                    _SetParameterStatus(i);
                    m_measuredValues[i] = float.NaN;
                }
            }
        }

        public void SetMeasurements(byte[] buffer, int idx, DateTime timeStamp)
        {
            // Resetting to Normal before the loop clears the alarm-limit bit that an earlier alarm
            // message left in the status words.
            AlarmStatus = EGOS600_AlarmStatus.Normal;
            for (int i = 0; i < (int)EGOS600_ChannelData.Count; i++)
            {
                float val;
                // Values arrive most-significant byte first, so the bytes are reversed before
                // BitConverter reads them on a little-endian host. The sentinel test reads the
                // unreversed bytes, which give the same number because all four sentinel bytes are
                // equal.
                var fourBytes = GetFourBytesReversed(buffer, idx);
                if (BitConverter.ToUInt32(buffer, idx) == 0x55555555)
                {
                    val = float.NaN; // the data is not valid when we have the 0x55555555 "flag". 
                }
                else
                {
                    val = BitConverter.ToSingle(fourBytes, 0);
                }
                                
                SpiData[i].TimeStamp = timeStamp;
                SpiData[i].Value = val;
                _SetParameterStatus(i);
                m_measuredValues[i] = val;
                // Each entry takes 4 bytes, so one call consumes Count * 4 bytes starting at idx.
                idx += 4;
            }
        }

        /// <summary>
        /// Any alarm report, including Normal, blanks every value to NaN while the status words
        /// take on the new alarm state.
        /// </summary>
        public void SetAlarmStatus(EGOS600_AlarmStatus alarmStatus, DateTime timeStamp)
        {
            AlarmStatus = alarmStatus;
            for (int i = 0; i < (int)EGOS600_ChannelData.Count; i++)
            {
                SpiData[i].TimeStamp = timeStamp;
                SpiData[i].Value = double.NaN;
                _SetParameterStatus(i);
                m_measuredValues[i] = float.NaN;
            }
        }

        /// <summary>
        /// Copies buffer[idx..idx+3] in reverse order. For example, 3F 80 00 00 becomes 00 00 80
        /// 3F, which BitConverter.ToSingle reads as 1.0 on a little-endian host. Throws if fewer
        /// than four bytes remain after idx.
        /// </summary>
        public static byte[] GetFourBytesReversed(byte[] buffer, int idx)
        {
            byte[] fourBytes = new byte[4];
            int j = fourBytes.Length - 1;
            for (int i = 0; i < fourBytes.Length; i++)
            {

                fourBytes[j--] = buffer[idx++];
            }
            return fourBytes;
        }

        /// <summary>
        /// Builds the status word from ProbeStatus and AlarmStatus, so callers must update those
        /// fields first. Probe 0x13 (high nibble 1, low nibble 3) is neither overrange nor invalid
        /// and gives 0xA100. Probe 0x11 is invalid and adds bits 0 and 6, giving 0xA141. Probe 0x30
        /// has high nibble 3, so it is overrange and sets bits 1, 6, 7 and 12, giving 0xB1C2. A
        /// non-Normal alarm adds bit 4 in every case.
        /// </summary>
        private void _SetParameterStatus(int chIdx)
        {
            bool alarmLimitCondition = AlarmStatus != EGOS600_AlarmStatus.Normal;
            byte card1 = (byte)((ProbeStatus & 0x0f) >> 0);
            byte card2 = (byte)((ProbeStatus & 0xf0) >> 4);
            // Only high-nibble values 1 and 2 count as in range. Invalid is checked only when in
            // range, so the two flags never both hold.
            bool IsOverrange = !(card2 == 1 || card2 == 2);
            bool IsInvalid = !IsOverrange && (card1 <= 1);
            ushort overrange       = (ushort)(IsOverrange ? 1 << 1 : IsInvalid ? 1 : 0);
            ushort alarmLimitMask  = (ushort)(alarmLimitCondition ? 1 << 4 : 0); // set parameter alarm limit condition bit
            ushort invalidSignal   = (ushort)(IsOverrange ? 3 << 6 : IsInvalid ? 1 << 6 : 0); // Parameter quality: 01 = invalid signal, 11 = invalid
            ushort msmntActive     = (ushort)(1 << 8); // parameter measurement state: 1 = active
            ushort zeroError    = (ushort)(IsOverrange ? 1 << 12 : 0); // Meas. Value Failure (bit 12) 1
            ushort normalStatus    = (ushort)(1 << 13); // ModuleOperatingStatus is "Normal"
            ushort signalIntegrity = (ushort)(1 << 15); // SPI signal integrity is “normal”.
            ushort SPI_status = (ushort)(signalIntegrity | zeroError | normalStatus | msmntActive | invalidSignal | alarmLimitMask | overrange);
            var spiDataP = SpiData[chIdx];
            spiDataP.ParameterStatus = new SpiParameterStatusWord(SPI_status);
            spiDataP.ParameterFlags = new SpiNuFixedFlags(0);
        }
    }
}
