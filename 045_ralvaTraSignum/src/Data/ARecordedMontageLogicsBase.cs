/*
 * Serves the montage for a given time and display through a protected override, and tracks whether
 * a recorded montage is in use. Public methods only forward to the protected ones. A montage info
 * whose id differs from the subclass's montage id clears the flag and is rejected, while every
 * other info is accepted.
 */
using ralvaTra.Patient.Data;
using System;

namespace ralvaTra.Signum.Data
{
    public abstract class ARecordedMontageLogicsBase
    {
        /// <summary>
        /// Only cleared in this class; volatile makes a clear made on one thread visible to readers
        /// on others.
        /// </summary>
        protected volatile bool _inRecordedMontage;

        protected abstract Guid _MontageId { get; }

        protected abstract Montage _GetMontage(DateTime timestamp, Guid displayId);

        public Montage GetMontage(DateTime timestamp, Guid displayId)
        {
            return _GetMontage(timestamp, displayId);
        }

        public bool SetInfo(ISettingsInfo info)
        {
            return _SetInfo(info);
        }

        protected virtual bool _SetInfo(ISettingsInfo info)
        {
            if (info.InfoType == InfoTypes.MontageInfo && (info as Montage).MontageId != _MontageId)
            {
                _inRecordedMontage = false;
                return false;
            }

            return true;
        }
    }
}
