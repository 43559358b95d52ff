/*
 * Connects to the remote configuration server and either wraps it as a configuration cache or
 * synchronises amplifier unit records between the local configuration and the server. Every entry
 * point takes the server URL, identity and access code from the patient state, opens a reader
 * channel and wraps it in a read-service proxy. The reader is handed back through an out
 * parameter, so the caller can close it. UpdateAmpUnitInfos compares records in both directions,
 * with the newer LastUpdated winning. It saves local changes first, then deletes and uploads on
 * the server, and always closes the channel.
 */
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using log4net;
using System;
using ralvaTra.Signum.LittleHelper.Wcf;
using ralvaTra.Signum.ViewModels.Logics;
using Toolbox.Utils;
using System.Linq;
using System.ServiceModel;

namespace ralvaTra.Signum.ViewModels
{
    public class RemoteConfigHelper
    {
        private static ILog _logger = LogManager.GetLogger(typeof(RemoteConfigHelper));
        /// <summary>
        /// The proxy receives the patient state's user-group lookup and server-version comparison,
        /// then is initialised over the remote cache with false.
        /// </summary>
        public static IConfigCacheProxy GetRemoteConfig(PatientStateManager patientState, SignumStateManager state, out IReader reader)
        {
            var remoteConfigCache = GetRemoteConfigHost(patientState, state, out reader);
            var configCacheProxy = new ConfigCacheProxy(patientState.GetUserGroups, patientState.IsServerVersionLessThan);
            ((IConfigCacheProxy)configCacheProxy).Initialize(remoteConfigCache, false);
            return configCacheProxy;
        }

        /// <summary>
        /// Identical to GetRemoteConfig except that Initialize receives true.
        /// </summary>
        public static IConfigCacheProxy GetRemoteConfigAll(PatientStateManager patientState, SignumStateManager state, out IReader reader)
        {
            var remoteConfigCache = GetRemoteConfigHost(patientState, state, out reader);
            var configCacheProxy = new ConfigCacheProxy(patientState.GetUserGroups, patientState.IsServerVersionLessThan);
            ((IConfigCacheProxy)configCacheProxy).Initialize(remoteConfigCache, true);
            return configCacheProxy;
        }

        /// <summary>
        /// The reader returned here stays open; the caller owns it and must close it.
        /// </summary>
        public static IConfigCache GetRemoteConfigHost(PatientStateManager patientState, SignumStateManager state, out IReader reader)
        {
            var remoteServer = patientState.GetRemoteServerUrl(out var remoteServerIdentity);
            var accessCode = patientState.RequestRemoteCacheAccess();

            reader = ReaderConnectionHelper.CreateReaderConnection(remoteServer, accessCode, remoteServerIdentity);

            return new ReadServiceProxy(reader, state);
        }

        public static void UpdateAmpUnitInfos(PatientStateManager patientState, SignumStateManager state)
        {
            IReader reader = null;
            IConfigCache readServiceProxy = null;
            try
            {
                readServiceProxy = GetRemoteConfigHost(patientState, state, out reader);

                // Picks the amplifier unit group from the returned type-and-items pairs. The
                // result is null when the server sends no such group, and the later
                // null-conditional lookups rely on that.
                var ampUnitInfos = readServiceProxy.GetConfigInfos22(InfoTypes.AmplifierUnitInfo)
                                            .FirstOrDefault(f => f.Item1 == InfoTypes.AmplifierUnitInfo)?
                                            .Item2.Cast<AmplifierUnitInfo>()
                                            .ToArray();

                var addedAmpUnits = new System.Collections.Generic.List<AmplifierUnitInfo>();
                var removeAmpUnits = new System.Collections.Generic.List<AmplifierUnitInfo>();

                // The shared flag stays set for the whole sync and is reset in finally, so it
                // cannot stay on after an exception.
                InfoTypes.DoNotSetLastUpdatedOnChange = true;

                // Server records are matched by AmplifierUnitId first, then by serial number.
                // Example: local S1 with id A updated at 10:00 and server S1 with id B updated at
                // 09:00 queues B for deletion and A for upload. If the server copy were newer,
                // nothing is queued. When the server returned no group, every local unit is queued
                // for upload.
                foreach (var localAmpUnit in state.ConfigCache.AmplifierUnitsEditable)
                {
                    var serverAmpUnit = ampUnitInfos?.FirstOrDefault(s => s.AmplifierUnitId == localAmpUnit.AmplifierUnitId);
                    if (serverAmpUnit == null)
                    {
                        var sameSerialNumber = ampUnitInfos?.FirstOrDefault(s => s.SerialNumber == localAmpUnit.SerialNumber);
                        if (sameSerialNumber == null)
                        {
                            _logger.Debug($"Add remote AmplifierUnitInfo - {localAmpUnit.SerialNumber}, {localAmpUnit.AmplifierUnitId}");
                            addedAmpUnits.Add(localAmpUnit);
                        }
                        else if (localAmpUnit.LastUpdated > sameSerialNumber.LastUpdated)
                        {
                            _logger.Debug($"Remove remote AmplifierUnitInfo - {sameSerialNumber.SerialNumber}, {sameSerialNumber.AmplifierUnitId}");
                            removeAmpUnits.Add(sameSerialNumber);
                            _logger.Debug($"Add remote AmplifierUnitInfo - {localAmpUnit.SerialNumber}, {localAmpUnit.AmplifierUnitId}");
                            addedAmpUnits.Add(localAmpUnit);
                        }
                    }
                    else if (!localAmpUnit.Equals(serverAmpUnit))
                    {
                        if (localAmpUnit.LastUpdated > serverAmpUnit.LastUpdated)
                        {
                            _logger.Debug($"Update remote AmplifierUnitInfo - {localAmpUnit.SerialNumber}, {localAmpUnit.AmplifierUnitId}");
                            addedAmpUnits.Add(localAmpUnit);
                        }
                    }
                }

                var update = false;
                if (ampUnitInfos != null)
                {
                    // Updating local settings
                    foreach (var srvAmpUnit in ampUnitInfos)
                    {
                        // This pass matches by UniqueId, while the upload pass matched by
                        // AmplifierUnitId. The serial-number fallback and the newer-wins rule
                        // mirror it.
                        var localAmpUnit = state.ConfigCache.AmplifierUnitsEditable.FirstOrDefault(u => u.UniqueId == srvAmpUnit.UniqueId);
                        if (localAmpUnit == null)
                        {
                            var sameSerialNumber = state.ConfigCache.AmplifierUnitsEditable.FirstOrDefault(s => s.SerialNumber == srvAmpUnit.SerialNumber);
                            if (sameSerialNumber == null)
                            {
                                _logger.Debug($"Add local AmplifierUnitInfo - {srvAmpUnit.SerialNumber}, {srvAmpUnit.AmplifierUnitId}");
                                // ImportSetting reports whether it changed anything. ORing keeps
                                // update true once any import did.
                                update |= state.ConfigCache.ImportSetting(srvAmpUnit);
                            }
                            else if (srvAmpUnit.LastUpdated > sameSerialNumber.LastUpdated)
                            {
                                _logger.Debug($"Remove local AmplifierUnitInfo - {sameSerialNumber.SerialNumber}, {sameSerialNumber.AmplifierUnitId}");
                                // The older local record with the same serial is dropped before
                                // the server's record is imported in its place.
                                state.ConfigCache.AmplifierUnitsEditable.Remove(sameSerialNumber);
                                _logger.Debug($"Add local AmplifierUnitInfo - {srvAmpUnit.SerialNumber}, {srvAmpUnit.AmplifierUnitId}");
                                update |= state.ConfigCache.ImportSetting(srvAmpUnit);
                            }
                        }
                        else if (!localAmpUnit.Equals(srvAmpUnit))
                        {
                            if (srvAmpUnit.LastUpdated > localAmpUnit.LastUpdated)
                            {
                                _logger.Debug($"Update local AmplifierUnitInfo - {srvAmpUnit.SerialNumber}, {srvAmpUnit.AmplifierUnitId}");
                                update |= state.ConfigCache.ImportSetting(srvAmpUnit, localAmpUnit);
                            }
                        }
                    }

                    if (update)
                    {
                        // Local settings are saved only when an import reported a change.
                        state.ConfigCache.SaveConfigInfoes(new System.Collections.Generic.List<Guid>() { InfoTypes.AmplifierUnitInfo });
                    }
                }

                // Server deletions are applied and saved before the additions are sent.
                if (removeAmpUnits.Count > 0)
                {
                    foreach (var ampUnit in removeAmpUnits)
                    {
                        readServiceProxy.Delete(ampUnit);
                    }
                    readServiceProxy.SaveConfigInfoes(new System.Collections.Generic.List<Guid>() { InfoTypes.AmplifierUnitInfo });
                }

                //Adding missing local settings to server
                if (addedAmpUnits.Count > 0)
                {
                    // New and updated records both go through ApplyConfigInfos, followed by a save
                    // of the amplifier unit type.
                    readServiceProxy.ApplyConfigInfos(addedAmpUnits.ToArray());
                    readServiceProxy.SaveConfigInfoes(new System.Collections.Generic.List<Guid>() { InfoTypes.AmplifierUnitInfo });
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller gets no sign that the sync
                // stopped partway.
                _logger.Error("UpdateAmpUnitInfos failed. Error: ", ex);
            }
            finally
            {
                // Runs on success and failure alike: it clears the flag, disposes the proxy if it
                // supports that, and closes the reader channel.
                InfoTypes.DoNotSetLastUpdatedOnChange = false;
                (readServiceProxy as IDisposable)?.Dispose();
                WcfHelper.CloseCommunicationObject(reader as ICommunicationObject, 2);
            }
        }
    }
}
