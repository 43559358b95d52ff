/*
 * Tracks which licensed features are allowed for the Acquire client and exchanges them as
 * LicenseInfo packets. Initialize asks the data source about each feature for the desktop server
 * id, while InitializeRemoteLicense sets a fixed grant without asking the source. GetPacket turns
 * the current permissions into a LicenseInfo. Push applies an incoming LicenseInfo, so permissions
 * can come from the source or from another peer. Apart from Push, the IProcessor members do
 * nothing, return empty results or throw NotSupportedException.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Signum.VitalSigns.CMS;

using log4net;
using System;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Windows.Media.TextFormatting;
using Toolbox.VideoServiceLogics;

namespace ralvaTra.Acquire.ViewModels
{
    public class AcquireLicenseClient : LicenseClient, IProcessor, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AcquireLicenseClient));
        /// <summary>
        /// Supplies the desktop server id used by Initialize and the recorder serial number sent in
        /// GetPacket.
        /// </summary>
        private PatientStateManager _proxy;

        public AcquireLicenseClient(PatientStateManager proxy, IPatientData source) : base(source)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// The lock is taken around base initialization and the feature queries, so readers don't
        /// see a half-updated set. The overload called below locks this again, which is allowed
        /// because Monitor locks are re-entrant on the same thread.
        /// </summary>
        public override void Initialize()
        {
            lock (this)
            {
                base.Initialize();
                var serverId = _proxy.DesktopServerId;

                // A missing server id is an error here, unlike the overload, which logs its
                // failures.
                if (serverId == null)
                    throw new InvalidOperationException(@"Acquire system server id is missing!");

                Initialize(serverId);
            }
        }

        /// <summary>
        /// Grants RemoteAcquisition, Trend and RemoteControl, and denies ExtVitalSigns and
        /// NirsAcquisition. SleepAcquisition and Bsn are not touched and keep their previous
        /// values.
        /// </summary>
        public void InitializeRemoteLicense()
        {
            lock (this)
            {
                base._UpdateFeatures(Patient.Data.Features.RemoteAcquisition, isAllowed: true);
                base._UpdateFeatures(Patient.Data.Features.Trend, isAllowed: true);
                base._UpdateFeatures(Patient.Data.Features.RemoteControl, isAllowed: true);
                base._UpdateFeatures(Patient.Data.Features.ExtVitalSigns, false);
                base._UpdateFeatures(Patient.Data.Features.NirsAcquisition, false);
            }
        }

        /// <summary>
        /// Asks the source about each feature in turn. Without a source nothing changes. If a query
        /// throws, the error is logged, and the features already updated keep their new values
        /// while the rest keep their old ones.
        /// </summary>
        public void Initialize(Guid? serverId)
        {
            try
            {
                if (_source == null)
                    return;

                lock (this)
                {
                    _UpdateFeatures(Patient.Data.Features.RemoteAcquisition, serverId);
                    _UpdateFeatures(Patient.Data.Features.Trend, serverId);
                    _UpdateFeatures(Patient.Data.Features.RemoteControl, serverId);
                    _UpdateFeatures(Patient.Data.Features.ExtVitalSigns, serverId);
                    _UpdateFeatures(Patient.Data.Features.NirsAcquisition, serverId);
                    _UpdateFeatures(Patient.Data.Features.SleepAcquisition, serverId);
                    _UpdateFeatures(Patient.Data.Features.Bsn, serverId);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("AcquireLicenseClient failed to initalize allowed features. ", ex);
            }
        }

        /// <summary>
        /// serverId.Value throws for a null id. That exception is caught and logged by
        /// Initialize(Guid?), so a null id leaves every feature unchanged.
        /// </summary>
        private void _UpdateFeatures(Patient.Data.Features feature, Guid? serverId)
        {
            var value = _source.IsAllowed2(feature.ToString(), serverId.Value);
            base._UpdateFeatures(feature, value);
        }

        /// <summary>
        /// Built from the current permissions without taking the lock. RemoteAcquisition is sent as
        /// HasVideoLicense, the same pairing that _ProcessLicenseInfo reads back.
        /// </summary>
        public LicenseInfo GetPacket()
        {
            return new LicenseInfo
            {
                HasRemoteControlLicense         = IsAllowed(Patient.Data.Features.RemoteControl),
                HasTrendLicense                 = IsAllowed(Patient.Data.Features.Trend),
                HasVideoLicense                 = IsAllowed(Patient.Data.Features.RemoteAcquisition),
                HasExtVitalSignsLicense         = IsAllowed(Patient.Data.Features.ExtVitalSigns),
                HasNirsLicense                  = IsAllowed(Patient.Data.Features.NirsAcquisition),
                HasSleepLicense                 = IsAllowed(Patient.Data.Features.SleepAcquisition),
                RecorderSerialNumber            = _proxy.SerialNumber,
                HasBSNLicense                   = IsAllowed(Patient.Data.Features.Bsn)
            };
        }

        #region IProcessor implementation

        /// <summary>
        /// Accepts every packet and produces no output packets.
        /// </summary>
        public bool Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            packetsOut = new IPacket[0];
            return true;
        }

        public IPacket[] Pull(DateTime start, TimeSpan duration, TimeSpan leftMargin, TimeSpan delay)
        {
            return new IPacket[0];
        }

        /// <summary>
        /// Only packets of type LicenseInfo are handled and others are ignored. Such a packet is
        /// expected to be an InfoPacket that carries a LicenseInfo.
        /// </summary>
        public void Push(IPacket packet)
        {
            if (packet.PacketType != InfoTypes.LicenseInfo)
                return;

            var infoPacket  = packet as Signum.Data.Packets.InfoPacket;
            var license     = infoPacket.Info as LicenseInfo;

            _ProcessLicenseInfo(license);
        }

        /// <summary>
        /// Applies each flag of the packet to its feature under the lock, mirroring GetPacket. A
        /// null license throws inside the try and is only logged.
        /// </summary>
        void _ProcessLicenseInfo(LicenseInfo license)
        {
            try
            {
                lock (this)
                {
                    base._UpdateFeatures(Patient.Data.Features.RemoteControl,   license.HasRemoteControlLicense);
                    base._UpdateFeatures(Patient.Data.Features.Trend,           license.HasTrendLicense);
                    base._UpdateFeatures(Patient.Data.Features.RemoteAcquisition,        license.HasVideoLicense);
                    base._UpdateFeatures(Patient.Data.Features.ExtVitalSigns,   license.HasExtVitalSignsLicense);
                    base._UpdateFeatures(Patient.Data.Features.NirsAcquisition, license.HasNirsLicense);
                    base._UpdateFeatures(Patient.Data.Features.SleepAcquisition, license.HasSleepLicense);
                    base._UpdateFeatures(Patient.Data.Features.Bsn,             license.HasBSNLicense);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("LicenseClienet failed to initialize allowed features. ", ex);
            }
        }

        public void Reset()
        {
            //nothing
        }

        /// <summary>
        /// Margins and raw data are not supported by this processor, so both calls throw.
        /// </summary>
        public void AddMargin(DateTime timeIn, TimeSpan durIn, out DateTime timeOut, out TimeSpan durOut)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }

        public byte[] GetData(int dataTyp, out int originalsize)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// These setters discard what they are given, and the getters always return empty or
        /// default values.
        /// </summary>
        public IInfoManager InfoManager { set { } }

        public string PreProcessDefault => string.Empty;

        public TimeSpan Delay { get => TimeSpan.Zero; set { } }
        public TimeSpan LeftMargin { get => TimeSpan.Zero; set { } }
        public bool UpdatePacketSize { get => false; set { } }
        public IProcessor PreProcessor { get => null; set { } }

        #endregion
    }
}
