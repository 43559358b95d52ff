/*
 * Tracks edits to the as-recorded montage by keeping an edited montage and an all-channel control
 * received through _SetInfo. When nothing is held, it reads both from the recorded collection for
 * the requested time and display. AsRecordedMontages must be set before _GetMontage or
 * GetAllChannelInfo fall back to that collection. The notch frequency from the last channel info
 * survives Reset, and it is applied to every channel control that is returned.
 */
using System;

using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    public class AsRecordedLogics : ARecordedMontageLogicsBase
    {
        private AsRecordedMontageCollection _asRecorded;
        private Montage _modifiedAsRecordeMontage;
        private AllChannelControl _allChannelControl;
        private NotchFrequency _notchFrequency;
        private bool _hasNotchFrequency;

      
        public AsRecordedLogics()
        {
        }

        /// <summary>
        /// True once an edited montage or a channel control has been received through _SetInfo;
        /// Reset clears both.
        /// </summary>
        public bool IsAsRecordedModified
        {
            get { return _modifiedAsRecordeMontage != null || _allChannelControl != null; }
        }

        /// <summary>
        /// Drops the held edits so later reads come from the recorded collection again; the saved
        /// notch frequency and _inRecordedMontage are left as they were.
        /// </summary>
        public void Reset()
        {
            _modifiedAsRecordeMontage = null;
            _allChannelControl = null;
        }

        public bool IsAsRecordedUnChanged
        {
            get 
            {
                return _inRecordedMontage && !IsAsRecordedModified; 
            }
        }

        public bool InAsRecorded
        {
            get { return _inRecordedMontage; }
            set { _inRecordedMontage = true; }
        }



        /// <summary>
        /// A cached edited montage is returned as is. Otherwise the recorded montage is fetched for
        /// the requested time and display.
        /// </summary>
        protected override Montage _GetMontage(DateTime dateTime, Guid displayId)
        {
            return _modifiedAsRecordeMontage ?? _asRecorded.GetMontage(dateTime, displayId, true);
        }

        public AllChannelControl GetAllChannelInfo(DateTime dateTime, Guid displayId)
        {
            AllChannelControl allChControl;
            if (_allChannelControl != null)
            {
                allChControl = _allChannelControl;
            }
            else
            {
                allChControl = _asRecorded.GetAllChannelControl(dateTime, displayId);
            }
            // The saved notch frequency is written into whichever object is returned, including
            // one taken from the recorded collection, so it persists after Reset.
            if (_hasNotchFrequency)
            {
                allChControl.NotchFrequencyEnum = _notchFrequency;
            }
            return allChControl;
        }

        protected override bool _SetInfo(ISettingsInfo info)
        {
            // Base handling runs first; if it rejects the info, nothing here changes.
            if (!base._SetInfo(info))
            {
                return false;
            }
            if (info.InfoType == InfoTypes.MontageInfo)
            {
                // The first montage info only switches into as-recorded mode. A montage that
                // arrives while already in that mode is kept as the edit and restamped with the
                // as-recorded id, so it agrees with _MontageId.
                if (_inRecordedMontage)
                {
                    _modifiedAsRecordeMontage = info as Montage;
                    _modifiedAsRecordeMontage.MontageId = Montage.AsRecordedMontageId;
                }

                _inRecordedMontage = true;
                return true;
            }
            if (info.InfoType == InfoTypes.AllChannelInfo)
            {
                _allChannelControl = info as AllChannelControl;
                if (_allChannelControl != null)
                {
                    _notchFrequency = _allChannelControl.NotchFrequencyEnum;
                    _hasNotchFrequency = true;
                }
                return true;
            }
            return false;
        }

        public AsRecordedMontageCollection AsRecordedMontages
        {
            get { return _asRecorded; }
            set { _asRecorded = value; }
        }

        protected override Guid _MontageId
        {
            get
            {
                return Montage.AsRecordedMontageId;
            }
        }
    }
}
