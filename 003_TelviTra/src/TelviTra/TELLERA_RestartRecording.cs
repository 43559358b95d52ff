/*
 * Keeps a pending request to restart recording in a binary file, so the request survives a program
 * restart. The constructor loads the file if it exists and drops any request older than one hour.
 * Set opens or resolves a request together with its time, and Clear resets both fields. Each
 * change is written to the file at once, and every file error is logged rather than thrown.
 */
using System;

namespace TelviTra
{
    public class TELLERA_RestartRecording
    {
        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TELLERA_RestartRecording));

        public struct RestartRecording
        {
            public bool IsRestartingRecording;
            public DateTime TimeOfRestartRequest;
        };
        /// <summary>
        /// This is the in-memory copy. When the file is missing at start it keeps its default
        /// values: no request and a time of DateTime.MinValue.
        /// </summary>
        protected RestartRecording _restartRecording;
        protected string FN_RestartRecording = "TELLERA_RestartRecording.bin";

        public TELLERA_RestartRecording()
        {
            try
            {
                if (SelraLor.ReadWriteToFile.FileExists(FN_RestartRecording))
                {
                    RestartRecording defaultVal = new RestartRecording()
                    {
                        IsRestartingRecording = false,
                        TimeOfRestartRequest = DateTime.MinValue
                    };
                    _restartRecording = SelraLor.ReadWriteToFile.ReadStructFromFile<RestartRecording>(FN_RestartRecording, defaultVal);
                    // A request expires one hour after it was made. A request made at 10:00 is
                    // dropped by a start at 11:30, because 11:00 is earlier than 11:30, but a
                    // start at 10:45 keeps it and retries. The expired state is written back, so
                    // the next start does not log the expiry again.
                    if (_restartRecording.IsRestartingRecording &&
                        _restartRecording.TimeOfRestartRequest + TimeSpan.FromHours(1) < DateTime.UtcNow)
                    {
                        _logger.Error("Restart recording time of request older than time limit. Ignoring the request (" + _restartRecording.TimeOfRestartRequest.ToString("yyyy-MM-dd HH:mm") + ")");
                        _restartRecording.IsRestartingRecording = false;
                        // Here the time becomes the current time, while Clear and Set(false) store
                        // DateTime.MinValue instead.
                        _restartRecording.TimeOfRestartRequest = DateTime.UtcNow;
                        SelraLor.ReadWriteToFile.WriteStructToFile(_restartRecording, FN_RestartRecording);
                    }
                    if (_restartRecording.IsRestartingRecording)
                    {
                        _logger.Info("Restart recording request still unresolved. Will retry.");
                    }
                }
            }
            catch (Exception err)
            {
                _logger.Error("TELLERA_RestartRecording ctor failed. Error: ", err);
            }
        }
        public void Set(bool isRestartRecording)
        {
            try
            {
                _restartRecording.IsRestartingRecording = isRestartRecording;
                // A time is kept only while a request is open; resolving the request stores
                // DateTime.MinValue.
                _restartRecording.TimeOfRestartRequest = isRestartRecording ? DateTime.UtcNow : DateTime.MinValue;
                // Memory is updated before the write, so a failed write leaves the object and the
                // file disagreeing until the next successful save.
                SelraLor.ReadWriteToFile.WriteStructToFile(_restartRecording, FN_RestartRecording);
                if (_restartRecording.IsRestartingRecording)
                {
                    _logger.Info("Restart recording requested.");
                }
                else
                {
                    _logger.Info("Restart recording request finished.");
                }
            }
            catch (Exception err)
            {
                _logger.Error("SetRestartRecordingState failed. Error: ", err);
            }
        }
        public void Clear()
        {
            try
            {
                _restartRecording.IsRestartingRecording = false;
                _restartRecording.TimeOfRestartRequest = DateTime.MinValue;
                SelraLor.ReadWriteToFile.WriteStructToFile(_restartRecording, FN_RestartRecording);
            }
            catch (Exception err)
            {
                _logger.Error("Clear failed. Error: ", err);
            }
        }
        /// <summary>
        /// Returns the in-memory time. It is DateTime.MinValue when no request has been made or
        /// when the file was absent at start.
        /// </summary>
        public DateTime GetTimeOfRequest
        {
            get
            {
                return _restartRecording.TimeOfRestartRequest;
            }
        }
    }
}
