/*
 * Holds one parsed ForeSight oximeter text line, made of three channel readings and a set of alarm
 * bits, and converts each channel into an SpiNumericData record. ParseData fills the channel
 * objects and alarm code from the split columns and stamps the current UTC time. GetChannelData
 * then builds the record for one channel, choosing its data code and a status word from the
 * channel's validity and the alarm bits. The receive buffer creates a new instance for each line,
 * so nothing carries over between lines.
 */
using log4net;
using System;
using VitalSignsCommon;

namespace FSoximeter_Data
{
    class FSoximeter_CSVdata
    {
        private static ILog _logger = LogManager.GetLogger(typeof(FSoximeter_CSVdata));

        public DateTime TimeStamp { get; protected set; }
        public FSoximeter_ChannelData[] ChannelData { get; protected set; }
        public FSoximeterAlarm AlarmCodes { get; protected set; }

        public FSoximeter_CSVdata()
        {
            ChannelData = new FSoximeter_ChannelData[3];
            for(int i = 0; i < ChannelData.Length; i++ )
            {
                ChannelData[i] = new FSoximeter_ChannelData();
            }
        }

        public bool ParseData(string[] dataCols)
        {
            try
            {
                // A line must split into exactly four columns, as in 56,57,49,000.
                if (dataCols.Length != 4)
                    return false;

                TimeStamp = DateTime.UtcNow;
                for (int i = 0; i < 3; i++)
                {
                    if (!ChannelData[i].ParseData(dataCols[i]))
                    {
                        return false; // any invalid data will cause the whole message to be invalid
                    }
                }
                // An unparsable alarm column leaves alarmInt at 0, so it reads as no alarms.
                int alarmInt;
                int.TryParse(dataCols[3], out alarmInt);
                AlarmCodes = (FSoximeterAlarm)alarmInt;
            }
            catch (Exception ex)
            {
                _logger.Error("ParseData failed.", ex);
            }
            return true;
        }

        /// <summary>
        /// Indexes outside 0 to 2 return a record with only the time stamp and percent unit set.
        /// </summary>
        public SpiNumericData GetChannelData(int chIdx)
        {
            SpiNumericData spiData = new SpiNumericData();
            try
            {
                spiData.TimeStamp = TimeStamp;
                spiData.UnitType = SpiUnitCode.percent;
                if (chIdx < 0 || chIdx > 2)
                    return spiData;
                var channelData = ChannelData[chIdx];
                spiData.Value = channelData.DataValue;

                bool isOverrange = !channelData.IsValid; // no data is overrange
                bool isLimitAlarm = false;

                // Channels 0 and 1 flag a limit alarm on their own low or high bit or on the
                // shared differential bit. Channel 2 never sets one.
                switch(chIdx)
                {
                    case 0:
                        spiData.DataType = SpiDataCode.rSO2_1;
                        isLimitAlarm = AlarmCodes.HasFlag(FSoximeterAlarm.LowCh1Alarm) ||
                                       AlarmCodes.HasFlag(FSoximeterAlarm.HighCh1Alarm) ||
                                       AlarmCodes.HasFlag(FSoximeterAlarm.DifferentialAlarm);
                        break;
                    case 1:
                        spiData.DataType = SpiDataCode.rSO2_2;
                        isLimitAlarm = AlarmCodes.HasFlag(FSoximeterAlarm.LowCh2Alarm) ||
                                       AlarmCodes.HasFlag(FSoximeterAlarm.HighCh2Alarm) ||
                                       AlarmCodes.HasFlag(FSoximeterAlarm.DifferentialAlarm);
                        break;
                    case 2:
                        spiData.DataType = SpiDataCode.rSO2_3;
                        break;
                }

                // A valid reading with no alarm gives 0xA100, and a low alarm on channel 0 adds
                // bit 4 for 0xA110. An invalid reading gives 0x00C0 with no active-state bits.
                ushort status = 0;
                if (channelData.IsValid)
                {
                    status |= 0x0100; // bit 8 set - parameter measurement state is "ACTIVE"
                    status |= 0x2000; // bit 13 set - ModuleOperatingStatus is "NORMAL".
                    status |= 0x8000; // bit 15 set - SPI signal integrity is good.
                    status |= (ushort)(isOverrange ? 0x10C2 : 0); // bits 1, 6, 7, 12 set - overrange and invalid
                    status |= (ushort)(isLimitAlarm ?  0x1 << 4 : 0); // set parameter limit alarm
                }
                else
                {
                    status |= 0x00C0; // bit 6,7 set - ParameterQuality is "INVALID"
                }
                spiData.ParameterStatus = new SpiParameterStatusWord(status);
                spiData.ParameterFlags = new SpiNuFixedFlags(0);
            }
            catch { }
            return spiData;
        }
    }

    /// <summary>
    /// Data object used to collect parsed data
    /// </summary>
    public class FSoximeter_ChannelData
    {

        /// <summary>
        /// Starts at -1, which marks the channel as having no valid reading until a non-negative
        /// value is parsed.
        /// </summary>
        private int _dataValue = -1;

        /// <summary>
        /// Any integer text is accepted, including negatives. A non-numeric column returns false
        /// and keeps the previous value.
        /// </summary>
        public bool ParseData(string data)
        {
            int value;
            if (!int.TryParse(data, out value))
            {
                return false;
            }
            DataValue = value;
            return true;
        }

        /// <summary>
        /// Negative stored values read back as 0, so an invalid channel still reports a number.
        /// </summary>
        public int DataValue
        {
            get
            {
                return _dataValue < 0 ? 0 : _dataValue;
            }
            protected set
            {
                _dataValue = value;
            }
        }

        /// <summary>
        /// A parsed negative value such as -1 makes the channel invalid, just as the unset state
        /// does.
        /// </summary>
        public bool IsValid { get { return _dataValue >= 0; } }
    }

}
