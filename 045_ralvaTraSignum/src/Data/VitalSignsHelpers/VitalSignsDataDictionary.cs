/*
 * Keeps the latest numeric reading for each device type and data code behind one lock, and turns a
 * hardware channel into a value. Update adds or refreshes entries from incoming SpiNumericData.
 * GetDataValue maps the channel through VShelper to a key and returns zero when the entry is
 * missing, stale or an error occurs; it removes stale entries and otherwise picks the systolic,
 * diastolic or plain value. Missing-data warnings are throttled per key through a second
 * dictionary that is touched only under the same lock.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Toolbox.Library;
using System.Xml.Serialization;
using ralvaTra.Patient.Extensions;
using VitalSignsCommon;



namespace ralvaTra.Signum.Data.VitalSignsHelpers
{
    // ************************************************************************
    // ************************************************************************
    // StratusXT stuff
    //      Primary SPI data Dictionary; stores the most-recently-received
    //      set of 'SpiNumericData' objects received from the VitalSigns hardware.
    // ************************************************************************
    public class VitalSignsDataDictionary
    {
        /// <summary>
        /// Keys on spiData.DataType together with the caller's device type, so the same data code
        /// from two device types is kept separately. Any exception, for instance from a null
        /// spiData, is logged and swallowed.
        /// </summary>
        public void Update(VitalSignsDeviceType deviceType, SpiNumericData spiData)
        {
            try
            {
                lock (_lockDataDictionary)
                {
                    DeviceTypeAndSpiDataCode deviceTypeAndDataCode = new DeviceTypeAndSpiDataCode(deviceType, spiData.DataType);
                    if (_numericDataDictionary.ContainsKey(deviceTypeAndDataCode))
                    {
                        // An existing key keeps its stored instance, which is updated in place
                        // from the new reading rather than replaced.
                        _numericDataDictionary[deviceTypeAndDataCode].Update(spiData);
                    }
                    else
                    {
                        // The first reading for this key stores a new SpiNumericData built from
                        // spiData, not the caller's object itself.
                        SpiNumericData theSet = new SpiNumericData(spiData);
                        _numericDataDictionary.Add(deviceTypeAndDataCode, theSet);
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Error("Error in Update.", exc);
            }
        }

        /// <summary>
        /// Returns 0 for a missing entry, a stale entry or any exception, so callers see the same
        /// result as a true zero reading.
        /// </summary>
        public double GetDataValue(int hardwareChannel)
        {
            try
            {
                // Both lookups derive from the channel alone; the channel also decides further
                // down whether the systolic or the diastolic value is returned.
                VitalSignsDeviceType deviceType = VShelper.GetDeviceTypeForHardwareChannel(hardwareChannel);
                SpiDataCode dataCode = VShelper.GetSpiDataCode(hardwareChannel);

                DeviceTypeAndSpiDataCode deviceTypeAndDataCode = new DeviceTypeAndSpiDataCode(deviceType, dataCode);
                SpiNumericData theSpiNumericData = null;
                lock (_lockDataDictionary)
                {
                    if (_numericDataDictionary.ContainsKey(deviceTypeAndDataCode))
                    {
                        theSpiNumericData = _numericDataDictionary[deviceTypeAndDataCode];
                    }
                    // Logging happens while the lock is held, which is what keeps the throttling
                    // dictionary under the same lock.
                    if (theSpiNumericData == null)
                    {
                        _LogMissingData(deviceTypeAndDataCode, hardwareChannel);
                        return 0;
                    }
                }
                // We have 'theSpiNumericData', let's make sure it's the right one; check the time stamp...
                if (DateTime.UtcNow - theSpiNumericData.TimeStamp > VShelper.GetDataTimeoutForDeviceType(deviceType))
                {
                    // Short-circuit... if data is stale don't even bother with the rest of the stuff.
                    // BUT make sure we remove it from the dictionary so next time we don't return it...
                    _logger.Warn("Stale data detected. DataCode: " + dataCode.ToString());
                    // The lock was released after the lookup, so the key is checked again before
                    // removal; after removal, execution falls past the else branch to the final
                    // return 0.
                    lock (_lockDataDictionary)
                    {
                        if (_numericDataDictionary.ContainsKey(deviceTypeAndDataCode))
                        {
                            _numericDataDictionary.Remove(deviceTypeAndDataCode);
                        }
                    }
                }
                else
                {
                    // Data not stale; return a member of the 'SpiNumericData' object, depending
                    //  on what type of data we have. This is necessary to disambiguate
                    //  SYS/DIA readings.
                    if (dataCode == SpiDataCode.NBP)
                    {
                        // if NBP...
                        if (VShelper.IsNBP_SystolicChannel(hardwareChannel))
                        {
                            // NBP, ABP, PAP and ICP each serve two channels from one stored
                            // reading; a channel that matches neither the systolic nor the
                            // diastolic check falls through to the plain Value at the end.
                            return theSpiNumericData.SystolicValue;
                        }
                        else if (VShelper.IsNBP_DiastolicChannel(hardwareChannel))
                        {
                            return theSpiNumericData.DiastolicValue;
                        }
                    }
                    else if (dataCode == SpiDataCode.ABP)
                    {
                        // if ABP...
                        if (VShelper.IsABP_SystolicChannel(hardwareChannel))
                        {
                            return theSpiNumericData.SystolicValue;
                        }
                        else if (VShelper.IsABP_DiastolicChannel(hardwareChannel))
                        {
                            return theSpiNumericData.DiastolicValue;
                        }
                    }
                    else if (dataCode == SpiDataCode.PAP)
                    {
                        // if PAP...
                        if (VShelper.IsPAP_SystolicChannel(hardwareChannel))
                        {
                            return theSpiNumericData.SystolicValue;
                        }
                        else if (VShelper.IsPAP_DiastolicChannel(hardwareChannel))
                        {
                            return theSpiNumericData.DiastolicValue;
                        }
                    }
                    else if (dataCode == SpiDataCode.ICP)
                    {
                        // if ICP...
                        if (VShelper.IsICP_SystolicChannel(hardwareChannel))
                        {
                            return theSpiNumericData.SystolicValue;
                        }
                        else if (VShelper.IsICP_DiastolicChannel(hardwareChannel))
                        {
                            return theSpiNumericData.DiastolicValue;
                        }
                    }
                    // Otherwise all non-SYS/DIA stuff...
                    return theSpiNumericData.Value;
                }
            }
            catch (Exception exc)
            {
                // Errors from the VShelper lookups or the SpiNumericData members end here and
                // yield 0, with the channel recorded in the log.
                _logger.Error("Error in GetDataValue. hardwareChannel: " + hardwareChannel.ToString(), exc);
            }
            return 0;
        }

        /// <summary>
        /// Only called from GetDataValue while _lockDataDictionary is held, so the throttling
        /// dictionary needs no lock of its own. Any exception is ignored, so logging never affects
        /// the returned value.
        /// </summary>
        private void _LogMissingData(DeviceTypeAndSpiDataCode devTypeAndDataCode, int hardwareChannel)
        {
            // Throttle the logging to just one message per dataCode at most every 5 minutes...
            try
            {
                Boolean logIt = false;
                if (_missingDataLoggingDictionary.ContainsKey(devTypeAndDataCode))
                {
                    DateTime lastDateTime = _missingDataLoggingDictionary[devTypeAndDataCode];
                    // A repeat for the same key 4 minutes after the last logged warning stays
                    // silent; one 6 minutes after logs and resets the stored time, so silent calls
                    // do not advance it.
                    if (DateTime.UtcNow - lastDateTime > TimeSpan.FromMinutes(5.0))
                    {
                        _missingDataLoggingDictionary[devTypeAndDataCode] = DateTime.UtcNow;
                        logIt = true;
                    }
                }
                else
                {
                    // No entry yet, log the first time...
                    _missingDataLoggingDictionary.Add(devTypeAndDataCode, DateTime.UtcNow);
                    logIt = true;
                }
                if (logIt)
                {
                    _logger.Warn("Data from Vital Signs Monitor not present. Data code: " + devTypeAndDataCode + ", HarwareChannel: " + hardwareChannel.ToString());
                    
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Guards _numericDataDictionary in Update and GetDataValue, and through _LogMissingData
        /// also guards _missingDataLoggingDictionary.
        /// </summary>
        private Object _lockDataDictionary = new Object();
        // ===============================================================
        // Keeps the most recent batch of SPI NUMERIC data...
        private Dictionary<DeviceTypeAndSpiDataCode, SpiNumericData> _numericDataDictionary
            = new Dictionary<DeviceTypeAndSpiDataCode, SpiNumericData>();
        // ===============================================================
        // Keeps the last time we logged missing data for each device type and data code...
        //  Just a mechanism to throttle so we don't overload the log file...
        private Dictionary<DeviceTypeAndSpiDataCode, DateTime> _missingDataLoggingDictionary
            = new Dictionary<DeviceTypeAndSpiDataCode, DateTime>();
        // ************************************************************************
        // ************************************************************************
        private static readonly ILog _logger = LogManager.GetLogger(typeof(VitalSignsDataDictionary));
    }

}
