/*
 * Server states as bit flags. Busy combines Initializing, Starting and Stopping, which are bits 1,
 * 2 and 8, giving 11.
 */
using System;

namespace ralvaTra.Server.Logics.Common
{
    [Flags]
    public enum ServerStatus
    {
        NA = 0,
        Initializing = 1,
        Starting = 2,
        Started = 4,
        Stopping = 8,
        Stopped = 16,
        Warning = 32,
        Error = 64,
        Busy = Initializing + Starting + Stopping
    }
}
