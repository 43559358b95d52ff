/*
 * Outcomes a single adapter read attempt can report, kept internal.
 */
using System;

namespace WiBNAccess.TxAdapters
{
    internal enum Read_Result
    {
        PortNull,
        PortNotOpen,
        DataRead,
        NoDataAvailable,
        Exception
    }
}
