/*
 * Parses a comma-separated Giraffe incubator status line into a fixed set of SpiNumericData
 * records that live as long as this object. ParseData validates the line's prefix and flag
 * columns, stamps the time, and then updates temperatures, humidity and weight. It also updates
 * oxygen, SpO2 and pulse when the line is long enough. Every parse updates the same record objects
 * in place, so callers may keep references taken from ParamArray.
 */
using log4net;
using System;
using System.Globalization;
using VitalSignsCommon;

namespace GiraffeIncubator_Interface
{
    class GiraffeIncubatorData
    {
        private static ILog _logger = LogManager.GetLogger(typeof(GiraffeIncubatorData));
        public DateTime TimeStamp { get; protected set; }

        public SpiNumericData Temp1 { get; } = new SpiNumericData(SpiDataCode.T1, SpiUnitCode.degC);

        public SpiNumericData Temp2 { get; } = new SpiNumericData(SpiDataCode.T2, SpiUnitCode.degC);

        public SpiNumericData AirTemp { get; } = new SpiNumericData(SpiDataCode.TAIR, SpiUnitCode.degC);

        public SpiNumericData Humidtity { get; } = new SpiNumericData(SpiDataCode.Humidty, SpiUnitCode.percent);

        public SpiNumericData Weight { get; } = new SpiNumericData(SpiDataCode.Weight, SpiUnitCode.g);

        public SpiNumericData Oxygen { get; } = new SpiNumericData(SpiDataCode.Oxy, SpiUnitCode.percent);
        public SpiNumericData SpO2 { get; } = new SpiNumericData(SpiDataCode.SaO2, SpiUnitCode.percent);
        public SpiNumericData Pulse { get; } = new SpiNumericData(SpiDataCode.PULSE, SpiUnitCode.bpm);
        public GiraffeIncubatorData()
        {

        }
        /// <summary>
        /// Builds a new array on each call, but its elements are the same record objects every
        /// time.
        /// </summary>
        public SpiNumericData[] ParamArray
        {
            get
            {
                return new SpiNumericData[] {Temp1, Temp2, AirTemp, Humidtity, Weight, Oxygen, SpO2, Pulse};
            }
        }
        public bool ParseData(string[] dataCols)
        {
            try
            {
                // Lines with fewer than 17 columns, and lines failing the checks below, are
                // rejected before any record is changed.
                if (dataCols.Length < 17)
                    return false;
                // The single-character flag columns 12 and 13 are checked for length only; columns
                // 7, 8 and 9 must each hold one of their accepted letters.
                if (!dataCols[0].StartsWith("HYB_") ||
                    dataCols[7].Length != 1 || dataCols[8].Length != 1 || dataCols[9].Length != 1 ||
                    dataCols[12].Length != 1 || dataCols[13].Length != 1 ||
                    (dataCols[7][0] != 'P' && dataCols[7][0] != 'N') || (dataCols[8][0] != 'O' && dataCols[8][0] != 'N') || (dataCols[9][0] != 'C' && dataCols[9][0] != 'N'))
                {
                    return false;
                }

                // TimeStamp must be set before SetParam runs, because SetParam copies it into each
                // record.
                TimeStamp = DateTime.UtcNow;
                double frameCount;
                // The text after the HYB_ prefix is parsed as a number. A failed parse leaves
                // frameCount at 0.
                double.TryParse(dataCols[0].Substring(4), out frameCount);

                // Columns 1, 2 and 3 are the two temperatures and the air temperature, column 11
                // is humidity and column 15 is weight.
                SetParam(Temp1, dataCols[1]);
                SetParam(Temp2, dataCols[2]);
                SetParam(AirTemp, dataCols[3]);
                SetParam(Humidtity, dataCols[11]);
                SetParam(Weight, dataCols[15]);
                // Oxygen, SpO2 and pulse need at least 20 columns. Shorter lines leave those
                // records as they were.
                if (dataCols.Length > 19)
                {
                    SetParam(Oxygen, dataCols[17]);
                    SetParam(SpO2, dataCols[18]);
                    SetParam(Pulse, dataCols[19]);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("ParseData failed.", ex);
            }
            return true;
        }

        /// <summary>
        /// An unparsable column sets the value to 0 with status 0x00C0, while a parsed one stores
        /// its value with status 0xA100. Parsing uses the invariant culture, so the decimal
        /// separator is a period, as in 36.8.
        /// </summary>
        public void SetParam(SpiNumericData param, string col)
        {
            double val = 0f;
            bool validData = double.TryParse(col, NumberStyles.Float, CultureInfo.InvariantCulture, out val);
            param.TimeStamp = TimeStamp;
            param.Value = val;
            ushort status = 0;
            if (validData)
            {
                status |= 0x0100; // bit 8 set - parameter measurement state is "ACTIVE"
                status |= 0x2000; // bit 13 set - ModuleOperatingStatus is "NORMAL".
                status |= 0x8000; // bit 15 set - SPI signal integrity s good.

            }
            else
            {
                status |= 0x00C0; // bit 6,7 set - ParameterQuality is "INVALID"
            }

            param.ParameterStatus = new SpiParameterStatusWord(status);
            param.ParameterFlags = new SpiNuFixedFlags(0);
        }


    }
}
