/*
 * Acts as the local counterpart of one data supplier instance behind a ReadServiceProxy,
 * forwarding reads, paging, stepping and data requests tagged with the instance id so the service
 * can tell suppliers apart. It owns an InfoManagerProxy for its display. Settings set locally on
 * that manager reach the service through the manager's NotifyProxy event, which _SetInfo
 * serializes and sends. At construction and on each Refresh it pulls only the as-recorded montages
 * and amplifier setups newer than the last one held, appends them, and assigns the merged
 * collection back to the manager. Close detaches and releases both the service proxy and the
 * manager.
 */
using log4net;
using System;
using System.Linq;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Patient.Extensions;

using Toolbox.Utils;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.ViewModels.Logics
{
    /// <summary>
    /// The data supplier from the local point of view.
    /// </summary>
    public class DataSupplierProxy : IReviewDataSupplier
    {
        static ILog _logger = LogManager.GetLogger(typeof(DataSupplierProxy));

        /// <summary>
        /// Identifies this supplier on the service and is passed with the forwarded calls and info
        /// requests.
        /// </summary>
        readonly Guid _dataSupplierInstanceId;
        /// <summary>
        /// Service connection, which Close sets to null.
        /// </summary>
        ReadServiceProxy _proxy;

        //Local
        InfoManagerProxy _infoManager;

        readonly Guid _supplierTypeId;
        /// <summary>
        /// Raised through OnDataReady; Close removes every handler.
        /// </summary>
        public event Action DataReady;

        /// <summary>
        /// The manager must exist before the first refresh, because the refresh reads its
        /// collections to find where to resume.
        /// </summary>
        public DataSupplierProxy(Guid dataSupplierInstanceId, Guid supplierTypeId, Guid displayId, ReadServiceProxy proxy)
        {
            _dataSupplierInstanceId = dataSupplierInstanceId;
            _proxy = proxy;
            _supplierTypeId = supplierTypeId;

            _infoManager = new InfoManagerProxy(displayId, proxy.ConfigCache);
            // Local settings changes on the manager are forwarded to the service through _SetInfo.
            _infoManager.NotifyProxy += _InfoProxyNotifyProxy;

            _RefreshAsRecordedCollections();
        }

        /// <summary>
        /// Fetches newer as-recorded montages first, then newer amplifier setups.
        /// </summary>
        public void _RefreshAsRecordedCollections(System.Version serverVersion = null)
        {
            _UpdateAsRecordedMontages();
            _UpdateAmpliferSetupCollection();
        }

        private bool IsServerVersionLessThan(System.Version serverVersion, int major, int minor = 0, int build = 0)
        {
            if (serverVersion == null)
            {
                return true;// Signum is not up to date or connection not set.
            }
            
            int serverMajor = serverVersion.Major;
            int serverMinor = serverVersion.Minor;
            int serverBuild = serverVersion.Revision;

            if (serverBuild <= 0) //revision is not used yet by our versioning system
            {
                return false;
            }
            else
            {
                Version signumVersion = new Version(major, minor, build);
                return serverVersion < signumVersion;
            }

        }

        /// <summary>
        /// Asks the service only for setups after the change time of the last one held. With a
        /// missing or empty collection the start stays DateTime.MinValue, so everything is
        /// requested. For example, with three setups held, the ChangeTime of index 2 is the lower
        /// bound. That ChangeTime must have a value, since .Value is read.
        /// </summary>
        private void _UpdateAmpliferSetupCollection()
        {
            DateTime lastAmplifierSetup = DateTime.MinValue;
            if (_infoManager.AmplifierSetupCollection != null && _infoManager.AmplifierSetupCollection.Count > 0)
            {
                int index = _infoManager.AmplifierSetupCollection.Count - 1;
                lastAmplifierSetup = _infoManager.AmplifierSetupCollection[index].ChangeTime.Value;
            }

            // Amplifier setups are requested exam-wide, without this supplier's instance id.
            byte[] collectionBytes = _proxy.GetExamData3(InfoTypes.AmplifierSetupColection, lastAmplifierSetup);
            // Null or empty bytes mean nothing new, and the held collection is left as it is.
            if (collectionBytes != null && collectionBytes.Length > 0)
            {
                //if the _infomanager colleciton is not set copy the new one directly into

                AsRecordedAmplifierSetupCollection newCollection = new AsRecordedAmplifierSetupCollection();
                // The held collection is cloned so new entries are added to a copy, and the
                // manager receives the merged result in one assignment.
                if (_infoManager.AmplifierSetupCollection != null)
                    newCollection = Tools.Clone(_infoManager.AmplifierSetupCollection);

                var newAmpSetups = Tools.DataContractDeserialize<AsRecordedAmplifierSetupCollection>(collectionBytes);
                foreach (var setup in newAmpSetups)
                {
                    newCollection.Add(setup);
                }

                _infoManager.AmplifierSetupCollection = newCollection;
            }
        }

        /// <summary>
        /// Uses the same incremental scheme as amplifier setups, keyed on the last montage's
        /// ChangeTime, but requests the montages for this supplier instance.
        /// </summary>
        void _UpdateAsRecordedMontages()
        {
            DateTime start = DateTime.MinValue;
            if (_infoManager.AsRecordedMontage != null && _infoManager.AsRecordedMontage.Count > 0)
            {
                int count = _infoManager.AsRecordedMontage.Count;//We need only to get the last one
                start = _infoManager.AsRecordedMontage[count - 1].ChangeTime;
            }
            var byteArray = _proxy.GetInfo(InfoTypes.AsRecordedMontageCollection, _dataSupplierInstanceId, start);
            if (byteArray != null && byteArray.Length > 0)
            {
                // Built from the current montages, so the fetched ones are appended after them.
                var newCollection = new AsRecordedMontageCollection(_infoManager.AsRecordedMontage);
                var newAsRecordedMontages = Tools.DataContractDeserialize<AsRecordedMontageCollection>(byteArray);

                foreach (var montage in newAsRecordedMontages)
                {
                    newCollection.Add(montage);
                }
                // Going through the InfoManagerProxy setter wires change tracking on each montage,
                // so held montages must not be edited in place afterwards.
                _infoManager.AsRecordedMontage = newCollection;
            }
        }
        /// <summary>
        /// Only settings infos are pushed to the service; other info kinds raised by the manager
        /// are ignored.
        /// </summary>
        void _InfoProxyNotifyProxy(object sender, InfoChangedEventArgs e)
        {
            if (e.Info is ISettingsInfo)
                _SetInfo(e.Info as ISettingsInfo);
        }
        #region IDataSupplier

        /// <summary>
        /// These IDataSupplier members forward to the service, tagged with this instance's id.
        /// </summary>
        public bool ASyncRead(DateTime start, TimeSpan duration)
        {
            return _proxy.ASyncRead(start, duration, _dataSupplierInstanceId);
        }

        public double MilliSecondsPerRead
        {
            get { return _proxy.GetMilliSecondsPerRead(_dataSupplierInstanceId); }
        }

        public void Clear()
        {
            _proxy.Clear(_dataSupplierInstanceId);
        }
        public Signum.Data.Packets.IPacket[] Read(DateTime start, TimeSpan duration)
        {
            return _proxy.Read(start, duration, _dataSupplierInstanceId);
        }

        public void AutoPage(DateTime start, TimeSpan duration, int direction)
        {
            _proxy.AutoPage(start, duration, direction, _dataSupplierInstanceId);
        }

        public void Stop()
        {
            _proxy.Stop(_dataSupplierInstanceId);
        }

        public IPacket[] Current
        {
            get { return _proxy.GetCurrent(_dataSupplierInstanceId); }
        }

        /// <summary>
        /// Lets the owner raise DataReady; nothing happens when no handler is attached.
        /// </summary>
        public void OnDataReady()
        {
            if (DataReady != null)
                DataReady();
        }

        /// <summary>
        /// Returns 0 instead of calling the service once Close has cleared the proxy.
        /// </summary>
        public int MoveNext()
        {
            return _proxy == null ? 0 : _proxy.MoveNext(_dataSupplierInstanceId);
        }

        /// <summary>
        /// Serializes the info with the data-contract type the service expects and sends it under
        /// its info type. Label collections are serialized as LabelCollection and sent under
        /// LabelCollectionInfo. Every other info uses the cache type mapped from its InfoType.
        /// Failures are logged and rethrown to whoever called the manager's SetInfo.
        /// </summary>
        private void _SetInfo(ISettingsInfo info)
        {
            try
            {
                byte[] bytes = null;

                if (info is LabelCollection)
                {
                    bytes = Tools.DataContractSerialize(info, typeof(LabelCollection), false);
                    _proxy.SetInfo(bytes, InfoTypes.LabelCollectionInfo, _dataSupplierInstanceId);
                }
                else
                {
                    var cacheType = InfoTypes.GetCacheTypeFromInfoType(info.InfoType);
                    bytes = Tools.DataContractSerialize(info, cacheType, false);
                    _proxy.SetInfo(bytes, info.InfoType, _dataSupplierInstanceId);
                }
            }
            catch (Exception e)
            {
                _logger.Error("DataSupplierProxy.SetInfo: ", e);
                throw;
            }
        }

        public bool Open(Guid examId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tells the service to close this instance first, then unhooks from and closes the manager
        /// before dropping references, so no later manager event reaches a closed supplier.
        /// </summary>
        public void Close()
        {
            _proxy.Close(_dataSupplierInstanceId);

            if (_infoManager != null)
            {
                _infoManager.NotifyProxy -= _InfoProxyNotifyProxy;
                _infoManager.Close();
            }

            _proxy = null;
            _infoManager = null;
            DataReady = null;
        }

        public IInfoManager InfoManager
        {
            get { return _infoManager; }
        }

        public Guid DisplayId
        {
            get { return _infoManager.DisplayId; }
        }

        /// <summary>
        /// Servers id such as windaq::wdq::device::daq::waveform::wdr generated inside C++ class Device.(The portable device header)
        /// </summary>
        public Guid DataSupplierTypeId
        {
            get { return _supplierTypeId; }
        }

        public Montage PrepareTransformation(Guid transformationId, MontageTrace[] traces)
        {
            throw new NotImplementedException();//must be done in old signum specific way!
        }

        /// <summary>
        /// Only the as-recorded collections are refreshed, whatever the refresh type.
        /// </summary>
        public void Refresh(RefreshTypes refreshType, System.Version serverVersion)
        {
            _RefreshAsRecordedCollections(serverVersion);
        }

        /// <summary>
        /// The service fills originalsize.
        /// </summary>
        public byte[] GetData(int dataType, out int originalsize)
        {
            return _proxy.GetData(dataType, _dataSupplierInstanceId, out originalsize);
        }
        #endregion
    }
}
