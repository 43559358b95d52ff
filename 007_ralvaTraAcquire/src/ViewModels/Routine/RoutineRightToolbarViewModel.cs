/*
 * Drives the right toolbar of the routine acquisition view. Each toggle and button-visibility flag
 * is stored in the current layout (CLayout), found in ConfigCache by the perspective's layout id,
 * and each setter applies the config without notifying. The Show toggles are turned into show or
 * hide calls on VideoViewModel by _SetVideosToShow, which runs on load, on a perspective change
 * and on each toggle change. Whether a video is enabled comes from the video-initialized event and
 * from whether that player is popped out. AddTrendsCommand opens one add-transformation popup at a
 * time, and the handlers hooked in the constructor are removed in Dispose.
 */
namespace ralvaTra.Acquire.ViewModels.Routine {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;

    using ralvaTra.Acquire.ViewModels.Logics;
    using ralvaTra.Signum.Data;
    using ralvaTra.Signum.ViewModels;
    using ralvaTra.Signum.ViewModels.Logics;

    using Toolbox.Utils;
    using Toolbox.Utils.UITools;

    using Command = Toolbox.Utils.Command;

    public class RoutineRightToolbarViewModel : RightToolbarViewModel {
        private MainViewModel _mainViewModel;

        /// <summary>
        /// Holds the add-traces popup window while it exists; the Closing handler sets it back to
        /// null.
        /// </summary>
        private Window _trendsPopout;

        /// <summary>
        /// Raw flags set by the video-initialized event. The public getters also require that the
        /// matching player is not popped out.
        /// </summary>
        private bool _isVideo1Enabled;
        private bool _isVideo2Enabled;
        private bool _isAddTracesPopupOpen;

        public Command AddTrendsCommand { get; private set; }

        public bool IsVideo1Enabled {
            // Example: the flag is true but player 0 is popped out, so this returns false and the
            // Video1 toolbar button hides.
            get => _isVideo1Enabled && !_IsVideoPoppedOut(0);
            set {
                _isVideo1Enabled = value;
                _SendPropertyChanged("IsVideo1Enabled");
            }
        }

        public bool IsVideo2Enabled {
            get => _isVideo2Enabled && !_IsVideoPoppedOut(1);
            set {
                _isVideo2Enabled = value;
                _SendPropertyChanged("IsVideo2Enabled");
            }
        }

        public bool ShowVideo1 {
            // A null visibility in the layout counts as hidden.
            get => CLayout.Video1Visibility ?? false;
            set {
                // Acts only on a real change: it updates the layout, recomputes the shown videos
                // and then applies the config.
                if (CLayout.Video1Visibility != value) {
                    CLayout.Video1Visibility = value;
                    _SetVideosToShow();
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
        }

        public bool ShowVideo2 {
            get => CLayout.Video2Visibility ?? false;
            set {
                if (CLayout.Video2Visibility != value) {
                    CLayout.Video2Visibility = value;
                    _SetVideosToShow();
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
        }

        protected override bool _HidePTZ => false;

        public RoutineRightToolbarViewModel(
            MainViewModel main,
            RecorderProxy recorder,
            ILiveDisplay   liveDisplay,
            VideoViewModel videoViewModel,
            bool           allowPoppingOut,
            bool           showPTZAboveVideo) : base(main, recorder, liveDisplay, allowPoppingOut, showPTZAboveVideo) {
            _mainViewModel = main;

            // A count of 1 enables only video 1, and a count of 2 enables both; any other count
            // changes nothing. Nothing here ever sets the flags back to false.
            videoViewModel.VideoInitilized += numberOfVideosInitilized => {
                                                  switch (numberOfVideosInitilized) {
                                                  case 1:
                                                      IsVideo1Enabled = true;
                                                      break;
                                                  case 2:
                                                      IsVideo1Enabled = true;
                                                      IsVideo2Enabled = true;
                                                      break;
                                                  }
                                              };
            // Keeps videos visible while not recording and shows a button that toggles recording.
            VideoViewModel.HideVideoIfNotRecording     = false;
            VideoViewModel.ShowButtonToToggleRecording = true;

            // Hooks each newly added player so that its property changes refresh the enable flags
            // and the column width.
            VideoViewModel.Videos.CollectionChanged += Videos_CollectionChanged;

            // This handler and the perspective handler below are removed again in Dispose.
            main.Loaded += Main_Loaded;

            main.State.PerspectiveChanged += _State_PerspectiveChanged;

            AddTrendsCommand = new Command(_CanAddTrends, _ExecuteAddTrends);
        }

        protected override void _LoginViewModel_LoggedOut(object sender, EventArgs e) {
            // The popout is closed on the dispatcher thread, and an error while closing is only
            // logged, so the base logout always runs.
            if (_trendsPopout != null) {
                try {
                    _DispatcherInvoke(_trendsPopout.Close);
                } catch (Exception ex) {
                    _Logger.Error(ex);
                }
            }
            base._LoginViewModel_LoggedOut(sender, e);
        }

        private void _State_PerspectiveChanged(object sender, PerspectiveUpdatedEventArgs e) {
            // CLayout depends on the perspective's layout id, so a new perspective re-raises every
            // layout-backed property and recomputes which videos are shown.
            if (e.Changed.HasFlag(PerspectiveChangedProperties.Perspective)) {
                _SendPropertyChanged("IsEventListToggleChecked");
                _SendPropertyChanged("DeadPanelVisibility");

                _SendPropertyChanged("AddTrendButtonVisibility");
                _SendPropertyChanged("ReviewButtonVisibility");
                _SendPropertyChanged("Video1ButtonVisibility");
                _SendPropertyChanged("Video2ButtonVisibility");
                _SendPropertyChanged("EventListButtonVisibility");
                _SetVideosToShow();
            }
        }

        private void Main_Loaded() {
            _SetVideosToShow();
        }

        /// <summary>
        /// The command can run only when the Traces feature is licensed.
        /// </summary>
        private bool _CanAddTrends() => State.LicenseClient.IsAllowed(Patient.Data.Features.Traces);

        public bool HasTrendLicense => State.LicenseClient.IsAllowed(Patient.Data.Features.Traces);

        public bool HasVideoLicense => State.LicenseClient.IsAllowed(Patient.Data.Features.Video);

        public bool IsVideoPoppedOut {
            get {
                var result = false;
                try {
                    // True if any player is popped out. An exception is logged and read as false.
                    result = VideoViewModel.Videos.Any(videoPlayerViewModel => videoPlayerViewModel.IsPoppedOut);
                } catch (Exception ex) {
                    _Logger.Error(ex);
                }
                return result;
            }
        }

        protected override void _OnLoggedIn(object sender, EventArgs eventArgs) {
            // Licenses and the user filter on TrendTemplates can differ after login, so these
            // bindings are refreshed.
            _SendPropertyChanged("HasTrendLicense");
            _SendPropertyChanged("HasVideoLicense");
            _SendPropertyChanged("TrendTemplates");
        }

        private void _ExecuteAddTrends() {
            try {
                if (_trendsPopout != null) {
                    // If the popup already exists, it is only marked open, so no second window is
                    // created.
                    IsAddTracesPopupOpen = true;
                } else {
                    using (new WaitCursor(false)) {
                        List<MontageTrace> selectedTraces = new List<MontageTrace>();

                        // If any link in this chain is null, the popup gets an empty trace list.
                        if (_mainViewModel?.OperatorViewModel?.FENVEZAViewModel?.DisplayViewModel?.SingleChannelControlViewModel?.SelectedTraceIds != null) {
                            Guid[] selectedTraceIds = _mainViewModel.OperatorViewModel.FENVEZAViewModel.DisplayViewModel
                                                            .SingleChannelControlViewModel.SelectedTraceIds;

                            // Keeps the acquire montage's visible traces whose ids are selected,
                            // in montage order; selected ids with no visible trace are dropped.
                            selectedTraces = new List<MontageTrace>(State.Perspective.AcquireMontage.VisibleTraces
                                                                         .Where(t => selectedTraceIds.Contains(t.TraceId)));
                        }

                        // The window is stored in _trendsPopout through out, and the closing
                        // callback is passed in so that the field gets cleared.
                        Signum.ViewModels.Transformations.AddTransformationPopupHelper.PrepareAndShowAddTransformationPopup(
                            out _trendsPopout,
                            selectedTraces,
                            State,
                            _onRequestCloseAddTracesPopup,
                            _trendsPopoutClosing);
                    }
                }
            } catch (Exception ex) {
                // Errors go to State.Error instead of being thrown from the command.
                State.Error = ex;
            }
        }

        private void _onRequestCloseAddTracesPopup() {
            _trendsPopout?.Close();
        }

        private void _trendsPopoutClosing(object sender, CancelEventArgs e) {
            // Clearing the field lets the next AddTrends command build a new popup.
            _trendsPopout = null;
            IsAddTracesPopupOpen = false;
        }


        public bool IsAddTracesPopupOpen {
            get => _isAddTracesPopupOpen;
            set {
                _isAddTracesPopupOpen = value;
                _SendPropertyChanged("IsAddTracesPopupOpen");
            }
        }

        private void Videos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Only an addition of exactly one VideoPlayerViewModel is hooked; a batch of several
            // new items is not.
            if (e.NewItems != null && e.NewItems.Count == 1 && e.NewItems[0] is VideoPlayerViewModel) {
                ((e.NewItems[0] as VideoPlayerViewModel)).PropertyChanged += _VideoViewModelPropertyChanged;
            }
        }

        private bool _IsVideoPoppedOut(int index) {
            // An index past the end of the list counts as not popped out.
            return VideoViewModel.Videos.Count > index && VideoViewModel.Videos[index].IsPoppedOut;
        }

        private void _VideoViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Any property change on a player re-raises these, because their getters read the
            // popped-out state.
            _SendPropertyChanged("IsVideo1Enabled");
            _SendPropertyChanged("IsVideo2Enabled");
            _SendPropertyChanged("VideoEventListWidth");
        }

        private void _SetVideosToShow() {
            // Cases: neither wanted hides all. Only one wanted shows that one if it can be shown.
            // Both wanted shows both if either can be shown. Anything else, such as only video 1
            // wanted but not showable, hides all.
            if (!ShowVideo1 && !ShowVideo2) {
                VideoViewModel.ExecuteHideAllVideos();
            } else if (ShowVideo1 && !ShowVideo2 && VideoViewModel.CanShowVideo(VideoDisplayMode.Video1)) {
                VideoViewModel.ExecuteShowVideo(VideoDisplayMode.Video1);
            } else if (!ShowVideo1 && ShowVideo2 && VideoViewModel.CanShowVideo(VideoDisplayMode.Video2)) {
                VideoViewModel.ExecuteShowVideo(VideoDisplayMode.Video2);
            } else if (ShowVideo1 && ShowVideo2
                                  && (VideoViewModel.CanShowVideo(VideoDisplayMode.Video1)
                                      || VideoViewModel.CanShowVideo(VideoDisplayMode.Video2))) {
                VideoViewModel.ExecuteShowVideo(VideoDisplayMode.Video1And2);
            } else {
                VideoViewModel.ExecuteHideAllVideos();
            }

            // Raised after every recompute, since perspective changes and loads can alter the
            // layout values behind these toggles.
            _SendPropertyChanged("ShowVideo1");
            _SendPropertyChanged("ShowVideo2");

            _SendPropertyChanged("VideoEventListWidth");
        }

        public bool IsEventListToggleChecked {
            // A null layout value means the event list is hidden.
            get => CLayout.EventListVisibility ?? false;
            set {
                if (CLayout.EventListVisibility != value) {
                    CLayout.EventListVisibility = value;
                    _SendPropertyChanged("IsEventListToggleChecked");
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
        }

        public bool DeadPanelVisibility {
            // Unlike the other toggles, a null value here means the dead panel is visible.
            get => CLayout.DeadViewVisibility ?? true;
            set {
                if (CLayout.DeadViewVisibility != value) {
                    CLayout.DeadViewVisibility = value;
                    _SendPropertyChanged("DeadPanelVisibility");
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
        }

        public override Layout CLayout {
            // Uses the editable layout whose id matches the selected perspective's layout id, or
            // DefaultLayoutId when there is none. It is null when no layout matches.
            get => State.ConfigCache.LayoutsEditable.FirstOrDefault(l =>
                                                                        l.LayoutId == (PerspectiveSelector?.Perspective?.LayoutId
                                                                                       ?? Patient.Data.Parameters.DefaultLayoutId));
            set => State.ConfigCache.LayoutsEditable.FirstOrDefault(l =>
                                                                        l.LayoutId == (PerspectiveSelector?.Perspective?.LayoutId
                                                                                       ?? Patient.Data.Parameters.DefaultLayoutId));
        }

        public bool AddTrendButtonVisibility {
            // && binds tighter than ||, so a null button mask shows the button whatever the
            // license. Otherwise the button needs both the AddTrend flag and a Traces license.
            get => !(CLayout.VisibleRightToolbarButtons is { } visible)
                   || ((RightToolbarButtonVisibility)visible).HasFlag(RightToolbarButtonVisibility.AddTrend)
                   && HasTrendLicense;

            set {
                // A null mask is treated as All. For example, hiding from null stores All with
                // only AddTrend cleared.
                var shownButtons = CLayout.VisibleRightToolbarButtons is { } visible ? (RightToolbarButtonVisibility)visible : RightToolbarButtonVisibility.All;

                if (value) {
                    // Showing sets the AddTrend bit, and hiding clears it; the other buttons' bits
                    // are kept.
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons | (int)RightToolbarButtonVisibility.AddTrend;
                } else {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons & ~(int)RightToolbarButtonVisibility.AddTrend;
                }

                _SendPropertyChanged("AddTrendButtonVisibility");
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        public bool ReviewButtonVisibility {
            get => !(CLayout.VisibleRightToolbarButtons is { } visible)
                   || ((RightToolbarButtonVisibility)visible).HasFlag(RightToolbarButtonVisibility.Review);
            set {
                // Same mask handling as AddTrend, but on the Review bit.
                var shownButtons = CLayout.VisibleRightToolbarButtons is { } visible ? (RightToolbarButtonVisibility)visible : RightToolbarButtonVisibility.All;
                if (value) {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons | (int)RightToolbarButtonVisibility.Review;
                } else {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons & ~(int)RightToolbarButtonVisibility.Review;
                }

                _SendPropertyChanged("ReviewButtonVisibility");
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        public bool Video1ButtonVisibility {
            // By the same precedence, a null mask shows the button. Otherwise it needs the Video1
            // flag, a Video license and IsVideo1Enabled.
            get => !(CLayout.VisibleRightToolbarButtons is { } visible)
                   || ((RightToolbarButtonVisibility)visible).HasFlag(RightToolbarButtonVisibility.Video1)
                   && HasVideoLicense && IsVideo1Enabled;
            set {
                var shownButtons = CLayout.VisibleRightToolbarButtons is { } visible ? (RightToolbarButtonVisibility)visible : RightToolbarButtonVisibility.All;
                if (value) {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons | (int)RightToolbarButtonVisibility.Video1;
                } else {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons & ~(int)RightToolbarButtonVisibility.Video1;
                }

                _SendPropertyChanged("Video1ButtonVisibility");
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        public bool Video2ButtonVisibility {
            // Same as Video1, but uses the Video2 flag and IsVideo2Enabled.
            get => !(CLayout.VisibleRightToolbarButtons is { } visible)
                   || ((RightToolbarButtonVisibility)visible).HasFlag(RightToolbarButtonVisibility.Video2)
                   && HasVideoLicense && IsVideo2Enabled;
            set {
                var shownButtons = CLayout.VisibleRightToolbarButtons is { } visible ? (RightToolbarButtonVisibility)visible : RightToolbarButtonVisibility.All;
                if (value) {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons | (int)RightToolbarButtonVisibility.Video2;
                } else {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons & ~(int)RightToolbarButtonVisibility.Video2;
                }

                _SendPropertyChanged("Video2ButtonVisibility");
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        public bool EventListButtonVisibility {
            // Only the mask decides here; no license is checked.
            get => !(CLayout.VisibleRightToolbarButtons is { } visible)
                   || ((RightToolbarButtonVisibility)visible).HasFlag(RightToolbarButtonVisibility.EventList);
            set {
                var shownButtons = CLayout.VisibleRightToolbarButtons is { } visible ? (RightToolbarButtonVisibility)visible : RightToolbarButtonVisibility.All;
                if (value) {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons | (int)RightToolbarButtonVisibility.EventList;
                } else {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons & ~(int)RightToolbarButtonVisibility.EventList;
                }

                _SendPropertyChanged("EventListButtonVisibility");
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        public bool ImpedanceButtonVisibility {
            // Only the mask decides here, using the Impedance bit.
            get => !(CLayout.VisibleRightToolbarButtons is { } visible)
                   || ((RightToolbarButtonVisibility)visible).HasFlag(RightToolbarButtonVisibility.Impedance);
            set {
                var shownButtons = CLayout.VisibleRightToolbarButtons is { } visible ? (RightToolbarButtonVisibility)visible : RightToolbarButtonVisibility.All;
                if (value) {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons | (int)RightToolbarButtonVisibility.Impedance;
                } else {
                    CLayout.VisibleRightToolbarButtons = (int)shownButtons & ~(int)RightToolbarButtonVisibility.Impedance;
                }

                _SendPropertyChanged("ImpedanceButtonVisibility");
                State.ConfigCache.ApplyWithoutNotify();
            }
        }


        public GridLength VideoEventListWidth {
            get {
                // A video counts only if it is toggled on and its player is not popped out.
                var showVid1 = ShowVideo1 && !_IsVideoPoppedOut(0);
                var showVid2 = ShowVideo2 && !_IsVideoPoppedOut(1);

                if (showVid1 || showVid2) {
                    // 300 when at least one video is shown in place; 0 collapses the column.
                    return new GridLength(300);
                }

                return new GridLength(0);
            }
        }

        public List<OverviewSetup> TrendTemplates {
            get {
                // Excludes the as-recorded setup and sorts by name. When a user is logged in, only
                // setups that user is allowed to use are kept.
                var temp = State.ConfigCache.OverViewSetupsEditable.Where(x => x.OverviewSetupId != OverviewSetup.AsRecordedId).OrderBy(o => o.Name);

                if (MainViewModel.LoginViewModel.LoggedInUser != null) {
                    return temp.Where(x => x.IsUserAllowed(MainViewModel.LoginViewModel.LoggedInUser)).ToList();
                }

                return temp.ToList();
            }
        }

        public OverviewSetup SelectedTrendTemplate {
            get => PerspectiveSelector?.Perspective?.OverviewSetup;
            set {
                // Assigning null is ignored. Any other value is set on the perspective selector
                // with a true flag.
                if (value != null) {
                    PerspectiveSelector.SetOverviewSetup(value, true);
                }
            }
        }

        public override void Dispose() {
            // Undoes the subscriptions made in the constructor before the base dispose runs.
            VideoViewModel.Videos.CollectionChanged -= Videos_CollectionChanged;

            MainViewModel.Loaded -= Main_Loaded;

            MainViewModel.State.PerspectiveChanged -= _State_PerspectiveChanged;

            base.Dispose();
        }
    }
}
