using System;
using System.Linq;
using System.Collections.Generic;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using log4net;
using System.Diagnostics;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// Polls free disk space, every 30 s by default, and estimates how many seconds of recording
    /// remain from the average rate at which free space shrinks.
    /// </summary>
    public class DiskStatusSource : APushProcessorSourceBase
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DiskStatusSource));
        /// <summary>
        /// An internal timer for measuring remaining time.
        /// </summary>
        private Stopwatch _dataRateTimer;
        private LinkedList<double> _dataRateHistory = new LinkedList<double>();
        private readonly int _dataRateHistoryLength;
        private ulong _lastFreeBytes = ulong.MaxValue;
        private IDiskSpaceProvider _diskSpaceProvider;
        /// <summary>
        /// The path that the disk space is monitored for. 
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// If <see cref="PathToMonitor" /> is set after the object has been instanciated and has a different value then the current.
        /// If set to <code>null</code> after the class has been instanciated and is running.
        /// </exception>
        public string PathToMonitor { get
            {
                return _diskSpaceProvider?.PathToMonitor;
            }
            set
            {
                if (_diskSpaceProvider == null)
                    _diskSpaceProvider = new DiskSpaceProvider(value);
                else
                {
                    // Clearing the path is allowed only while stopped. Setting the same path again
                    // does nothing. Setting a different one always throws.
                    if (value == null && _running != true)
                    {
                        _logger.Info("Resetting DiskSpaceProvider");
                        _diskSpaceProvider = null;
                    }
                    else if (value != _diskSpaceProvider.PathToMonitor)
                    {
                        throw new InvalidOperationException("Can't set PathToMonitor to " + value + " because IGetFreeDiskSpace has already been initialized to " + _diskSpaceProvider.PathToMonitor);
                    }
                }
            }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="diskSpaceProvider">
        /// <see cref="PathToMonitor"/> property will delegate to <see cref="IDiskSpaceProvider.PathToMonitor"/>  .
        /// </param>
        /// <param name="checkDiskStatusIntervalMS"></param>
        public DiskStatusSource(IDiskSpaceProvider diskSpaceProvider = null, int checkDiskStatusIntervalMS = -1) : base(checkDiskStatusIntervalMS > 0 ? checkDiskStatusIntervalMS : 30000)
        {
            _diskSpaceProvider = diskSpaceProvider;

            //Calculate number of Data Rate measurements corresponding to 30 minutes
            _dataRateHistoryLength = 60 * 30 * 1000 / IntervalMilliseconds;
        }

        public bool IsRunning()
        {
            return _running;
        }

        public void Reset()
        {
            Stop();
            _diskSpaceProvider = null;
        }

        protected override IEnumerable<IPacket> _GetData()
        {
            return _CheckDiskStatus();
        }

        private IEnumerable<DiskStatusPacket> _CheckDiskStatus()
        {
            // No packets are made without a path or without any processor to receive them.
            if (string.IsNullOrEmpty(PathToMonitor) || ProcessorCount == 0)
                return new DiskStatusPacket[0];

            ulong freeBytesAvailableToUser;

            try
            {
                freeBytesAvailableToUser = _diskSpaceProvider.GetFreeSpace();
            }
            catch (InvalidOperationException)
            {
                // Getting free space may require native calls that can fail, or may fail when path is to device where recorder doesn't run
                // such as for testing.
                return new DiskStatusPacket[0];
            }

            _UpdateHistory(freeBytesAvailableToUser);
            ulong estimatedSecondsLeft = _EstimateTimeLeft();

            return new[] { new DiskStatusPacket(freeBytesAvailableToUser, false, false, estimatedSecondsLeft) };
        }

        private void _UpdateHistory(ulong freeBytesAvailableToUser)
        {
            try
            {
                // if first reading
                if (_lastFreeBytes == ulong.MaxValue)
                {
                    _lastFreeBytes = freeBytesAvailableToUser;
                    _dataRateTimer = Stopwatch.StartNew();
                    return;
                }

                //Calculate the time elapsed
                double seconds = _dataRateTimer.Elapsed.TotalSeconds;
                _dataRateTimer.Restart();

                //Calculate the current data rate
                double dataRate = (_lastFreeBytes - freeBytesAvailableToUser) / seconds;

                // If there are existing values in the history check whether the current measurement is valid
                if (_dataRateHistory.Count > 0 && _dataRateHistory.Average() > 1024 * 1024 * 100) // 100 MB / s data read, S-g must be off!
                {
                    _logger.Warn("The average data rate is reported to be far too high. S-g must be wrong. Flush the queue and ignore current rate: " + _dataRateHistory.Average());
                    _dataRateHistory.Clear();
                }

                // Don't store measurements that count for more than 1 GB, seems to happen when disk drive reports a lot of free space after having been costly short 
                // maybe reporting what the disk drive wants, but not in fact possible bytes? 
                // but also make sure that the history isn't empty, so that we don't miss intentionally ... as in first measure
                if (_dataRateHistory.Count < 4 || dataRate < 1024 * 1024 * 1024)
                {
                    _logger.DebugFormat("New data rate measurement: {0}\telapsed seconds: {1}\tfree bytes: {2}", dataRate, seconds, freeBytesAvailableToUser);
                    _dataRateHistory.AddLast(dataRate);
                }
                _lastFreeBytes = freeBytesAvailableToUser;

                //Remove old measurements if the length of the history is exceeded
                while (_dataRateHistory.Count > _dataRateHistoryLength)
                {
                    _dataRateHistory.RemoveFirst();
                }

            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }

        }

        private ulong _EstimateTimeLeft()
        {
            try
            {
                // No estimate until 20 rates are stored. At the 30 s default that is about 10
                // minutes after the first reading. ulong.MaxValue means "unknown".
                if (_dataRateHistory.Count < 20)
                {
                    // Let it collect some data before start predicting
                    return ulong.MaxValue;
                }

                //Calculate average speed over the stored history
                double averageDataRate = _dataRateHistory.Average();
                _logger.DebugFormat("Average data rate: {0:N0} bytes/s", averageDataRate);

                // Negative datarate is a Toshiba special on certain drives when they need to work way after the SSD storage is full before you can save anything.
                if (averageDataRate > 0 && _lastFreeBytes >= 0)
                {
                    // Estimate number of seconds recording can go on
                    ulong estimatedSecondsLeft = (ulong)(_lastFreeBytes / averageDataRate);
                    _logger.DebugFormat("Estimated hours left: {0:N0}", TimeSpan.FromSeconds(estimatedSecondsLeft).TotalHours);
                    return estimatedSecondsLeft;
                }
                else
                {
                    return ulong.MaxValue;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return ulong.MaxValue;
            }
        }

        protected override void Dispose(bool disposing)
        {
            //  always dispose object
            base.Dispose(disposing);
            _diskSpaceProvider = null;
            _dataRateHistory = null;
            if (_dataRateTimer != null)
            {
                _dataRateTimer.Stop();
                _dataRateTimer = null;
            }
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }
    }
}
