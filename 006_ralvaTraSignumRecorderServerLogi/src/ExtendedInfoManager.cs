/*
 * Keeps the latest value of each non-setting info type for a display and passes setting infos to
 * the base InfoManager. SetInfo stores each info under its InfoType, and camera device statuses
 * are also kept under their camera URL. It then raises the change notification through
 * _SendInfoChanged. GetInfo returns the stored value and ignores the time argument; when that
 * value is a video description, each camera in it first gets the latest status recorded for its
 * address. Types never stored here go to the base lookup with the time.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    public class ExtendedInfoManager : InfoManager
    {
        #region Fields

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ExtendedInfoManager));

        /// <summary>
        /// Latest info per InfoType; setting infos are never put here.
        /// </summary>
        private ConcurrentDictionary<Guid, Patient.Extensions.IInfoBase> _extendedInfos;

        /// <summary>
        /// Latest camera status per camera URL, later copied onto matching video description
        /// cameras.
        /// </summary>
        private ConcurrentDictionary<string , CameraDeviceStatus> _cameraDeviceStatusDict =
            new ConcurrentDictionary<string, CameraDeviceStatus>();

        #endregion Fields

        #region Constructors

        public ExtendedInfoManager( Guid displayId )
            : base( displayId )
        {
            _extendedInfos = new ConcurrentDictionary<Guid, Patient.Extensions.IInfoBase>();
        }

        #endregion Constructors

        #region Methods

        public override void SetInfo(Patient.Extensions.IInfoBase info)
        {
            // Route setting infos to the base class
            if (info is ISettingsInfo)
            {
                base.SetInfo(info as ISettingsInfo);
                return;
            }

            try
            {
                // Both branches leave exactly one entry per type, holding the newest info, so the
                // last SetInfo for a type wins.
                if (!_extendedInfos.ContainsKey(info.InfoType))
                {
                    _extendedInfos.TryAdd(info.InfoType, info);
                }
                else
                {
                    _extendedInfos[info.InfoType] = info;
                }
                if (info.InfoType == InfoTypes.CameraDeviceStatus)
                {
                    var camDeviceStatus = info as CameraDeviceStatus;
                    if (_cameraDeviceStatusDict.ContainsKey(camDeviceStatus.CameraUrl))
                    {
                        _cameraDeviceStatusDict[camDeviceStatus.CameraUrl] = camDeviceStatus;
                    }
                    else
                    {
                        _cameraDeviceStatusDict.TryAdd(camDeviceStatus.CameraUrl, camDeviceStatus);
                    }
                }
                // The notification comes only after both dictionaries are updated, so a handler
                // that calls GetInfo on this thread sees the new value.
                _SendInfoChanged(info.InfoType, info);
            }
            catch (Exception e)
            {
                // The error is logged, then rethrown so the caller still sees the failure.
                _logger.Error("_SetInfo", e);
                throw;
            }
        }

        public override Patient.Extensions.IInfoBase GetInfo( Guid infoType, DateTime time)
        {
            if (_extendedInfos.ContainsKey(infoType))
            {
                var infoBase = _extendedInfos[infoType];
                try
                {
                    if (infoType == InfoTypes.VideoDescription)
                    {
                        var videoDescription = infoBase as VideoDescription;
                        // This changes the stored description itself. With statuses for URLs A and
                        // B and cameras A and C, only camera A gets a PTZStatus; C keeps whatever
                        // it had.
                        foreach (var camdesc in _cameraDeviceStatusDict.Values) {
                            var ccam = videoDescription?.CameraDescriptions.FirstOrDefault(x => x.CameraAddress == camdesc?.CameraUrl);
                            if (ccam != null)
                            {
                                ccam.PTZStatus = camdesc;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure here is only logged, and the description is still returned as
                    // stored.
                    _logger.Error(e);
                }
                return infoBase;
            }
            else
            {
                return base.GetInfo(infoType, time);
            }
        }
        #endregion Methods
    }
}
