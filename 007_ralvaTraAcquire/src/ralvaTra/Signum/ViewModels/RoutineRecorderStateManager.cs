/*
 * Remote-control variant of the recorder state manager that keeps deadview updates on and supports
 * editing events. Event changes go to the server and to the recorder proxy before pending changes
 * are saved. Deadview updates fetch events from the server while segments and video sync refresh,
 * and losing the connection shows a message and exits the application.
 */
using TaskStatus = System.Threading.Tasks.TaskStatus;
using Task = System.Threading.Tasks.Task;
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.ViewModels
{
    public class RoutineRecorderStateManager : HomeRecorderStateManager
    {
        /// <summary>
        /// `UpdateDeadview` is switched on here and stays on, because `_OnPerspectiveChanged` is
        /// overridden to do nothing.
        /// </summary>
        public RoutineRecorderStateManager(IPatientData patientData, PatientStateManager proxy, Guid instanceId, PerspectiveSelector selector = null)
            : base(patientData, proxy, instanceId, selector)
        { this.UpdateDeadview = true; }

        protected override TimeSpan _ReaderReconnectTimeout
        {
            // Allows 30 seconds to reconnect to the reader before giving up.
            get { return TimeSpan.FromSeconds(30); }
        }

        protected override void _CloseExamAndTab()
        {
            // Runs on the UI dispatcher: shows the lost-connection message, then ends the process
            // with exit code 0. Errors while doing so are only logged.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                        {
                            try
                            {
                                ServiceContainer.Current.GetService<IMessageBoxService>().ShowInfoMessage(
                                    "Remote Control",
                                    "Connection to remote location was lost.", null);
                                Environment.Exit(0);
                            }
                            catch (Exception exc)
                            {
                                _logger.Error(exc);
                            }
                        }));
        }

        /// <summary>
        /// A video host is accepted only when sync info is present.
        /// </summary>
        protected override bool _SetVideoHost(VideoSyncInfo videoSyncInfo) { return videoSyncInfo != null; }
        protected override void _OnPerspectiveChanged(PerspectiveUpdatedEventArgs e) { }

        protected override void _OnUpdateDeadview()
        {
            // The server fetch is started first so it overlaps the segment and video-sync refresh.
            // The method then waits at most 5000 ms unless the task has already faulted, and a
            // failure during the wait is logged at debug level.
            var task = this._GetEventsFromServerAsync();
            this._RefreshSegments();
            this._RefreshVideoSync();
            if (task != null && task.Status != TaskStatus.Faulted)
            {
                try { task.Wait(5 * 1000); } 
                catch (Exception e) { _logger.Debug(e); }
            }
        }
        protected override void _HandleVideoSyncRefresh(byte[] videoSyncInfoData, bool append = false)
        {
            this._UpdateVideoSyncInfo(videoSyncInfoData, append);
        }

        protected override void _OnUpdateEvents(EventMarker[] eventMarkers, bool delete)
        {
            this._SendEventChangesToServer(eventMarkers, delete);
            // Each marker's `Deleted` flag is set from `delete`, and it is sent as `DeleteAdd`
            // when deleting, otherwise as `Update`. Pending changes are saved once after all
            // markers.
            foreach(var e in eventMarkers)
            { 
                e.Deleted = delete;
                var infoPacket = new InfoPacket(e, delete ? InfoUpdateType.DeleteAdd : InfoUpdateType.Update,
                                                          0);
                this.RecorderProxy.InsertEvent(infoPacket);
            }
            this.SavePendingChanges();
        }

        protected override Task _OnRefreshEvents()
        {
            return this._GetEventsFromServerAsync();
        }

        /// <summary>
        /// True only for two or more recording videos; a null `RecorderProxy` gives false.
        /// </summary>
        public override bool HasMultiVideo { get { return this.RecorderProxy?.NumberOfRecordingVideos > 1; } }
        public override bool CanSaveConfigDB
        {
            get
            {
                if (!base.CanSaveConfigDB) return false;
                // Requires the base permission and a local (non-remote) recorder proxy.
                return this.RecorderProxy != null && !this.RecorderProxy.IsRemoteProxy; //Do not sync configDB from remote
            }
        }
    }
}
