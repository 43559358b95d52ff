/*
 * Stores the automatic restart-recording settings and the next restart time in a binary file. The
 * constructor loads the file if it exists, and the two setting properties and
 * SetNextScheduledRestart each save the whole struct at once. When recording begins, a caller
 * calls SetRecordStartTime; if auto-restart is on and the interval is positive, this schedules the
 * next restart that many hours ahead. IsRestartRecordingNeeded becomes true once that time has
 * passed. Delete removes the file and clears both times but keeps the settings in memory.
 */
using System;
using System.Collections.Generic;

namespace TelviTra
{
    public class TELLERA_ScheduledRestartRecording
    {
        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TELLERA_ScheduledRestartRecording));

        public struct ScheduledRestartRecording
        {
            public DateTime TimeOfRecordStart;      // When recording started at startup
            public bool IsAutoRestartEnabled;       // Setting when to schedule a recording restart
            public int RestartEveryHours;           // Setting when to schedule a recording restart
            public DateTime NextScheduledRestart;   // When to restart the recording (next time)
        };
        protected ScheduledRestartRecording _restartRecording;

        protected string FN_ScheduledRestartRecording = "TELLERA_ScheduledRestartRecording.bin";

        public TELLERA_ScheduledRestartRecording()
        {
            try
            {
                // These values are used when the file is missing and are passed to the read as its
                // default value. The two settings start as false and 0.
                _restartRecording = new ScheduledRestartRecording()
                {
                    TimeOfRecordStart = DateTime.MinValue,
                    NextScheduledRestart = DateTime.MinValue
                };

                if (SelraLor.ReadWriteToFile.FileExists(FN_ScheduledRestartRecording))
                {
                    _restartRecording = SelraLor.ReadWriteToFile.ReadStructFromFile(FN_ScheduledRestartRecording, _restartRecording);

                    DateTime dateTimeOfNextSchedRestart = _restartRecording.NextScheduledRestart; // Will be MinValue if not set yet

                    // Logs the next restart only when auto-restart was loaded as on and a restart
                    // was already scheduled.
                    if (IsAutoRestartEnabled && dateTimeOfNextSchedRestart != DateTime.MinValue)
                    {
                        _logger.Info(String.Format("Next scheduled restart={0:yyyy-MM-dd HH:mm:ss}", dateTimeOfNextSchedRestart));
                    }
                }
            }
            catch (Exception err)
            {
                _logger.Error("TELLERA_RestartRecording ctor failed. Error: ", err);
            }
        }

        public bool IsAutoRestartEnabled
        {
            get
            {
                return _restartRecording.IsAutoRestartEnabled;
            }
            set
            {
                _restartRecording.IsAutoRestartEnabled = value;
                _SaveToFile();
            }
        }

        public int RestartEveryHours
        {
            get
            {
                return _restartRecording.RestartEveryHours;
            }
            set
            {
                _restartRecording.RestartEveryHours = value;
                _SaveToFile();
            }
        }

        public void SetRecordStartTime()
        {
            DateTime utcNow = DateTime.UtcNow;
            if (IsAutoRestartEnabled)
            {
                _logger.Info(String.Format("SetRecordStartTime={0:yyyy-MM-dd HH:mm:ss}", utcNow));
            }

            // The start time reaches the file only through a later save. When auto-restart is off
            // or the interval is not positive, nothing is written here.
            _restartRecording.TimeOfRecordStart = utcNow;

            if (IsAutoRestartEnabled && RestartEveryHours > 0)
            {
                // TimeOfRecordStart was just changed. Set the new schedule:
                SetNextScheduledRestart();
            }
        }

        public bool IsRestartRecordingNeeded
        {
            get
            {
                // DateTime.MinValue means nothing is scheduled. Otherwise the restart is due once
                // the current UTC time is strictly past the scheduled time.
                return
                    IsAutoRestartEnabled 
                    && _restartRecording.NextScheduledRestart != DateTime.MinValue 
                    && _restartRecording.NextScheduledRestart < DateTime.UtcNow;
            }
        }

        public void SetNextScheduledRestart()
        {
            // The time counts from now, not from TimeOfRecordStart. With RestartEveryHours at 24
            // and the time now 08:00, the next restart is 08:00 the following day. This method
            // does not check the interval itself, so with 0 the restart is due at once.
            DateTime dateTime = DateTime.UtcNow + TimeSpan.FromHours(RestartEveryHours);

            _restartRecording.NextScheduledRestart = dateTime;
            _logger.Info(String.Format("SetNextScheduledRestart={0:yyyy-MM-dd HH:mm:ss}", dateTime));
            _SaveToFile();
        }

        public void Delete()
        {
            try
            {
                if (SelraLor.ReadWriteToFile.FileExists(FN_ScheduledRestartRecording))
                {
                    SelraLor.ReadWriteToFile.Remove(FN_ScheduledRestartRecording);
                }

                // Only the two times are reset. IsAutoRestartEnabled and RestartEveryHours stay in
                // memory and are written back by the next save, which recreates the file. If
                // removing the file fails, the times are left unchanged.
                _restartRecording.TimeOfRecordStart = DateTime.MinValue;
                _restartRecording.NextScheduledRestart = DateTime.MinValue;
            }
            catch (Exception err)
            {
                _logger.Error("Delete failed. Error: ", err);
            }
        }
        protected void _SaveToFile()
        {
            try
            {
                // Errors are only logged, so the in-memory value keeps the change even when the
                // file does not.
                SelraLor.ReadWriteToFile.WriteStructToFile(_restartRecording, FN_ScheduledRestartRecording);
            }
            catch (Exception err)
            {
                _logger.Error("_SaveToFile failed. Error: ", err);
            }
        }
    }
}
