/*
 * Keeps the latest numeric reading for each SpiDataCode and answers value requests made by series
 * description GUID. Update stores or merges incoming readings. GetDataValue translates the GUID
 * through VShelper.GetSpiDataCode and returns the value only if the reading is at most ten seconds
 * old. RemoveOtherCodes prunes codes that are no longer wanted, and one lock object guards the
 * reading dictionary across these calls. Missing data is logged at most once per code every five
 * minutes, and every failure path returns 0 rather than throwing.
 */
using System;
using System.Collections.Generic;
using log4net;
using VitalSignsCommon;
using ralvaTra.Signum.Data;


namespace ralvaTra.Signum.RecorderServer.Logics
{
    public class VitalSignsDataDictionary
    {
        /// <summary>
        /// Guards _numericDataDictionary. _missingDataLoggingDictionary is also used under this
        /// lock, because _LogMissingData is called from inside the lock in GetDataValue.
        /// </summary>
        private object _lockDataDictionary = new object();
        private Dictionary<SpiDataCode, SpiNumericData> _numericDataDictionary = new Dictionary<SpiDataCode, SpiNumericData>();
        private Dictionary<SpiDataCode, DateTime> _missingDataLoggingDictionary = new Dictionary<SpiDataCode, DateTime>();
        private static ILog _logger = LogManager.GetLogger(typeof(VitalSignsDataDictionary));
        /// <summary>
        /// A reading is stale once its age, measured against DateTime.UtcNow, exceeds this. Stale
        /// readings are removed and reported as 0.
        /// </summary>
        private static TimeSpan _maxDataAge = TimeSpan.FromSeconds(10);


        public void Update(SpiNumericData spiData)
        {
            try
            {
                lock (_lockDataDictionary)
                {
                    SpiDataCode key = spiData.DataType;

                    // The first reading for a code is stored as the passed instance itself. Later
                    // readings are merged into that stored instance through its Update method
                    // instead of replacing it.
                    if (_numericDataDictionary.ContainsKey(key))
                    {
                        _numericDataDictionary[key].Update(spiData);
                    }
                    else
                    {
                        _numericDataDictionary.Add(key, spiData);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Update.", ex);
            }
        }



        /// <summary>
        /// Returns 0 when the code has no reading, when the reading is stale, or when any exception
        /// occurs. A caller therefore can't tell a real reading of 0 apart from these cases.
        /// </summary>
        public double GetDataValue(Guid seriesDescriptionId)
        {
            try
            {
                // An unknown GUID yields NONE, which has an entry only if Update was ever given a
                // NONE reading. Otherwise the request takes the missing-data path.
                SpiDataCode dataCode = VShelper.GetSpiDataCode(seriesDescriptionId);

                SpiNumericData numericData = null;
                lock (_lockDataDictionary)
                {
                    if (_numericDataDictionary.ContainsKey(dataCode))
                    {
                        numericData = _numericDataDictionary[dataCode];
                    }

                    if (numericData == null)
                    {
                        _LogMissingData(dataCode, seriesDescriptionId);
                        return 0;
                    }
                }

                // For example, a reading stamped 8 seconds ago passes and its value is returned. A
                // reading stamped 12 seconds ago fails, is removed, and the next request for it
                // goes through the missing-data logging path.
                if (DateTime.UtcNow - numericData.TimeStamp <= _maxDataAge)
                {
                    // NibpMean is shared by three GUIDs. Systolic and diastolic read their own
                    // fields, while NBP_Mean falls through to Value.
                    if (dataCode == SpiDataCode.NibpMean)
                    {
                        if (seriesDescriptionId == SeriesDescriptions.NBP_Systolic)
                        {
                            return (double)numericData.SystolicValue;
                        }
                        else if (seriesDescriptionId == SeriesDescriptions.NBP_Diastolic)
                        {
                            return (double)numericData.DiastolicValue;
                        }
                    }
                    
                    return (double)numericData.Value;
                }
                else
                {
                    _logger.Warn("Stale data detected. DataCode: " + dataCode);
                    lock (_lockDataDictionary)
                    {
                        // After the stale entry is removed, later requests for it report the data
                        // as missing until Update supplies a new reading.
                        if (_numericDataDictionary.ContainsKey(dataCode))
                        {
                            _numericDataDictionary.Remove(dataCode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in GetDataValue. seriesDescriptionId: " + seriesDescriptionId, ex);
            }

            return 0;
        }

        /// <summary>
        /// Throttles the warning separately for each data code. The first miss logs and records the
        /// time, and later misses log again only once more than five minutes have passed since the
        /// last logged one. For example, misses at 0:00, 0:03 and 0:06 are logged at 0:00 and 0:06.
        /// Mean, systolic and diastolic all share the one NibpMean throttle.
        /// </summary>
        private void _LogMissingData(SpiDataCode dataCode, Guid seriesDescriptionId)
        {
            try
            {
                bool log = false;

                if (_missingDataLoggingDictionary.ContainsKey(dataCode))
                {
                    DateTime lastLogTimestamp = _missingDataLoggingDictionary[dataCode];
                    if (DateTime.UtcNow - lastLogTimestamp > TimeSpan.FromMinutes(5.0))
                    {
                        _missingDataLoggingDictionary[dataCode] = DateTime.UtcNow;
                        log = true;
                    }
                }
                else
                {
                    _missingDataLoggingDictionary.Add(dataCode, DateTime.UtcNow);
                    log = true;
                }

                if (log)
                {
                    _logger.Warn("Data from Vital Signs Monitor not present. Data code: " + dataCode + 
                        ", SeriesDescriptionId: " + seriesDescriptionId);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Keeps only the entries whose code is in dataCodes, so an empty list clears all readings.
        /// Keys are collected first and removed in a second pass, because removing from a
        /// Dictionary while enumerating it throws InvalidOperationException. The missing-data log
        /// times are left unchanged.
        /// </summary>
        public void RemoveOtherCodes(List<SpiDataCode> dataCodes)
        {
            try
            {
                lock (_lockDataDictionary)
                {
                    List<SpiDataCode> keysToRemove = new List<SpiDataCode>();

                    foreach (var pair in _numericDataDictionary)
                    {
                        bool found = dataCodes.Exists(d => d == pair.Key);
                        if (!found)
                        {
                            keysToRemove.Add(pair.Key);
                        }
                    }

                    foreach (var key in keysToRemove)
                    {
                        _numericDataDictionary.Remove(key);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in RemoveOtherCodes.", ex);
            }
        }
    }
}
