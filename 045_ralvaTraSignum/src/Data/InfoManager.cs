#region usings

using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Threading;
using ralvaTra.Patient.Extensions.Enums;
using log4net;
using ralvaTra.Patient.Extensions;

#endregion

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Holds the latest settings info per info type for one display, and redirects montage and
    /// channel lookups to the as-recorded or input montage data when that mode is active.
    /// </summary>
    public class InfoManager : IInfoManager
    {
        protected static ILog _logger = LogManager.GetLogger(typeof (InfoManager));

        protected Dictionary<Guid, ISettingsInfo> _infos;

        /// <summary>
        /// Guards the info dictionary; the change event is raised outside the lock in the setters.
        /// </summary>
        private ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        protected AsRecordedLogics _asRecorded;

        protected Guid _displayId;

        protected AsRecordedAmplifierSetupCollection _amplifierSetupCollection;

        protected bool _getInputMontage;

        public event EventHandler<InfoChangedEventArgs> InfoChanged;

        #region Properties

        public virtual AsRecordedMontageCollection AsRecordedMontage
        {
            get { return _asRecorded.AsRecordedMontages; }
            set { _asRecorded.AsRecordedMontages = value; }
        }

        public AsRecordedAmplifierSetupCollection AmplifierSetupCollection 
        {
            get { return _amplifierSetupCollection; }
            set { _amplifierSetupCollection = value; }
        }

        public Guid DisplayId 
        {
            get { return _displayId; }
        }

        #endregion

        public InfoManager(Guid displayId)
        {
            _infos = new Dictionary<Guid, ISettingsInfo>();
            _displayId = displayId;
            _asRecorded = new AsRecordedLogics();
        }


        public virtual void SetInfo(IInfoBase sInfo)
        {
            // Anything that is not a settings info is ignored without notice.
            var info = sInfo as ISettingsInfo;

            if (info == null)
                return;

            // avoid setting objects like Toolbox Guids etc. 

            info = info.Clone() as ISettingsInfo; // always be sure to use a  clone as 

            // Switching to as-recorded mode stores nothing; it only pushes the montage valid at
            // the requested timestamp to listeners.
            if (info.InfoType == InfoTypes.UseAsRecordedMontage)
            {
                var useinfo = info as UseAsRecordedInfo;

                if (useinfo.Reset) _asRecorded.Reset();

                _asRecorded.InAsRecorded = true;

                var montage = _asRecorded.GetMontage(useinfo.Timestamp, _displayId);

                _SendInfoChanged(InfoTypes.MontageInfo, montage);

                // if we approach the asrecorded editor first time we have to load the all channel info to make it work...
                // with this maneuver we just have to retrieve it the first time, and the rest of the time always...the arc changes....(O:
                if (useinfo.LoadAllChannelInfo)
                {
                    var ach = _asRecorded.GetAllChannelInfo(useinfo.Timestamp, _displayId);
                    _SendInfoChanged(InfoTypes.AllChannelInfo, ach);
                }

                return;

            }
            else if (info.InfoType == InfoTypes.MontageInfo)
            {
                // Check if it is missing.
                var montageInfo = info as Montage;

                // An input montage request is answered from the amplifier setups at the montage's
                // change time and keeps later montage reads on that source until another montage
                // type is set.
                if (montageInfo.MontageId == Montage.InputMontageId && _amplifierSetupCollection != null)
                {
                    // Input Montage - look it up in the amplifier setup collection list
                    _getInputMontage = true;
                    montageInfo = _amplifierSetupCollection.GetInputMontage(montageInfo.ChangeTime);

                    _SetInfo(montageInfo);
                    return;
                }
                else if (montageInfo.MontageId == Montage.AsRecordedMontageId)
                {
                    _getInputMontage = false;
                    // As Recorded Montage - look it up
                    if (montageInfo.Traces.Count == 0 && _asRecorded.AsRecordedMontages != null)
                    {
                        // When as-recorded montages are missing the placeholder is neither stored
                        // nor announced, only logged.
                        if (_asRecorded != null &&
                            _asRecorded.AsRecordedMontages != null)
                        {
                            montageInfo =
                                _asRecorded.AsRecordedMontages.GetMontage(montageInfo.ChangeTime, _displayId, true);

                            _SetInfo(montageInfo);
                            return;
                        }
                        _logger.Warn("_asRecorded.AsRecordedMontages is empty");
                        return;
                    }
                }
                else
                {
                    _getInputMontage = false;
                }
            }
            _SetInfo(info);
        }

        /// <summary>
        /// Lets the as-recorded logic take the info first; the entry is stored in the dictionary
        /// either way, so reads outside as-recorded mode still find it.
        /// </summary>
        protected void _SetInfo(ISettingsInfo info)
        {
            try
            {
                _lock.EnterWriteLock();

                // when we  are in AsRecordMode we have to redirect - but not always: 
                // if the asrecordmode changed we have to get the right Info
                // if we requested it then yes, otherwise
                // if not, then we are in the object mode and are only looking it up...

                
                    if (!_asRecorded.SetInfo(info))
                        _infos[info.InfoType] = info;
                    else
                    {
                        if (!_infos.ContainsKey(info.InfoType))
                            _infos.Add(info.InfoType, info);
                        else
                            _infos[info.InfoType] = info;
                    }
                

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
            finally
            {
                // The lock is released before the event fires, so handlers may call back into this
                // manager; the event is raised even when storing threw.
                _lock.ExitWriteLock();
                _SendInfoChanged(info.InfoType, info);
            }
        }

        protected void _SendInfoChanged(Guid infoType, IInfoBase info)
        {
            if (InfoChanged != null)
            {
                InfoChanged(this, new InfoChangedEventArgs(infoType, info));
            }
        }

        public virtual IInfoBase GetInfo(Guid infoType, DateTime time)
        {
            try
            {
                // Holds the write lock because the redirect branches write the dictionary, so
                // a refreshed montage replaces the stored one for every later reader.
                _lock.EnterWriteLock();

                // As-recorded mode takes priority over the input montage flag.
                if (_asRecorded.InAsRecorded && infoType == InfoTypes.MontageInfo)
                {
                    _infos[InfoTypes.MontageInfo] = _asRecorded.GetMontage(time, _displayId);
                }
                else if (_asRecorded.InAsRecorded && infoType == InfoTypes.AllChannelInfo)
                {
                    _infos[InfoTypes.AllChannelInfo] = _asRecorded.GetAllChannelInfo(time, _displayId);
                }
                else if (infoType == InfoTypes.MontageInfo && _getInputMontage)
                {
                    _infos[InfoTypes.MontageInfo] = _amplifierSetupCollection.GetInputMontage(time);
                    
                }

                // first check if we updated the requested info, then proceed....
                if (_infos.ContainsKey(infoType))
                    return _infos[infoType];
                // An info type that was never set yields null, not an exception.
                return null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public bool IsAsRecordedModified {  get { return _asRecorded.IsAsRecordedModified; } }
        public bool InAsRecorded { get { return _asRecorded.InAsRecorded; } }

        /// <summary>
        /// After closing, the dictionary and as-recorded data are gone, so any further set or get
        /// call fails.
        /// </summary>
        public void Close()
        {
            try
            {
                _lock.EnterWriteLock();
                _asRecorded = null;
                _infos.Clear();
                _infos = null;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }


    }
}
