using System;
using System.Globalization;
using System.Linq;
using VitalSignsCommon;

namespace NIRS_Data
{
    public class NIRS_Format1
    {
        public NIRS_Format1()
        {
            ChannelData = new NIRS_Format1_ChannelData[4];
            for (int i = 0; i < 4; i++)
                ChannelData[i] = new NIRS_Format1_ChannelData();

            TimeStamp = DateTime.UtcNow; 
        }

        /// <summary>
        /// Tries to parse NIRS data from an array of data cols.
        /// </summary>
        /// <param name="dataCols">data strings created from splitting.</param>
        /// <returns></returns>
        public bool ParseData(string[] dataCols)
        {
            // A Format1 line has exactly 51 whitespace-separated columns: 3 header fields, 4
            // channels of 11 fields, then the sensor IDs.
            if (dataCols.Length != 51)
                return false;              

            Version = dataCols[0];
            Date = dataCols[1];
            Time = dataCols[2];

            // Channel numbers are 1-based here and stored at index i-1. Parsing stops at the first
            // failing channel.
            for (int i = 1; i < 5; i++)
            {
                if (!ChannelData[i - 1].ParseData(dataCols, i))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// An index outside 0-3 returns only the timestamp and percent unit. DataType is left at
        /// its default and Value stays NaN.
        /// </summary>
        public SpiNumericData GetChannelData(int chIdx)
        {
            SpiNumericData spiChannelData = new SpiNumericData();
            try
            {
                spiChannelData.TimeStamp = TimeStamp;
                spiChannelData.UnitType = SpiUnitCode.percent;
                if (chIdx < 0 || chIdx > 3)
                {
                    return spiChannelData;
                }

                var nirsChannelData = ChannelData[chIdx];

                spiChannelData.Value = nirsChannelData.RSO2;

                ushort paramStatusWord = 0;

                if (nirsChannelData.Status.IsChannelAvailable)
                {
                    paramStatusWord |= SpiParameterStatusWord.StatusMask_ChannelOn;
                    paramStatusWord |= SpiParameterStatusWord.StatusMask_ModulePluggedIn;
                    paramStatusWord |= SpiParameterStatusWord.StatusMask_ParameterStatus;
                    // A disconnected sensor sets bit 0x1000, invalid validity (0xC0) and inop
                    // 0x02, matching SetNotPresentStatus.
                    paramStatusWord |= (ushort)(nirsChannelData.Status.IsSensorDisconnected ? (SpiParameterStatusWord.StatusMask_TransducerDisconnected | SpiParameterStatusWord.StatusMask_ValidityState | 0x02) : 0);
                    // 0x10 is alarm code 2 within the alarm bits (3-4).
                    paramStatusWord |= (ushort)(nirsChannelData.Status.IsAlarm ? 0x10 : 0);
                }
                else
                {
                    // An unavailable channel gets only the invalid flag. The module and channel
                    // bits stay clear.
                    paramStatusWord |= SpiParameterStatusWord.StatusMask_ValidityState;
                }


                spiChannelData.ParameterStatus = new SpiParameterStatusWord(paramStatusWord);

                spiChannelData.ParameterFlags = new SpiNuFixedFlags(0);

                switch (chIdx)
                {
                    case 0: spiChannelData.DataType = SpiDataCode.rSO2_1; break;
                    case 1: spiChannelData.DataType = SpiDataCode.rSO2_2; break;
                    case 2: spiChannelData.DataType = SpiDataCode.rSO2_3; break;
                    case 3: spiChannelData.DataType = SpiDataCode.rSO2_4; break;
                }
            }
            catch { }
            return spiChannelData;
        }

        public DateTime TimeStamp { get; protected set; }
        public string Version { get; protected set; }
        public string Date { get; protected set; }
        public string Time { get; protected set; }
        public NIRS_Format1_ChannelData[] ChannelData { get; protected set; }

        public override string ToString()
        {
            return Time + " " + ChannelData[0]?.ToString() + " " + ChannelData[1]?.ToString();
        }
    }

    public struct NIRS_ChannelStatus
    {
        public NIRS_ChannelStatus(int statusFlags)
        {
            StatusFlags = statusFlags;
        }
        /// <summary>
        /// Status of NIRS 
        /// </summary>
        public int StatusFlags { get; set; }

        /// <summary>
        /// Returns true when complete channel is available. This decides if the channel can be used.
        /// </summary>
        public bool IsChannelAvailable { get { return StatusFlags != 0; } }


        /// <summary>
        /// Returns true when data is valid. From Manual(NIRS-SD-001b) "S – N, U, T, P, E
        /// Status in terms of output result (signal not good, NIRS SAT outside of range of established model).If all quality check is passed, set to T. If any quality check is failed but model is available, then Status is set to S.If measurement data does not exist, set to N.If the model is not applicable,then Status is set to E.If SAT is below predefined threshold,U is set (SAT equal to or below 30%, U is set.SAT equal to or above 90%, P is set."
        /// </summary>
        public bool IsDataValid { get { return (StatusFlags & 4) > 0; } }

        /// <summary>
        /// Returns true if there is an alarm. From Manual(NIRS-SD-001b) - "A sensor is in Alarm state when
        /// 1) Round(SAT) >= UAL or
        /// 2) Rounds(SAT) <= LAL."
        /// </summary>
        public bool IsAlarm { get { return (StatusFlags & 2) > 0; } }

        /// <summary>
        /// Returns true if the sensor is disconnected.
        /// </summary>
        public bool IsSensorDisconnected { get { return (StatusFlags & 1) > 0; } }
    }

    public class NIRS_Format1_ChannelData
    {
        /// <summary>
        /// Tries to parse data for a channel
        /// </summary>
        /// <param name="dataCols">NIRS data from Format1</param>
        /// <param name="channelNumber">Channel number (1-4)</param>
        public bool ParseData(string[] dataCols, int channelNumber)
        {
            // Channel n begins at column 3+11*(n-1): channel 1 at 3 and channel 4 at 36.
            int colOffset = 3 + ((channelNumber - 1) * 11);
            Label = dataCols[colOffset];
            double rSO2;
            double upperAlarmLimit = 0;
            double lowerAlarmLimit = 0;

            // Only rSO2 must parse. Status and alarm limits fall back to 0 when they fail to
            // parse.
            if(double.TryParse(dataCols[colOffset+1], NumberStyles.Float, CultureInfo.InvariantCulture, out rSO2))
                RSO2 = rSO2;
            else
                return false;

            Event = dataCols[colOffset + 2];

            int statusInt = 0;
            int.TryParse(dataCols[colOffset + 3], out statusInt);
            Status = new NIRS_ChannelStatus(statusInt);

            BaseLine = dataCols[colOffset + 4];
            AUC = dataCols[colOffset + 5];

            double.TryParse(dataCols[colOffset + 6], NumberStyles.Float, CultureInfo.InvariantCulture, out upperAlarmLimit);
            UAL = upperAlarmLimit;

            double.TryParse(dataCols[colOffset + 7], NumberStyles.Float, CultureInfo.InvariantCulture, out lowerAlarmLimit);
            LAL = lowerAlarmLimit;
            
            A = dataCols[colOffset + 8];
            B = dataCols[colOffset + 9];
            C = dataCols[colOffset + 10];
            // Sensor IDs sit at columns 47-50, after the 47 header and channel columns.
            SensorId = dataCols[46 + channelNumber];

            return true;
        }

        public string Label { get; protected set; }
        public double RSO2 { get; protected set; }
        public string Event { get; protected set; }
        public NIRS_ChannelStatus Status { get; protected set; }
        public string BaseLine { get; protected set; }
        public string AUC { get; protected set; }
        public double UAL { get; protected set; }
        public double LAL { get; protected set; }
        public string A { get; protected set; }
        public string B { get; protected set; }
        public string C { get; protected set; }
        public string SensorId { get; protected set; }
        public override string ToString()
        {
            return Label + " rSO2: " + RSO2.ToString() + ", Ev: " + Event + ", Sts: " + Status.ToString() + ", Bl: " + BaseLine + ", AUC: " + AUC + ", AL: " + UAL.ToString() +"/" + LAL.ToString() + ", A: " + A + ", B: " + B + ", C: " + C;
        }
    }
}
