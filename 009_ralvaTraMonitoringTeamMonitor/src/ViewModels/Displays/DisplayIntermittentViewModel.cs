/*
 * Keeps the intermittent exam thumbnails and tracks the one acquisition whose started event came
 * last. Each thumbnail's starting, started, stopping and stopped events are passed on to every
 * thumbnail, and the started and stopped events also set or clear CurrentRunningId. State and
 * IsUnpinned changes on a thumbnail re-raise the derived aggregate properties so that bindings
 * refresh. StatusMessage picks the first case that matches, in a fixed priority order. An external
 * container handle is stored and handed back on request.
 */
using System;
using System.Linq;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Localization;
using Toolbox.Utils;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays
{
    public class DisplayIntermittentViewModel : DisplayViewModel<ThumbnailIntermittentViewModel>
    {
        private IntPtr _acquireExternalContainerHandle;
        
        private Guid _currentRunningId;
        
        /// <summary>
        /// The Any* aggregates are recomputed on every read and do not notify by themselves. They
        /// are re-raised from the thumbnail property handler.
        /// </summary>
        public bool AnyInStartingState => Thumbnails.Any(x => x.State == AcquireState.Starting);
        
        public bool AnyInStartedState => Thumbnails.Any(x => x.State == AcquireState.Started);

        public bool AnyOnAnotherScreen => Thumbnails.Any(x => x.OnAnotherScreen);

        /// <summary>
        /// This is also true when there are no thumbnails.
        /// </summary>
        public bool NoRunning => !AnyInStartingState && !AnyInStartedState;

        /// <summary>
        /// This follows CurrentRunningId, not the thumbnails' own IsUnpinned flags. It turns true
        /// once a started event sets an id and false when the stopped event for that same id clears
        /// it.
        /// </summary>
        public bool HasUnpinned => CurrentRunningId != Guid.Empty;
        
        /// <summary>
        /// Example: one thumbnail Started and another on another screen gives false; one Started
        /// and none elsewhere gives true.
        /// </summary>
        public bool ShowAcquireContainer => AnyInStartedState && !AnyOnAnotherScreen;

        /// <summary>
        /// Checked in order: not yet fetched, no thumbnails, none running, any starting, any on
        /// another screen, and otherwise empty. Example: one thumbnail Starting and one Started on
        /// another screen returns the starting message, because that case is checked first.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                if (!_wasFirstExamsFetch)
                    return Strings.TeamMonitorFetchStatusMessageString;
                
                if (!Thumbnails.Any())
                    return Strings.TeamMonitorNoExamsStatusMessageString;
                
                if (NoRunning)
                    return Strings.TeamMonitorNoOpenExamsStatusMessageString;

                if (AnyInStartingState)
                    return Strings.TeamMonitorStartingStatusMessageString;
                
                if (AnyOnAnotherScreen)
                    return StringLoader.LoadString("TeamMonitorOnAnotherStringStatusMessageString");

                return string.Empty;
            }
        }

        public Guid CurrentRunningId
        {
            get => _currentRunningId;
            set
            {
                // HasUnpinned is derived from this id, so it is re-raised with it.
                _currentRunningId = value;
                _SendPropertyChanged();
                _SendPropertyChanged(nameof(HasUnpinned));
            }
        }
        
        public DisplayIntermittentViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            MonitoringType = MonitoringDataTypeEnum.Intermittent;
        }

        public override void RefreshExams(MonitoringExamsInfo monitoringExams)
        {
            // The base refresh sets the first-fetch flag and changes the thumbnails, and both feed
            // StatusMessage.
            base.RefreshExams(monitoringExams);
            _SendPropertyChanged(nameof(StatusMessage));
        }

        protected override ThumbnailIntermittentViewModel CreateThumbnail()
        {
            // Every new thumbnail is wired into the display's lifecycle broadcast and property
            // tracking before it is returned.
            var thumbnail = new ThumbnailIntermittentViewModel(MainViewModel, this);
            thumbnail.StartedEvent += _ThumbnailOnStartedEvent;
            thumbnail.StartingEvent += _ThumbnailOnStartingEvent;
            thumbnail.StoppedEvent += _ThumbnailOnStoppedEvent;
            thumbnail.StoppingEvent += _ThumbnailOnStoppingEvent;
            thumbnail.PropertyChanged += _ThumbnailOnPropertyChanged;
            return thumbnail;
        }
        
        public void SetExternalAcquireContainerHandle(IntPtr ptr)
        {
            _logger.Info($"SetExternalAcquireContainerHandle - {ptr}");
            // The handle is only stored. GetExternalAcquireContainerHandle returns the last value
            // set, which is IntPtr.Zero before any call.
            _acquireExternalContainerHandle = ptr;
        }

        public IntPtr GetExternalAcquireContainerHandle() => _acquireExternalContainerHandle;
        
        private void _ThumbnailOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A State change can alter the starting and started aggregates and every value that
            // depends on them.
            if (e.PropertyName == nameof(ThumbnailIntermittentViewModel.State))
            {
                _SendPropertyChanged(nameof(AnyInStartingState));
                _SendPropertyChanged(nameof(AnyInStartedState));
                _SendPropertyChanged(nameof(ShowAcquireContainer));
                _SendPropertyChanged(nameof(StatusMessage));
            }

            // IsUnpinned changes re-raise AnyOnAnotherScreen and the values that use it.
            if (e.PropertyName == nameof(ThumbnailIntermittentViewModel.IsUnpinned))
            {
                _SendPropertyChanged(nameof(AnyOnAnotherScreen));
                _SendPropertyChanged(nameof(ShowAcquireContainer));
                _SendPropertyChanged(nameof(StatusMessage));
            }
        }
        
        /// <summary>
        /// Each broadcast also reaches the thumbnail that raised it, with the exam id as the
        /// argument.
        /// </summary>
        private void _ThumbnailOnStoppingEvent(object sender, Guid e)
        {
            foreach (var thumbnail in Thumbnails)
                thumbnail.OnGlobalStopping(e);
        }

        private void _ThumbnailOnStoppedEvent(object sender, Guid e)
        {
            foreach (var thumbnail in Thumbnails)
                thumbnail.OnGlobalStopped(e);
            
            // Only a stop for the current id clears it. A stop for any other id leaves
            // CurrentRunningId as it is.
            if (CurrentRunningId == e)
                CurrentRunningId = Guid.Empty;
        }

        private void _ThumbnailOnStartingEvent(object sender, Guid e)
        {
            foreach (var thumbnail in Thumbnails)
                thumbnail.OnGlobalStarting(e);
        }

        private void _ThumbnailOnStartedEvent(object sender, Guid e)
        {
            // All thumbnails are told first, then the id is recorded. If several start, the last
            // started event wins.
            foreach (var thumbnail in Thumbnails)
                thumbnail.OnGlobalStarted(e);
                
            CurrentRunningId = e;
        }
    }
}
