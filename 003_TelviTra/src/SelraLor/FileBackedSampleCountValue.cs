/*
 * Keeps an unsigned sample counter and the UTC time it last changed, and mirrors both in a file
 * through ReadWriteToFile. The constructor loads the stored pair if the file exists. Update
 * changes the value in memory and writes it only when auto-save is on and the stopwatch shows more
 * than the configured interval since the last write. SetAndSave and Save write at once and restart
 * that stopwatch, and Delete clears the state and removes the file.
 */
using log4net;
using System;
using System.Diagnostics;

namespace SelraLor
{
    public class FileBackedSampleCountValue
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(FileBackedSampleCountValue));

        protected ulong _sc;
        protected string FN_SC;
        
        protected bool _autoSaveOnUpdateAfterXms;
        protected long _autoSave_ms;

        protected DateTime? _sampleCountTimeStamp;
        
        /// <summary>
        /// Started when the object is created, so the first auto-save can happen one interval after
        /// construction; every write restarts it.
        /// </summary>
        protected Stopwatch _autoSaveTimer = Stopwatch.StartNew();

        public FileBackedSampleCountValue(string filename, bool autoSaveOnUpdateAfterX_ms, long autoSave_ms = 1000)
        {
            try
            {
                FN_SC = filename;

                _autoSaveOnUpdateAfterXms = autoSaveOnUpdateAfterX_ms;
                _autoSave_ms = autoSave_ms;

                if (ReadWriteToFile.FileExists(FN_SC))
                {
                    (ulong sc, DateTime timeStamp) = ReadWriteToFile.GetSampleCounterFromFile(0, FN_SC, false);

                    _sc = sc;

                    // A zero-tick timestamp is read back as null, so a missing timestamp survives
                    // a save and reload.
                    if (timeStamp.Ticks == 0)
                        _sampleCountTimeStamp = null;
                    else
                        _sampleCountTimeStamp = timeStamp;

                    var _sample_count_time_stamp_str = _sampleCountTimeStamp.HasValue ? _sampleCountTimeStamp.Value.ToString("yyyy-MM-dd HH:mm:ss,fff") : "null";

                    _logger.Info($"Loaded sample counter from file {FN_SC} = {_sc}, timestamp {_sample_count_time_stamp_str}.");
                }

                else
                {
                    _logger.Info($"(ctor) Set sample counter = 0 for file {FN_SC} = {_sc}.");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the object stays usable with whatever fields were
                // set before the failure, such as a counter of 0.
                _logger.Error("FileBackedSampleCountValue ctor failed. FN=" + filename + ". Error: ", ex);
            }
        }

        public ulong Get
        {
            get { return _sc; }
        }

        public void SetAndSave(ulong sc)
        {
            try
            {
                _sc = sc;
                DateTime now = DateTime.UtcNow;

                ReadWriteToFile.WriteLatestSampleCounterToFile(_sc, FN_SC, now);

                _logger.Info($"Set sample count = {_sc} for file {FN_SC}.");

                _autoSaveTimer.Restart();
                _sampleCountTimeStamp = now;
            }
            catch (Exception ex)
            {
                _logger.Error("Set failed. Error: ", ex);
            }
        }

        public void Update(ulong sc)
        {
            try
            {
                if (_sc != sc)
                {
                    // A lower value is still accepted; it is only logged at Debug level.
                    if (sc < _sc)
                    {
                        _logger.Debug($"Update sample count, new value {sc} is less than old value {_sc} for file {FN_SC}.");
                    }

                    _sc = sc;

                    _sampleCountTimeStamp = DateTime.UtcNow;

                    // Example with autoSave_ms 1000: a change 400 ms after the last write only
                    // updates memory, while a change at 1200 ms writes and restarts the timer. An
                    // unchanged value never reaches this point, so it never triggers a write, even
                    // after the interval.
                    if (_autoSaveOnUpdateAfterXms && _autoSaveTimer.ElapsedMilliseconds > _autoSave_ms)
                    {
                        Save();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Update failed. Error: ", ex);
            }
        }

        public DateTime? SampleCountTimeStamp
        {
            get { return _sampleCountTimeStamp; }
        }

        public void Save()
        {
            try
            {
                // With no timestamp, DateTime.MinValue is written; its Ticks is 0, which the
                // constructor turns back into null.
                DateTime time = _sampleCountTimeStamp.HasValue ? _sampleCountTimeStamp.Value : DateTime.MinValue;

                ReadWriteToFile.WriteLatestSampleCounterToFile(_sc, FN_SC, time);

                _autoSaveTimer.Restart();
            }
            catch (Exception ex)
            {
                _logger.Error("Save failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Resets the counter to 0 and the timestamp to null, then asks ReadWriteToFile to remove
        /// the backing file.
        /// </summary>
        public void Delete()
        {
            _sc = 0;
            _sampleCountTimeStamp = null;
            ReadWriteToFile.Remove(FN_SC);
        }
    }
}
