/*
 * Backs the acquisition screen's right-hand toolbar. It creates the video, FENVEZA toolbar,
 * hyperventilation, photic, reaction-time stimulator and continuous-impedance view models, and
 * turns their change events into its own notifications. Button visibility lives as a bit mask on
 * the layout chosen by the perspective; each visibility setter flips one bit and applies the
 * config cache without notifying. Perspective updates rebuild the visible panels through
 * PanelItemHelper when the panel ids differ. Dispose disposes child view models and unhooks the
 * login, perspective and sub-view-model handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Acquire.ViewModels.Routine;
using ralvaTra.Localization;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Patient.Data;

namespace ralvaTra.Acquire.ViewModels
{
    public class RightToolbarViewModel : RecorderViewModelBase
    {
        /// <summary>
        /// Backs ShowContinuousImpedance. Reading IsContinuousImpedanceOn forces it to false
        /// whenever the recorder reports continuous impedance as off.
        /// </summary>
        private bool _showContinuousImpedance;
        /// <summary>
        /// Only the stored part of photic enablement; the public getter also requires that photic
        /// isn't popped out.
        /// </summary>
        private bool _isPhoticEnabled;


        public RoutineFENVEZAToolbarViewModel FENVEZAToolbarViewModel { get; private set; }


        public HyperventilationViewModel HyperVentilationViewModel { get; private set; }

        public PhoticViewModel PhoticViewModel { get; private set; }


        public VideoViewModel VideoViewModel { get; private set; }


        public ReactionTimeStimulatorViewModel ReactionTimeStimulatorViewModel { get; private set; }


        public ImpedanceViewModel ContinuousImpedance { get; private set; }

        public PanelItemHelper PanelItemHelper { get; private set; }

        /// <summary>
        /// The panel set last pushed to PanelItemHelper. It stays null until the first perspective
        /// update, which then does a full rebuild.
        /// </summary>
        private IEnumerable<PanelItem> _currentPanelItems { get; set; }

        /// <summary>
        /// Read once in the constructor to configure VideoViewModel, so an override must not depend
        /// on state set in a derived constructor body.
        /// </summary>
        protected virtual bool _HidePTZ => true;

        protected virtual Orientation _PTZOrientation => Orientation.Horizontal;

        /// <summary>
        /// The order matters here. PanelItemHelper is built after PhoticViewModel because it takes
        /// it. IsPhoticEnabled is set last, and because its field starts false, that assignment
        /// raises a change.
        /// </summary>
        public RightToolbarViewModel(MainViewModel main, RecorderProxy recorder, ILiveDisplay liveDisplay, bool allowPoppingOut = false, bool showPTZAboveVideo = false) : base(main, recorder)
        {
            // HideVideoIfNotRecording is set to true on the video view model.
            VideoViewModel = new VideoViewModel(main, recorder, _HidePTZ, _PTZOrientation, allowPoppingOut, showPTZAboveVideo) {HideVideoIfNotRecording = true};
            FENVEZAToolbarViewModel = new RoutineFENVEZAToolbarViewModel(main, recorder);

            HyperVentilationViewModel = new HyperventilationViewModel(main, recorder, liveDisplay);
            ReactionTimeStimulatorViewModel = new ReactionTimeStimulatorViewModel(main, recorder);

            PerspectiveSelector.PerspectiveUpdated += _PerspectiveUpdated;

            PhoticViewModel = new PhoticViewModel(main, recorder);

            // Starts with empty results and labels; the labels are filled from the recorder when
            // the first impedance results arrive.
            ContinuousImpedance = new ImpedanceViewModel(new ImpedanceResults(), new LabelCollection(), 38d);

            PanelItemHelper = new PanelItemHelper(PhoticViewModel);
            // Every known panel id is registered, so later ShowAll calls can show any of them.
            foreach (var panelid in PanelItemTypes.AllPanelItemsIds)
            {
                PanelItemHelper.Register(panelid);
            }


            MainViewModel.PropertyChanged += _MainViewModelPropertyChanged;

            State.ConfigLoaded += State_ConfigLoaded;
            State.PerspectiveChanged += _State_PerspectiveChanged;
            main.LoginViewModel.LoggedOut += _LoginViewModel_LoggedOut;

            PhoticViewModel.PropertyChanged += _PhoticViewModel_PropertyChanged;
            HyperVentilationViewModel.PropertyChanged += _HVViewModel_PropertyChanged;
            ReactionTimeStimulatorViewModel.PropertyChanged += _RSViewModel_PropertyChanged;

            IsPhoticEnabled = true;
        }

        /// <summary>
        /// IsHVEnabled depends on PopOut, so popping in or out must re-raise it.
        /// </summary>
        private void _HVViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(HyperventilationViewModel.PopOut)))
                _SendPropertyChanged(nameof(IsHVEnabled));
        }

        /// <summary>
        /// Same as the HV handler, for the reaction-time stimulator's PopOut and IsRSEnabled.
        /// </summary>
        private void _RSViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(ReactionTimeStimulatorViewModel.PopOut)))
                _SendPropertyChanged(nameof(IsRSEnabled));
        }


        /// <summary>
        /// Only when the right-toolbar flag is among the changes are all six visibility properties
        /// re-raised, since the perspective may now point at another layout.
        /// </summary>
        private void _State_PerspectiveChanged(object sender, PerspectiveUpdatedEventArgs e)
        {
            if (e.Changed.HasFlag(PerspectiveChangedProperties.RightToolbarProps))
            {
                _SendPropertyChanged(nameof(EventPaletteButtonVisibility));
                _SendPropertyChanged(nameof(ToolbarButtonVisibility));
                _SendPropertyChanged(nameof(HVButtonVisibility));
                _SendPropertyChanged(nameof(PhoticButtonVisibility));
                _SendPropertyChanged(nameof(VideoButtonVisibility));
                _SendPropertyChanged(nameof(RTSButtonVisibility));
            }
        }

        /// <summary>
        /// Only IsSetupViewVisible is handled. The last video mode is restored when all three
        /// conditions hold; a null login or patient state counts as not met, and every other case
        /// hides all videos.
        /// </summary>
        private void _MainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.IsSetupViewVisible))
            {
                // The VideoControl is to only be visible if logged in, ready and on the setup screen.
                if (MainViewModel.IsSetupViewVisible && MainViewModel.LoginViewModel?.IsLoggedIn == true && MainViewModel.PatientState?.IsReady == true)
                    VideoViewModel.ShowLastMode();
                else
                    VideoViewModel.HideAllVideos(true);
            }
        }

        /// <summary>
        /// If the photic status reports a running program or flashing, it is stopped; a null status
        /// counts as neither. Any photic pop-out is then closed on the dispatcher, and failures are
        /// logged.
        /// </summary>
        protected virtual void _LoginViewModel_LoggedOut(object sender, EventArgs e)
        {
            // Stop flashing in the event of a lost connection.
            if (PhoticViewModel != null)
                if ((PhoticViewModel.PhoticStatus?.IsPlayingProgram == true) || (PhoticViewModel.PhoticStatus?.IsFlashing == true))
                    PhoticViewModel.StopNowCommand.Execute(null);

            if (PhoticViewModel?.PopOut != null)
            {
                try
                {
                    _DispatcherInvoke(PhoticViewModel.PopOut.Close);
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex);
                }
            }

        }

        /// <summary>
        /// The panel list is always reconciled. The visibility properties are re-raised only when
        /// Changed equals All exactly, unlike _State_PerspectiveChanged, which tests a single flag.
        /// </summary>
        private void _PerspectiveUpdated(object sender, PerspectiveUpdatedEventArgs e)
        {
            UpdatePerspective();
            if (e.Changed == PerspectiveChangedProperties.All)
            {
                //  This is needed to invoke property changed events.  Setting the the values to the same value doesn't invoke the change event
                _SendPropertyChanged(nameof(EventPaletteButtonVisibility));
                _SendPropertyChanged(nameof(ToolbarButtonVisibility));
                _SendPropertyChanged(nameof(HVButtonVisibility));
                _SendPropertyChanged(nameof(PhoticButtonVisibility));
                _SendPropertyChanged(nameof(VideoButtonVisibility));
                _SendPropertyChanged(nameof(RTSButtonVisibility));
            }
        }

        /// <summary>
        /// Compares panel ids both ways and rebuilds when any id is missing from either side. For
        /// example, current {A,B} and new {A,C}: C is missing, so the list is rebuilt. The second
        /// loop then walks the rebuilt list and finds nothing missing. SingleOrDefault throws on a
        /// duplicated id, and the catch rebuilds in that case too.
        /// </summary>
        private void UpdatePerspective()
        {
            if (_currentPanelItems == null)
            {
                UpdatePanelItemList();
                return;
            }

            try
            {
                foreach (var item in PerspectiveSelector.GetPanelItems())
                {
                    if (_currentPanelItems.SingleOrDefault(m => m.PanelItemId.Equals(item.PanelItemId)) == null)
                    {
                        UpdatePanelItemList();
                    }
                }
                foreach (var item in _currentPanelItems)
                {
                    if (PerspectiveSelector.GetPanelItems().SingleOrDefault(m => m.PanelItemId.Equals(item.PanelItemId)) == null)
                    {
                        UpdatePanelItemList();
                    }
                }
            }
            catch (Exception)
            {
                UpdatePanelItemList();
            }
        }

        /// <summary>
        /// Everything is hidden before the new ids are shown, so panels left out of the perspective
        /// stay hidden.
        /// </summary>
        private void UpdatePanelItemList()
        {
            _currentPanelItems = PerspectiveSelector.GetPanelItems();
            PanelItemHelper.HideAll();
            Guid[] panelItems = _currentPanelItems.Select(s => s.PanelItemId).ToArray();
            PanelItemHelper.ShowAll(panelItems);
        }


        /// <summary>
        /// ContinuousImpedance is set to null after disposal, so later recorder notifications skip
        /// it through the null check in _OnRecorderProxyPropertyChanged.
        /// </summary>
        public override void Dispose()
        {
            HyperVentilationViewModel.Dispose();
            ReactionTimeStimulatorViewModel.Dispose();
            MainViewModel.LoginViewModel.LoggedOut -= _LoginViewModel_LoggedOut;

            if (PerspectiveSelector != null)
                PerspectiveSelector.PerspectiveUpdated -= _PerspectiveUpdated;

            if (PhoticViewModel != null)
                PhoticViewModel.PropertyChanged -= _PhoticViewModel_PropertyChanged;
            if (HyperVentilationViewModel != null)
                HyperVentilationViewModel.PropertyChanged -= _HVViewModel_PropertyChanged;
            if (ReactionTimeStimulatorViewModel != null)
                ReactionTimeStimulatorViewModel.PropertyChanged -= _RSViewModel_PropertyChanged;
            if (ContinuousImpedance != null)
            {
                ContinuousImpedance.ClearLabels();
                ContinuousImpedance.Dispose();
                ContinuousImpedance = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Subscribed to ConfigLoaded in the constructor but does nothing.
        /// </summary>
        private void State_ConfigLoaded()
        {
        }


        /// <summary>
        /// The layout id is the perspective's SecondLayoutId, or Parameters.DefaultLayoutId when
        /// the selector, the perspective or the id is null. The getter returns null when no
        /// editable layout has that id.
        /// </summary>
        public virtual Layout CLayout
        {
            get
            {
                Guid layoutId = PerspectiveSelector?.Perspective?.SecondLayoutId ?? Parameters.DefaultLayoutId;
                return State.ConfigCache.LayoutsEditable.FirstOrDefault(l => l.LayoutId == layoutId);
            }
            set
            {
                Guid layoutId = PerspectiveSelector?.Perspective?.SecondLayoutId ?? Parameters.DefaultLayoutId;
                var layout = State.ConfigCache.LayoutsEditable.FirstOrDefault(l => l.LayoutId == layoutId);
            }
        }

        /// <summary>
        /// A null mask means every button is shown. The setter starts from All when the mask is
        /// null, then sets or clears one bit. For example, a null mask with the value false leaves
        /// every bit except EventPalette. It then notifies and applies the config cache without a
        /// further notification.
        /// </summary>
        public bool EventPaletteButtonVisibility
        {
            get { return (CLayout.VisibleRightToolbarButtons == null || ((RightToolbarButtonVisibility)CLayout.VisibleRightToolbarButtons).HasFlag(RightToolbarButtonVisibility.EventPalette)); }
            set
            {
                RightToolbarButtonVisibility v = (RightToolbarButtonVisibility)(CLayout.VisibleRightToolbarButtons ?? (int)RightToolbarButtonVisibility.All);
                if (value)
                {
                    CLayout.VisibleRightToolbarButtons = (int)v | (int)RightToolbarButtonVisibility.EventPalette;
                }
                else
                {
                    CLayout.VisibleRightToolbarButtons = (int)v & (~(int)RightToolbarButtonVisibility.EventPalette);
                }

                _SendPropertyChanged(nameof(EventPaletteButtonVisibility));
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        /// <summary>
        /// Same mask scheme as EventPaletteButtonVisibility, for the Toolbar bit.
        /// </summary>
        public bool ToolbarButtonVisibility
        {
            get { return (CLayout.VisibleRightToolbarButtons == null || ((RightToolbarButtonVisibility)CLayout.VisibleRightToolbarButtons).HasFlag(RightToolbarButtonVisibility.Toolbar)); }
            set
            {
                RightToolbarButtonVisibility v = (RightToolbarButtonVisibility)(CLayout.VisibleRightToolbarButtons ?? (int)RightToolbarButtonVisibility.All);
                if (value)
                {
                    CLayout.VisibleRightToolbarButtons = (int)v | (int)RightToolbarButtonVisibility.Toolbar;
                }
                else
                {
                    CLayout.VisibleRightToolbarButtons = (int)v & (~(int)RightToolbarButtonVisibility.Toolbar);
                }

                _SendPropertyChanged(nameof(ToolbarButtonVisibility));
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        /// <summary>
        /// Same mask scheme as EventPaletteButtonVisibility, for the HV bit.
        /// </summary>
        public bool HVButtonVisibility
        {
            get { return (CLayout.VisibleRightToolbarButtons == null || ((RightToolbarButtonVisibility)CLayout.VisibleRightToolbarButtons).HasFlag(RightToolbarButtonVisibility.HV)); }
            set
            {
                RightToolbarButtonVisibility v = (RightToolbarButtonVisibility)(CLayout.VisibleRightToolbarButtons ?? (int)RightToolbarButtonVisibility.All);
                if (value)
                {
                    CLayout.VisibleRightToolbarButtons = (int)v | (int)RightToolbarButtonVisibility.HV;
                }
                else
                {
                    CLayout.VisibleRightToolbarButtons = (int)v & (~(int)RightToolbarButtonVisibility.HV);
                }

                _SendPropertyChanged(nameof(HVButtonVisibility));
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        /// <summary>
        /// Same mask scheme as EventPaletteButtonVisibility, for the Photic bit.
        /// </summary>
        public bool PhoticButtonVisibility
        {
            get { return (CLayout.VisibleRightToolbarButtons == null || ((RightToolbarButtonVisibility)CLayout.VisibleRightToolbarButtons).HasFlag(RightToolbarButtonVisibility.Photic)); }
            set
            {
                RightToolbarButtonVisibility v = (RightToolbarButtonVisibility)(CLayout.VisibleRightToolbarButtons ?? (int)RightToolbarButtonVisibility.All);
                if (value)
                {
                    CLayout.VisibleRightToolbarButtons = (int)v | (int)RightToolbarButtonVisibility.Photic;
                }
                else
                {
                    CLayout.VisibleRightToolbarButtons = (int)v & (~(int)RightToolbarButtonVisibility.Photic);
                }

                _SendPropertyChanged(nameof(PhoticButtonVisibility));
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        /// <summary>
        /// Same mask scheme as EventPaletteButtonVisibility, for the Video bit.
        /// </summary>
        public bool VideoButtonVisibility
        {
            get { return (CLayout.VisibleRightToolbarButtons == null || ((RightToolbarButtonVisibility)CLayout.VisibleRightToolbarButtons).HasFlag(RightToolbarButtonVisibility.Video)); }
            set
            {
                RightToolbarButtonVisibility v = (RightToolbarButtonVisibility)(CLayout.VisibleRightToolbarButtons ?? (int)RightToolbarButtonVisibility.All);
                if (value)
                {
                    CLayout.VisibleRightToolbarButtons = (int)v | (int)RightToolbarButtonVisibility.Video;
                }
                else
                {
                    CLayout.VisibleRightToolbarButtons = (int)v & (~(int)RightToolbarButtonVisibility.Video);
                }

                _SendPropertyChanged(nameof(VideoButtonVisibility));
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        /// <summary>
        /// Same mask scheme as EventPaletteButtonVisibility, for the RTS bit.
        /// </summary>
        public bool RTSButtonVisibility
        {
            get { return (CLayout.VisibleRightToolbarButtons == null || ((RightToolbarButtonVisibility)CLayout.VisibleRightToolbarButtons).HasFlag(RightToolbarButtonVisibility.RTS)); }
            set
            {
                RightToolbarButtonVisibility v = (RightToolbarButtonVisibility)(CLayout.VisibleRightToolbarButtons ?? (int)RightToolbarButtonVisibility.All);
                if (value)
                {
                    CLayout.VisibleRightToolbarButtons = (int)v | (int)RightToolbarButtonVisibility.RTS;
                }
                else
                {
                    CLayout.VisibleRightToolbarButtons = (int)v & (~(int)RightToolbarButtonVisibility.RTS);
                }

                _SendPropertyChanged(nameof(RTSButtonVisibility));
                State.ConfigCache.ApplyWithoutNotify();
            }
        }

        public bool ShowContinuousImpedance
        {
            get { return _showContinuousImpedance; }
            set
            {
                _showContinuousImpedance = value;
                _SendPropertyChanged(nameof(ShowContinuousImpedance));
            }
        }


        /// <summary>
        /// With no recorder this returns false. Reading it while impedance is off also sets
        /// ShowContinuousImpedance to false, which raises that property's change.
        /// </summary>
        public bool IsContinuousImpedanceOn
        {
            get
            {
                if (RecorderProxy == null)
                    return false;

                if (!RecorderProxy.ContinuousImpedanceOn)
                    ShowContinuousImpedance = false;

                return RecorderProxy.ContinuousImpedanceOn;
            }
        }

        /// <summary>
        /// Disabled whenever photic is popped out, whatever the stored flag says.
        /// </summary>
        public bool IsPhoticEnabled
        {
            get { return _isPhoticEnabled && !_IsPhoticPoppedOut(); }
            set
            {
                if (_isPhoticEnabled != value)
                {
                    _isPhoticEnabled = value;
                    _SendPropertyChanged("IsPhoticEnabled");
                }
            }
        }

        /// <summary>
        /// Starts true, so HV is enabled by default unless it is popped out.
        /// </summary>
        private bool _isHVEnabled = true;
        /// <summary>
        /// Is the HV button enabled.  (HV Button is Enabled)
        /// </summary>
        public bool IsHVEnabled
        {
            get { return _isHVEnabled  && !_IsHVPoppedOut(); }
            set
            {
                if (_isHVEnabled != value)
                {
                    _isHVEnabled = value;
                    _SendPropertyChanged(nameof(IsHVEnabled));
                }
            }
        }

        /// <summary>
        /// Starts true, like the HV flag.
        /// </summary>
        private bool _isRSEnabled = true;
        /// <summary>
        /// Is the RS button enabled.  (RS Button is enabled.)
        /// </summary>
        public bool IsRSEnabled
        {
            get { return _isRSEnabled && !_IsRSPoppedOut(); }
            set
            {
                if (_isRSEnabled != value)
                {
                    _isRSEnabled = value;
                    _SendPropertyChanged(nameof(IsRSEnabled));
                }
            }
        }

        /// <summary>
        /// A non-null PopOut means the photic panel is shown in its own window.
        /// </summary>
        private bool _IsPhoticPoppedOut()
        {
            return PhoticViewModel?.PopOut != null;
        }

        private bool _IsHVPoppedOut()
        {
            return HyperVentilationViewModel?.PopOut != null;
        }

        private bool _IsRSPoppedOut()
        {
            return ReactionTimeStimulatorViewModel?.PopOut != null;
        }

        private void _PhoticViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(PhoticViewModel.PopOut)))
                _SendPropertyChanged(nameof(IsPhoticEnabled));
        }



        /// <summary>
        /// New impedance results are applied only while ContinuousImpedance exists and the results
        /// aren't null. Labels are copied from a clone of the recorder's labels on the UI thread,
        /// only if none exist yet, and before the results are assigned. Errors are logged, and the
        /// base handler always runs afterward.
        /// </summary>
        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(RecorderProxy.LastImpedanceResults)) && ContinuousImpedance != null)
            {
                if (RecorderProxy.LastImpedanceResults != null)
                {
                    try
                    {
                        if (!ContinuousImpedance.HasLabels())
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ContinuousImpedance.ResetLabels((LabelCollection)RecorderProxy.Labels.Clone());
                            });
                        }

                        ContinuousImpedance.ImpedanceResults = (ImpedanceResults)RecorderProxy.LastImpedanceResults;
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error(ex);
                    }
                }
            }
            else if (e.PropertyName.Equals(nameof(RecorderProxy.ContinuousImpedanceOn)))
            {
                // Re-raising this lets bindings re-read the getter, which may also clear
                // ShowContinuousImpedance.
                _SendPropertyChanged(nameof(IsContinuousImpedanceOn));
            }

            base._OnRecorderProxyPropertyChanged(sender, e);
        }
    }
}
