/*
 * Backs a settings screen that copies perspectives between a local and a remote config cache. The
 * constructor takes both perspective lists, optionally filtered to one user, and builds two item
 * lists that carry last-updated status. The two commands receive a
 * SelectedPerspectiveItemsForSync, ask for confirmation when a copy would overwrite data, and then
 * run a PerspectiveSynchronizer through SynchronizePerspectives. Each sync, and each change of
 * ShowPerspectivesFilter, rebuilds both item lists through _UpdateLocalAndRemoteItems. Copying to
 * local is refused while recording, and a confirmed copy to local ends by shutting the application
 * down.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Exceptions;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Signum.ViewModels.Settings
{
    /// <summary>
    /// Command parameter that holds the current selections of both lists: copy-to-server reads only
    /// SelectedLocalSettings and copy-to-local reads only SelectedRemoteSettings.
    /// </summary>
    public class SelectedPerspectiveItemsForSync
    {
        public IEnumerable<PerspectiveLastUpdated> SelectedLocalSettings { get; set; }

        public IEnumerable<PerspectiveLastUpdated> SelectedRemoteSettings { get; set; }
    }
    
    public class SyncPerspectivesViewModel : ViewModelBase
    {
        public IConfigCacheProxy LocalConfig { get; }

        public IConfigCacheProxy RemoteConfig { get; }

        /// <summary>
        /// Kept only to derive _serverVersionIsLessThan2_2, which is later passed to the
        /// local-to-server synchronizer.
        /// </summary>
        private Version _serverVersion;
        private bool _serverVersionIsLessThan2_2;
        /// <summary>
        /// Fixed at construction; while true, _CanCopyToLocal always returns false.
        /// </summary>
        private bool _isRecording;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SyncPerspectivesViewModel));
        private string _errorMessage;

        public ObservableCollection<Perspective> LocalPerspectives { get; }
        public PerspectiveSyncItems LocalPerspectivesItems { get; }

        public ObservableCollection<Perspective> RemotePerspectives { get; }
        public PerspectiveSyncItems RemotePerspectivesItems { get; }


        /// <summary>
        /// Each get builds a new CommandParam around the same can-execute and execute methods, so a
        /// binding never holds any state of its own.
        /// </summary>
        public CommandParam CopyToServerCommand
        {
            get
            {
                return new CommandParam(_CanCopyToServer, _ExecuteCopyToServer);
            }
        }
        public CommandParam CopyToLocalCommand
        {
            get
            {
                return new CommandParam(_CanCopyToLocal, _ExecuteCopyToLocal);
            }
        }
        public string ErrorMessage { get { return _errorMessage; } set
            {
                _errorMessage = value;
                _SendPropertyChanged("ErrorMessage");
            }
        }
        /// <summary>
        /// Ids of amplifier descriptions in the local config flagged ForDemo; a remote perspective
        /// whose amplifier is in this list is blocked from copy-to-local.
        /// </summary>
        public List<Guid> AmplifiersNotForProductionIds { get; } = new List<Guid>();
        private ShowPerspectivesFilter _showPerspectivesFilter = ShowPerspectivesFilter.None;

        public SyncPerspectivesViewModel(IConfigCacheProxy localConfig, IConfigCacheProxy remoteConfig, Version serverVersion = null, bool isRecording = false, User loggedInUser = null)
        {
            _isRecording = isRecording;

            if (localConfig == null)
            {
                throw new ArgumentNullException(nameof(localConfig));
            }
            if (remoteConfig == null)
            {
                throw new ArgumentNullException(nameof(remoteConfig));
            }
            LocalConfig = localConfig;
            RemoteConfig = remoteConfig;
            _serverVersion = serverVersion;
            // True when no version is given or it is below 2.2: null gives true, "2.1.5" gives
            // true, and "2.2" or "3.0" gives false.
            _serverVersionIsLessThan2_2 = !(_serverVersion != null && _serverVersion >= new Version("2.2"));

            // With no user, LocalPerspectives is the config's own PerspectivesEditable collection;
            // with a user it is a separate filtered copy, which SynchronizePerspectives relies on
            // when it appends new remote entries.
            if (loggedInUser == null)
            {
                LocalPerspectives = LocalConfig.PerspectivesEditable;
            }
            else
            {
                LocalPerspectives = new ObservableCollection<Perspective>(LocalConfig.PerspectivesEditable.Where(p => p.IsUserAllowed(loggedInUser)));
            }
            _SendPropertyChanged("LocalPerspectives");
            LocalPerspectivesItems = new PerspectiveSyncItems();
            if (loggedInUser == null)
            {
                RemotePerspectives = RemoteConfig.PerspectivesEditable;
            }
            else
            {
                RemotePerspectives = new ObservableCollection<Perspective>(RemoteConfig.PerspectivesEditable.Where(p => p.IsUserAllowed(loggedInUser)));
            }

            _SendPropertyChanged("RemotePerspectives");
            RemotePerspectivesItems = new PerspectiveSyncItems();
            // Requires both perspective collections and both item lists to exist, so it must stay
            // after the assignments above.
            _UpdateLocalAndRemoteItems();

            foreach (var amplifierDescription in localConfig.AmplifiersEditable)
            {
                var options = (AmplifierOptions)amplifierDescription.AmplifierOptions;
                if (options.HasFlag(AmplifierOptions.ForDemo))
                {
                    AmplifiersNotForProductionIds.Add(amplifierDescription.AmplifierDescriptionId);
                }
            }

            if (_isRecording)
                ErrorMessage = "It's not possible to Copy to Local while Recording";
        }

        /// <summary>
        /// Rebuilds both item lists: loads last-updated records for the perspectives each side
        /// shows, compares matching ids across sides, fills the lists using the current filter, and
        /// marks any item with no counterpart id on the other side as NotAvailable.
        /// </summary>
        private void _UpdateLocalAndRemoteItems()
        {
            var localRetrievedConfig = _GetFilteredPerspectivesLastUpdated(LocalConfig, LocalPerspectives);
            var remoteRetrievedConfig = _GetFilteredPerspectivesLastUpdated(RemoteConfig, RemotePerspectives);

            // Make sure the lastUpdated times are the same
            if (localRetrievedConfig != null && remoteRetrievedConfig != null)
            {
                // Local and remote records are paired by PerspectiveId; a local id with no remote
                // match passes null as the remote record.
                foreach (var local in localRetrievedConfig)
                {
                    var remote = remoteRetrievedConfig.FirstOrDefault(remP => remP.PerspectiveId == local.PerspectiveId);

                    PerspectiveLastUpdated.CompareAndSet(local, remote);
                }
            }

            // Populate the LocalPerspectivesItems
            if (localRetrievedConfig != null)
            {
                LocalPerspectivesItems.UpdateItemsFrom(localRetrievedConfig, ShowPerspectivesFilter);
            }
            else
            {
                LocalPerspectivesItems.UpdateItemsFrom(LocalPerspectives, ShowPerspectivesFilter);
            }

            if (remoteRetrievedConfig != null)
            {
                RemotePerspectivesItems.UpdateItemsFrom(remoteRetrievedConfig, ShowPerspectivesFilter);
            }
            else
            {
                RemotePerspectivesItems.UpdateItemsFrom(RemotePerspectives, ShowPerspectivesFilter);
            }

            // Local Items not in the remote items
            LocalPerspectivesItems
                .Where(lp => !RemotePerspectivesItems.Any(rp => rp.PerspectiveId == lp.PerspectiveId))
                .ToList()
                .ForEach(lo => lo.LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotAvailable);
            RemotePerspectivesItems
                .Where(rp => !LocalPerspectivesItems.Any(lp => lp.PerspectiveId == rp.PerspectiveId))
                .ToList()
                .ForEach(lo => lo.LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotAvailable);

            // Set last so every item in the rebuilt lists is flagged by the side it belongs to.
            LocalPerspectivesItems.ToList()
                .ForEach((local) => local.IsLocalItem = true);
            RemotePerspectivesItems.ToList()
                .ForEach((remote) => remote.IsLocalItem = false);
        }

        /// <summary>
        /// Returns only the proxy's last-updated records whose PerspectiveId appears in the given
        /// collection, so perspectives hidden by the user filter drop out; the result is an array
        /// that may be empty.
        /// </summary>
        private PerspectiveLastUpdated[] _GetFilteredPerspectivesLastUpdated(IConfigCacheProxy proxy,
            ObservableCollection<Perspective> perspectives)
        {
            var returnItem = proxy.GetPerspectivesLastUpdated();
            var list = new List<PerspectiveLastUpdated>();
            foreach (var item in returnItem)
            {
                if (perspectives.FirstOrDefault(p => p.PerspectiveId == item.PerspectiveId) != null)
                {
                    list.Add(item);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Confirmation order: if any selected local perspective is newer on the server, the
        /// "newer" warning is shown; otherwise, if any selected id already exists on the server,
        /// the plain overwrite warning is shown. At most one dialog appears, and Cancel ends the
        /// method without syncing.
        /// </summary>
        private void _ExecuteCopyToServer(object parameter)
        {
            var localAndRemoteSelected = parameter as SelectedPerspectiveItemsForSync;
            var anyOverwrite = RemoteConfig.PerspectivesEditable.Select(p => p.PerspectiveId)
                    .Intersect(localAndRemoteSelected.SelectedLocalSettings
                                  .Select(ss => ss.PerspectiveId)).Any();

            if (RemotePerspectivesItems.IsAnyNewer(localAndRemoteSelected.SelectedLocalSettings.ToList()))
            {
                if (!_ShowOkCancelWarningMsgBox("OverwriteNewerPerspectivesServerString"))
                    return;
            }
            else if (anyOverwrite)
            {
                if (!_ShowOkCancelWarningMsgBox("OverwritePerspectivesServerString"))
                    return;
            }
            _logger.Info("Sync perspectives from local to server.");
            // The synchronizer is built with LocalConfig first and RemoteConfig second, the
            // reverse of copy-to-local, and gets the version flag computed in the constructor.
            SynchronizePerspectives(new PerspectiveSynchronizer(LocalConfig, RemoteConfig, _serverVersionIsLessThan2_2), localAndRemoteSelected.SelectedLocalSettings.Select(r => r.PerspectiveId).ToArray());
        }

        private bool _CanCopyToServer(object parameter)
        {
            var localAndRemoteSelected = parameter as SelectedPerspectiveItemsForSync;
            return localAndRemoteSelected != null && localAndRemoteSelected.SelectedLocalSettings != null && 
                localAndRemoteSelected.SelectedLocalSettings.Any();
        }

        /// <summary>
        /// Before any confirmation, the selection is checked for demo-only amplifiers; the first
        /// selected remote perspective whose amplifier id is in AmplifiersNotForProductionIds shows
        /// a warning and aborts the whole copy, not just that item.
        /// </summary>
        private void _ExecuteCopyToLocal(object parameter)
        {
            var localSelected = parameter as SelectedPerspectiveItemsForSync;

            foreach (var remotePerspectiveId in localSelected.SelectedRemoteSettings.Select(ss => ss.PerspectiveId))
            {
                var remotePerspective = RemoteConfig.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == remotePerspectiveId);
                if (remotePerspective != null && 
                    remotePerspective.AmplifierSetup != null && 
                    AmplifiersNotForProductionIds.Exists(a => a == remotePerspective.AmplifierSetup.AmplifierId))
                {
                    var warning =
                        "The Perspective '" + remotePerspective.Name + "' can not be copied to local because the amplifier '" +
                        remotePerspective.AmplifierSetup.Amplifier.Name +
                        "' that is specified is not allowed for use on this Acquire system";

                    _ShowOkWarningMsgBox(warning);
                    return;
                }
            }

               // True when at least one selected remote id already exists locally, meaning the
               // copy would replace local perspectives.
               var anyOverwrite = LocalConfig.PerspectivesEditable.Select(p => p.PerspectiveId)
                    .Intersect(localSelected.SelectedRemoteSettings
                                  .Select(ss => ss.PerspectiveId)).Any();

            if (LocalPerspectivesItems.IsAnyNewer(localSelected.SelectedRemoteSettings.ToList()))
            {
                if (!_ShowOkCancelWarningMsgBox("OverwriteNewerPerspectivesLocalString"))
                    return;
            }
            else if (anyOverwrite)
            {
                if (!_ShowOkCancelWarningMsgBox("OverwritePerspectivesLocalString"))
                    return;
            }

            _logger.Info("Sync perspectives from server to local.");
            // Change notifications on the local cache are turned off for the duration of the sync.
            // SynchronizePerspectives catches its own exceptions, so the reset below is reached.
            LocalConfig.SuppressConfigChangeNotify = true;
            // The synchronizer is built with RemoteConfig first and LocalConfig second; the
            // version flag is always false in this direction.
            SynchronizePerspectives(new PerspectiveSynchronizer(RemoteConfig, LocalConfig, false), localSelected.SelectedRemoteSettings.Select(r => r.PerspectiveId).ToArray());
            LocalConfig.SuppressConfigChangeNotify = false;
            // The sync is followed by a notice and an application shutdown; Application.Current
            // may be null, and then no shutdown is requested.
            _ShowOkWarningMsgBox(StringLoader.LoadString("NeedCloseAcquireAfterSync"));
            Application.Current?.Shutdown();
        }

        /// <summary>
        /// Non-interactive server-to-local sync for the given ids: no demo-amplifier check, no
        /// overwrite confirmation and no shutdown. Exceptions that reach this method are only
        /// logged.
        /// </summary>
        public void ExecuteAutoSyncToLocal(Guid[] perspectivesIds)
        {
            try
            {
                _logger.Info("Sync perspectives from server to local.");
                LocalConfig.SuppressConfigChangeNotify = true;
                SynchronizePerspectives(new PerspectiveSynchronizer(RemoteConfig, LocalConfig, false), perspectivesIds);
                LocalConfig.SuppressConfigChangeNotify = false;
            }
            catch (Exception error)
            {
                _logger.Error(error);
            }
        }

        /// <summary>
        /// Disabled while recording, matching the error message set in the constructor; otherwise
        /// enabled only when at least one remote item is selected.
        /// </summary>
        private bool _CanCopyToLocal(object parameter)
        {
            if (_isRecording)
            {
                return false;
            }
            var localSelected = parameter as SelectedPerspectiveItemsForSync;
            return localSelected != null && localSelected.SelectedRemoteSettings != null && localSelected.SelectedRemoteSettings.Any();
        }

        /// <summary>
        /// Collects channel label names from the amplifier setup plus labels from Montage,
        /// AcquireMontage and every entry in Montages, skipping any part that is null; duplicates
        /// across perspectives are removed.
        /// </summary>
        private IEnumerable<string> _GetAllLabels(IEnumerable<Perspective> perspectives)
        {
            List<string> allLabels = new List<string>();
            foreach (var perspective in perspectives)
            {
                if (perspective.AmplifierSetup != null)
                {
                    allLabels.AddRange(perspective.AmplifierSetup.Channels.Select(c => c.LabelName));
                }

                if (perspective.Montage != null)
                {
                    allLabels.AddRange(perspective.Montage.AllLabels);
                }

                if (perspective.AcquireMontage != null)
                {
                    allLabels.AddRange(perspective.AcquireMontage.AllLabels);
                }

                if (perspective.Montages != null)
                {
                    foreach (var montage in perspective.Montages)
                    {
                        allLabels.AddRange(montage.AllLabels);
                    }
                }
            }

            return allLabels.Distinct();
        }

        /// <summary>
        /// Shared by all sync paths: clears ErrorMessage, runs the sync under a wait cursor, shows
        /// any label series description changes, checks the result, adds newly created remote
        /// perspectives to the view, and rebuilds both item lists.
        /// </summary>
        private void SynchronizePerspectives(PerspectiveSynchronizer perspectiveSyncrhonizer,
                                    Guid[] selectedServerPerspectivesIds)
        {
            try
            {
                ErrorMessage = null;
                using (new WaitCursor(false))
                {
                    var watch = Stopwatch.StartNew();
                    perspectiveSyncrhonizer.SyncPerspectives(selectedServerPerspectivesIds);
                    if (perspectiveSyncrhonizer.LabelSeriesDescriptionChanges.Length > 0)
                    {
                        _ShowOkWarningMsgBox(perspectiveSyncrhonizer.LabelSeriesDescriptionChanges);
                    }

                    // A mismatch found by the comparison is only logged as a warning and does not
                    // stop the refresh that follows.
                    perspectiveSyncrhonizer.ComparePerspectives(selectedServerPerspectivesIds);
                    if (!perspectiveSyncrhonizer.CompareResults)
                    {
                        _logger.Warn("SynchronizePerspectives compare results mismatch\n" + perspectiveSyncrhonizer.CompareMsg);
                    }

                    // Add new records at bottom
                    if (RemoteConfig.PerspectivesEditable.Count > RemotePerspectives.Count)
                    {
                        var idsInRemotePerspectives = new HashSet<Guid>(RemotePerspectives.Select(item => item.PerspectiveId));
                        foreach (var item in RemoteConfig.PerspectivesEditable.Where(item => !idsInRemotePerspectives.Contains(item.PerspectiveId)
                                     && selectedServerPerspectivesIds.Contains(item.PerspectiveId)))
                        {
                            RemotePerspectives.Add(item);
                        }
                    }

                    _UpdateLocalAndRemoteItems();

                    _logger.Info("Sync perspectives total time = " + watch.Elapsed.TotalSeconds);
                }
            }
            catch(NotSupportedException notSupportedEx)
            {
                var ime = notSupportedEx.InnerException as LocalizedException;
                if (ime != null)
                {
                    ErrorMessage = ime.LocalizedMessage;
                }
                else
                {
                    _GetService<IErrorHandler>().Error = notSupportedEx;
                }
            }
            catch (Exception e)
            {
                _GetService<IErrorHandler>().Error = e;
            }
        }
        /// <summary>
        /// Loads the text from a resource key and shows a 160 by 350 OK/Cancel dialog. The result
        /// is read from PressedOK after ShowTransparentDialog returns, so it depends on that call
        /// returning only once the dialog is closed.
        /// </summary>
        protected bool _ShowOkCancelWarningMsgBox(string resourceString)
        {
            var viewmodel = new OkCancelControlViewModel(_LoadString(resourceString), 160, 350, true);

            var dialogService = _GetService<IDialogService>();
            dialogService.ShowTransparentDialog("ralvaTra.Patient.Controls.CommonControls.OkCancelControl", "ralvaTra.Patient.Controls", viewmodel, 1.0d);
            return viewmodel.PressedOK;
        }

        /// <summary>
        /// Takes literal text, not a resource key; when no IDialogService is available, nothing is
        /// shown.
        /// </summary>
        protected void _ShowOkWarningMsgBox(string message)
        {
            OkControlViewModel viewmodel = new OkControlViewModel(message, 160, 350);

            var dialogService = _GetService<IDialogService>();

            if (dialogService != null)
            {
                dialogService.ShowTransparentDialog("ralvaTra.Patient.Controls.CommonControls.OkControl", "ralvaTra.Patient.Controls", viewmodel, 1.0d);
            }
        }

        /// <summary>
        /// Both item lists are rebuilt only when the value actually changes; setting the same
        /// filter again does nothing.
        /// </summary>
        public ShowPerspectivesFilter ShowPerspectivesFilter { get => _showPerspectivesFilter; set {

                if (_showPerspectivesFilter != value)
                {
                    _showPerspectivesFilter = value;
                    _SendPropertyChanged("ShowPerspectivesFilter");
                    _UpdateLocalAndRemoteItems();
                }


            } }
    }

}
