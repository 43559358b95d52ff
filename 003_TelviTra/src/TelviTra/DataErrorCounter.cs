/*
 * Counts errors over a sliding one-minute window. AddError appends the current UTC time, and both
 * adding and counting first drop timestamps older than one minute from the front of the list.
 */
using System;
using System.Collections.Generic;

namespace TelviTra
{
    public class DataErrorCounter
    {
        public void AddError()
        {
            _RemoveOldErrors();
            _dataErrors.Add(DateTime.UtcNow);
        }
        public int GetLastMinuteErrorCount()
        {
            _RemoveOldErrors();
            return _dataErrors.Count;
        }
        protected void _RemoveOldErrors()
        {
            while (_dataErrors.Count > 0)
            {
                // Entries are appended in time order, so the first entry that is still within one
                // minute ends the scan. With errors at 0 s, 30 s and 70 s, a count at 75 s drops
                // only the 0 s entry and returns 2; an entry exactly one minute old is still
                // counted.
                if ((DateTime.UtcNow - _dataErrors[0]).TotalMinutes <= 1.0)
                {
                    break;
                }
                _dataErrors.RemoveAt(0);
            }
        }
        public void ClearErrors()
        {
            _dataErrors.Clear();
        }
        protected List<DateTime> _dataErrors = new List<DateTime>();
    }
}
