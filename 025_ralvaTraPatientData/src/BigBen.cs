using log4net;
using System;

namespace ralvaTra.Patient.Data;

/// <summary>
/// Process-wide clock. All state is static, and each value handed out is at least 4 ms (40,000
/// ticks) past the previous one, even when UtcNow stalls or steps back.
/// </summary>
public class BigBen
{
    private static readonly ILog _logger = LogManager.GetLogger(typeof(BigBen));
    private static object _lockObject = new object();
    private static long _localMinusRemoteTimeDiffTicks = 0;
    /// <summary>
    /// Zero means no server time is known. Then the offset is not applied at all and only the
    /// forward-only rule holds.
    /// </summary>
    private static long _lastRemoteTicks = 0;

    /// <summary>
    /// Difference between local and the remote service ticks. (remote + local.TotalTicks = here)
    /// </summary>
    public static long LocalMinusRemoteTimeDiffTicks { get { return _localMinusRemoteTimeDiffTicks; } }

    /// <summary>
    /// The last "current" time handed out, in UTC.
    /// </summary>
    private static long _lastTicks = 0;

    /// <summary>
    /// resets bigben based on the next difference
    /// </summary>
    /// <param name="localMinusRemoteTimeDiffTicks">here time - service time</param>
    /// <param name="lastServerTicks">tic count for last service time that was used to init bigben </param>
    public static void Init(long localMinusRemoteTimeDiffTicks, long lastServerTicks = 0)
    {
        TimeSpan delta = TimeSpan.FromTicks(localMinusRemoteTimeDiffTicks);
        _logger.Debug(String.Format("Time Difference bettween local and server is  = {0:c}",delta));
        _localMinusRemoteTimeDiffTicks = localMinusRemoteTimeDiffTicks;
        _lastRemoteTicks = lastServerTicks;
        _logger.Debug("Resetting BigBen with LastServerTicks = " + _lastRemoteTicks);
    }

    /// <summary>
    /// For external locking, don't lock across multiple Ticks calls.
    /// </summary>
    public static object GetLock()
    {
        return _lockObject;
    }

    /// <summary>
    /// Always use BigBen to get "current" UTC time. You must be sure to use this class exclusively, across all calls.
    /// </summary>
    public static DateTime WhatTimeIsIt()
    {
        long delay = TimeSpan.FromMilliseconds(4).Ticks;
        long timeTicks;
        DateTime time;
        lock (_lockObject)
        {
            // Example: UtcNow 1,000,000,000, offset 200,000, last remote 999,900,000. That gives
            // max(999,800,000, 999,940,000) = 999,940,000.
            time = DateTime.UtcNow;
            timeTicks = time.Ticks;
            // if that last remote time is known
            if (_lastRemoteTicks > 0)
            {
                // and the current time is less then the remote time current...
                timeTicks = Math.Max(timeTicks - _localMinusRemoteTimeDiffTicks, _lastRemoteTicks + delay); //max(localTicks-offset, remote+delay)
                // & this time will be > the last time
            }
            // whatever time was known last time, the current time must be greater... because time is a "living" thing, LOL
            if ((_lastTicks + delay) > timeTicks)
            {
                // by a few milliseconds
                timeTicks = (_lastTicks + delay);
            }
            // Stored under the lock, so the next call on any thread is raised past this value.
            _lastTicks = timeTicks;
            _logger.Debug("BigBen time WhatTimeIsIt() = " + timeTicks);
            time = new DateTime(timeTicks, DateTimeKind.Utc);
        }
        
        return time;
    }
}
