/*
 * Drives the locked patient-room screen. It decides which of the mutually exclusive overlays
 * (not-recording, help, message, Wi-Fi, event list, login) hides the main content, and it reads
 * and writes panel visibility and sizes in the current layout held by the config cache. Events
 * from the main view model, the recorder proxy, the perspective state and the video view model are
 * turned into property-change notifications, so bindings re-read the layout values derived from
 * them. The help page is loaded lazily from an XPS byte buffer supplied by the recorder and stays
 * open as a registered package until disposal. A one-second timer refreshes the displayed clock,
 * and Dispose unhooks the events, stops the timer and closes the help package.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Desktop.Logics;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Parameters;
using ralvaTra.Patient.ViewModels.Logics;
using ralvaTra.Acquire.ViewModels.Logics;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Toolbox.Utils;
using System.Windows;
using System.Windows.Xps.Packaging;
using System.Diagnostics;
using System.Timers;
using ralvaTra.Signum.ViewModels.Logics;
using System.Windows.Documents;
using System.Windows.Controls;
using ralvaTra.Patient.Extensions;
using log4net;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// Owns the child video, FENVEZA, overview and Wi-Fi view models. Layout properties that read
    /// CLayout fall back to defaults when no layout matches. Their setters dereference CLayout
    /// directly, so they need a matching layout to exist.
    /// </summary>
    public class PatientRoomViewModel : RecorderViewModelBase, IDisposable
    {

        /// <summary>
        /// The package, its store URI and the document are kept in fields rather than locals so
        /// that _CloseHelpPackage, called on a failed load or from Dispose, can unregister and
        /// close all three together.
        /// </summary>
        private Package _xpsPackage;
        private Uri _xpsPackageUri;
        private XpsDocument _xpsDocument;
        /// <summary>
        /// Created and started in the constructor, stopped and disposed by _StopTimers during
        /// Dispose.
        /// </summary>
        private Timer _currentTimeUpdateTimer;

        private bool _isVideo1Visible;
        private bool _isVideo2Visible;
        private bool _isFENVEZAVisible;
        private bool _isFENVEZASelected;
        private bool _isTrendSelected;
        private DateTime _currentTime;
        private bool _isNotRecordingToggled;
        private bool _isHelpToggled;
        private bool _isMessageToggled;
        private bool _isWifiToggled;
        private VideoDisplayMode _lastVideoDisplayMode;
        private bool _isMainContentVisible;
        private bool _isEventListVisible;
        private bool _isLoginViewVisible;
        /// <summary>
        /// Null until a help page loads successfully. After that _LoadHelpPage returns early, so
        /// the page is loaded at most once per instance.
        /// </summary>
        private FixedDocumentSequence _helpPage;
        /// <summary>
        /// Guards _helpPage, so a read through HelpPage cannot interleave with a load in progress.
        /// </summary>
        private readonly object _helpPageLock = new object();

        public WifiViewModel WifiViewModel { get; private set; }
  
        /// <summary>
        /// Set by _SetVideosVisibility from the number of initialised cameras. Like most simple
        /// setters here, it notifies even when the value is unchanged.
        /// </summary>
        public bool IsVideo1Visible
        {
            get { return _isVideo1Visible; }
            set
            {
                _isVideo1Visible = value;
                _SendPropertyChanged("IsVideo1Visible");
            }
        }

        public bool IsVideo2Visible
        {
            get { return _isVideo2Visible; }
            set
            {
                _isVideo2Visible = value;
                _SendPropertyChanged("IsVideo2Visible");
            }
        }

        public bool IsFENVEZAVisible
        {
            get { return _isFENVEZAVisible; }
            set 
            { 
                _isFENVEZAVisible = value;
                _SendPropertyChanged("IsFENVEZAVisible"); 
            }
        }

        /// <summary>
        /// The equality check matters here: the headbox check in _CheckTurnOffHeadbox runs only on
        /// a real change, and only when the new value is false.
        /// </summary>
        public bool IsFENVEZASelected
        {
            get { return _isFENVEZASelected; }
            set
            {
                if (value == _isFENVEZASelected) return;
                _isFENVEZASelected = value;
                _CheckTurnOffHeadbox();
                _SendPropertyChanged("IsFENVEZASelected");
            }
        }


        /// <summary>
        /// Patient info defaults to shown. When MainViewModel, Config or GlobalParametersEditable
        /// is null, the nullable result has no value and the first operand is true. Otherwise the
        /// PatientInfo flag decides: a LockedModeVisibility without that flag yields false.
        /// </summary>
        public bool IsPatientInfoVisible => !(MainViewModel?.Config?.GlobalParametersEditable?.LockedModeVisibility.HasFlag(LockedModeVisibilityEnum.PatientInfo)).HasValue || (bool)(MainViewModel?.Config?.GlobalParametersEditable?.LockedModeVisibility.HasFlag(LockedModeVisibilityEnum.PatientInfo));

        /// <summary>
        /// The headbox check runs only when FENVEZA is deselected while the main content is showing. It
        /// is the moment the user leaves the FENVEZA view.
        /// </summary>
        private void _CheckTurnOffHeadbox()
        {
            if (!_isFENVEZASelected && _isMainContentVisible) //Check if user switched away from FENVEZA to check if headbox needs to shut down
            {
                try
                {
                    if (RecorderProxy != null)
                    {
                        RecorderProxy.CheckTurnOffHeadBox();
                    }
                }
                catch (Exception ex) //Checking headbox status may throw if no headbox is connected or there is a connection issue
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Set together with IsFENVEZASelected by _SelectFENVEZAOrTrend, which keeps exactly one of
        /// the two selected.
        /// </summary>
        public bool IsTrendSelected
        {
            get { return _isTrendSelected; }
            set 
            { 
                _isTrendSelected = value;
                _SendPropertyChanged("IsTrendSelected"); 
            }
        }

        /// <summary>
        /// Computed on every read, so bindings see a change only when
        /// _PropertiesThatDependOnLicenseSendPropertyChangd raises TrendsVisible. This happens
        /// after loading, on a perspective ID change and when the setup view toggles.
        /// </summary>
        public bool TrendsVisible
        {
            get
            {
                // Trends are hidden when there is no perspective overview setup, when the setup
                // has no overviews, or when the trend feature is not licensed.
                if (PerspectiveSelector is null || PerspectiveSelector.Perspective is null || PerspectiveSelector.Perspective.OverviewSetup is null) return false;
                if (State.Perspective.OverviewSetup.Overviews.Count() == 0) return false;
                if (!State.LicenseClient.IsAllowed(Features.Trend)) return false;

                //By default always show. 
                return true;
            }
        }

        public DateTime CurrentTime
        {
            get { return _currentTime; }
            set 
            { 
                _currentTime = value;
                _SendPropertyChanged("CurrentTime");
            }
        }

        /// <summary>
        /// Reached from the recorder's DisplayNotRecordingOverlay through
        /// _OnRecorderProxyPropertyChanged and _MainViewModelLoaded. The equality check stops
        /// repeated notifications from re-running the overlay cascade.
        /// </summary>
        public bool IsNotRecordingToggled
        {
            get { return _isNotRecordingToggled; }
            set
            {
                if (_isNotRecordingToggled == value) return;
                _isNotRecordingToggled = value;
                _SendPropertyChanged("IsNotRecordingToggled");
                // Turning the overlay on hides main content and closes help, message and Wi-Fi
                // through the private toggles. These only set the field, notify and, for Wi-Fi,
                // stop the refresh. They skip the public setters' logic that would show main
                // content again.
                if (_isNotRecordingToggled)
                {
                    IsMainContentVisible = false;
                    _ToggleHelp(false);
                    _ToggleMessage(false);
                    _ToggleWifi(false);
                }
                else
                {
                    //MainViewModel.IsSetupViewVisible can be true when turning on not recording before having login. In that case we should not show main content
                    if (!MainViewModel.IsSetupViewVisible) IsMainContentVisible = true;
                }

            }
        }

        /// <summary>
        /// _LoadHelpPage runs on every assignment, even an unchanged one. A load that failed or was
        /// skipped earlier is therefore retried each time, and once a page is loaded the call
        /// returns at once. When IsMainContentVisible becomes true it sets this property to false
        /// again, and that re-entrant call takes the equal-value branch.
        /// </summary>
        public bool IsHelpToggled
        {
            get { return _isHelpToggled; }
            set
            {
                if(_isHelpToggled == value)
                {
                    _LoadHelpPage();
                    return;
                }
                _LoadHelpPage();
                _ToggleHelp(value);
                // Opening help hides main content and closes the other two overlays. Closing it
                // brings main content back unless the not-recording overlay still covers the
                // screen.
                if (_isHelpToggled)
                {
                    IsMainContentVisible = false;
                    _ToggleMessage(false);
                    _ToggleWifi(false);
                }
                else
                {
                    if(!IsNotRecordingToggled) IsMainContentVisible = true;
                }
            }
        }

        /// <summary>
        /// Sets the field and notifies with no further logic. The other overlays use it to close
        /// help without touching main content.
        /// </summary>
        private void _ToggleHelp(bool value)
        {
            _isHelpToggled = value;
            _SendPropertyChanged("IsHelpToggled");
        }

        /// <summary>
        /// Same pattern as IsHelpToggled but without loading anything: opening hides main content
        /// and closes help and Wi-Fi, and closing restores main content unless not-recording is
        /// active.
        /// </summary>
        public bool IsMessageToggled
        {
            get { return _isMessageToggled; }
            set
            {
                if (_isMessageToggled == value) return;
                _ToggleMessage(value);
                if (_isMessageToggled)
                {
                    IsMainContentVisible = false;
                    _ToggleHelp(false);
                    _ToggleWifi(false);
                }
                else
                {
                    if (!IsNotRecordingToggled) IsMainContentVisible = true;
                }
            }
        }

        private void _ToggleMessage(bool value)
        {
            _isMessageToggled = value;

            _SendPropertyChanged("IsMessageToggled");
        }

        /// <summary>
        /// Same pattern again. Here the private toggle also starts or stops the Wi-Fi network list
        /// refresh.
        /// </summary>
        public bool IsWifiToggled
        {
            get { return _isWifiToggled; }
            set
            {
                if (_isWifiToggled == value) return;
                _ToggleWifi(value);
                if (_isWifiToggled)
                {
                    IsMainContentVisible = false;
                    _ToggleHelp(false);
                    _ToggleMessage(false);
                }
                else
                {
                    if (!IsNotRecordingToggled) IsMainContentVisible = true;
                }
            }
        }

        /// <summary>
        /// The network list refreshes only while the Wi-Fi overlay is open. Other overlays call
        /// this with false even when Wi-Fi is already closed, so StopRefreshNetworkList can be
        /// called repeatedly. WifiViewModel must already exist, because it is used unconditionally.
        /// </summary>
        private void _ToggleWifi(bool value)
        {
            _isWifiToggled = value;
            if (_isWifiToggled)
            {
                WifiViewModel.StartRefreshNetworkList();
            }
            else
            {
                WifiViewModel.StopRefreshNetworkList();
            }

            _SendPropertyChanged("IsWifiToggled");
        }

        public VideoDisplayMode LastVideoDisplayMode
        {
            get { return _lastVideoDisplayMode; }
            set 
            { 
                _lastVideoDisplayMode = value;
                _SendPropertyChanged("LastVideoDisplayMode");
            }
        }

        /// <summary>
        /// Hiding main content only sets the flag. Showing it also closes every overlay, restores
        /// video and re-checks the headbox.
        /// </summary>
        public bool IsMainContentVisible
        {
            get { return _isMainContentVisible; }
            set
            {
                if (_isMainContentVisible == value) return;
                // The field is set and notified before the cascade below. When the overlay setters
                // close and call IsMainContentVisible = true, they stop at the equality check
                // instead of recursing.
                _isMainContentVisible = value;
                _SendPropertyChanged("IsMainContentVisible");
                if (_isMainContentVisible)
                {
                    IsHelpToggled = false;
                    IsMessageToggled = false;
                    IsWifiToggled = false;
                    // Restores the combined video and FENVEZA display when the video view model
                    // allows that mode.
                    if (VideoViewModel.CanShowVideo(VideoDisplayMode.VideoAndFENVEZA))
                    {
                        VideoViewModel.ExecuteShowVideo(VideoDisplayMode.VideoAndFENVEZA);
                    }
                    // This runs after the main content becomes visible again. It turns the headbox
                    // off only if FENVEZA is not the selected view.
                    _CheckTurnOffHeadbox();  //If FENVEZAView is Visible again all good, do nothing else we might cause an exception
                }
            }
        }

        public bool IsEventListVisible
        {
            get { return _isEventListVisible; }
            set 
            { 
                _isEventListVisible = value;
                _SendPropertyChanged("IsEventListVisible");
            }
        }

        /// <summary>
        /// True only while _ExecuteUnlock is waiting for the login to finish or be cancelled.
        /// </summary>
        public bool IsLoginViewVisible
        {
            get { return _isLoginViewVisible; }
            set 
            { 
                _isLoginViewVisible = value;
                _SendPropertyChanged("IsLoginViewVisible");
            }
        }


        public Command ShowSetupViewCommand { get; private set; }
        public Command ToggleEventListCommand { get; private set; }
        public Command UnlockCommand { get; private set; }

        /// <summary>
        /// Created in the constructor. FENVEZAViewModel receives this VideoViewModel instance, so
        /// the two share video state.
        /// </summary>
        public VideoViewModel VideoViewModel { get; private set; }
        public FENVEZAViewModel FENVEZAViewModel { get; private set; }
        public OverviewViewModel OverviewViewModel { get; private set; }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(PatientRoomViewModel));

        /// <summary>
        /// Splitter heights are 4 pixels and are reported as 0 by the getters when their position
        /// is unused. Video rows start at one star each and collapse to 0 pixels when hidden.
        /// </summary>
        private GridLength _overviewGridSplitterHeight = new GridLength(4);
        private GridLength _overviewBottomGridSplitterHeight = new GridLength(4);
        private GridLength _video1Height = new GridLength(1, GridUnitType.Star);
        private GridLength _video2Height = new GridLength(1, GridUnitType.Star);
        public int DefaultLockedOverviewPanelNoTrendsHeight = 70;
        /// <summary>
        /// Pixel height of the overview panel used when trends are not visible, in place of the
        /// star-weighted layout height.
        /// </summary>
        private int _lockedOverviewPanelNoTrendHeight = 70;
        /// <summary>
        /// Order matters: VideoViewModel must exist before FENVEZAViewModel, which takes it as an
        /// argument. The event handlers are attached only after all three child view models exist.
        /// Dispose detaches the three subscriptions in the same set.
        /// </summary>
        public PatientRoomViewModel(MainViewModel main, RecorderProxy recorder)
            : base(main, recorder)
        {
            // Started first, so CurrentTime begins updating about one second after construction.
            _StartCurrentTimeTimer();
            ShowSetupViewCommand = new Command(_CanShowSetupView, _ExecuteShowSetupView);
            ToggleEventListCommand = new Command(_CanToggleEventList, _ExecuteToggleEventList);
            UnlockCommand = new Command(_CanUnlock, _ExecuteUnlock);
            OverviewViewModel = new OverviewViewModel(main);
            VideoViewModel = new VideoViewModel(main, main.RecorderProxy);
            VideoViewModel.ShowNotRecordingOverlay = true;
            FENVEZAViewModel = new FENVEZAViewModel(main, main.RecorderProxy, VideoViewModel);

            MainViewModel.PropertyChanged += _MainViewModelPropertyChanged;
            VideoViewModel.VideoInitilized += _SetVideosVisibility;
            // The FENVEZA visibility is set before any layout binding reads it. It is refreshed on
            // changes to the setup view and to the perspective.
            SetFENVEZAVisibility();
            // Must exist before any overlay toggle runs, because _ToggleWifi calls it without a
            // null check.
            WifiViewModel = new WifiViewModel();

            main.State.PerspectiveChanged += State_PerspectiveChanged;
         
        }

        /// <summary>
        /// Only a change of perspective ID is handled. Because CLayout is chosen by the
        /// perspective's LayoutId, every layout-derived property is re-announced so bindings
        /// re-read the newly selected layout.
        /// </summary>
        private void State_PerspectiveChanged(object sender, PerspectiveUpdatedEventArgs e)
        {
            if (e.Changed.HasFlag(PerspectiveChangedProperties.PerspectiveID))
            {
                _PropertiesThatDependOnLicenseSendPropertyChangd();
                _SendPropertyChanged(nameof(IsPatientInfoVisible));
                SetFENVEZAVisibility();
                _SendPropertyChanged(nameof(LivePanelVisible));
                _SendPropertyChanged(nameof(DeadPanelVisible));
                _SendPropertyChanged(nameof(VideoPanelVisible));
                _SendPropertyChanged(nameof(RoutineVideo1Visibility));
                _SendPropertyChanged(nameof(RoutineVideo2Visibility));
                _SendPropertyChanged(nameof(OverviewGridSplitterHeight));
                _SendPropertyChanged(nameof(OverviewBottomGridSplitterHeight));
                _SendPropertyChanged(nameof(Video1Height));
                _SendPropertyChanged(nameof(Video2Height));
                _SendPropertyChanged(nameof(LivePanelWidth));
                _SendPropertyChanged(nameof(DeadPanelWidth));
                _SendPropertyChanged(nameof(VideoPanelWidth));
                _SendPropertyChanged(nameof(LiveDeadVideoPanelHeight));
                _SendPropertyChanged(nameof(OverviewLocation));
                _SendPropertyChanged(nameof(GridSplitterOverviewLocation));
            }
        }


        /// <summary>
        /// Maps the number of initialised cameras to visibility and enabled flags. Setting the
        /// enabled flags raises RoutineVideo1Visibility and RoutineVideo2Visibility, whose getters
        /// then sync each video's IsVisible and row height. Counts other than 0, 1 or 2 leave every
        /// flag unchanged.
        /// </summary>
        private void _SetVideosVisibility(int numberOfVideosInitilized)
        {
            switch (numberOfVideosInitilized)
            {
                case 0:
                    IsVideo1Visible = false;
                    IsVideo2Visible = false;
                    IsVideo1Enabled = false;
                    IsVideo2Enabled = false;
                    // With no cameras there is no video to show, so the selection falls to FENVEZA
                    // when it is visible and to trends otherwise.
                    _SelectFENVEZAOrTrend();
                    break;
                case 1:
                    IsVideo1Visible = true;
                    IsVideo2Visible = false;
                    IsVideo1Enabled = true;
                    IsVideo2Enabled = false;
                    break;
                case 2:
                    IsVideo1Visible = true;
                    IsVideo2Visible = true;
                    IsVideo1Enabled = true;
                    IsVideo2Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// forceHide hides FENVEZA without consulting the config. Otherwise visibility is
        /// recomputed from the locked-mode flags on construction, on setup-view changes and on
        /// perspective changes.
        /// </summary>
        internal void SetFENVEZAVisibility(bool forceHide = false)
        {
            if (forceHide)
            {
                IsFENVEZAVisible = false;
                return;
            }

            // Unlike patient info, the FENVEZA defaults to hidden when the config chain yields no
            // value. It is shown only when the FENVEZA flag is set.
            IsFENVEZAVisible = (MainViewModel?.Config?.GlobalParametersEditable?.LockedModeVisibility.HasFlag(LockedModeVisibilityEnum.FENVEZA)).HasValue && (bool)(MainViewModel?.Config?.GlobalParametersEditable?.LockedModeVisibility.HasFlag(LockedModeVisibilityEnum.FENVEZA));
        }

        /// <summary>
        /// Switching to trends sets IsFENVEZASelected to false. When that is a real change, the
        /// headbox check in _CheckTurnOffHeadbox runs.
        /// </summary>
        private void _SelectFENVEZAOrTrend()
        {
            if (_isFENVEZAVisible)
            {
                IsFENVEZASelected = true;
                IsTrendSelected = false;
            }
            else
            {
                IsFENVEZASelected = false;
                IsTrendSelected = true;
            }
        }

        /// <summary>
        /// Syncs the not-recording overlay with the recorder and refreshes license-dependent
        /// bindings before the base class handles the loaded event.
        /// </summary>
        protected override void _MainViewModelLoaded()
        {
            IsNotRecordingToggled = RecorderProxy.DisplayNotRecordingOverlay;
            _PropertiesThatDependOnLicenseSendPropertyChangd();
            base._MainViewModelLoaded();
        }

        /// <summary>
        /// Raises every property whose getter depends on the trend or video license or on
        /// TrendsVisible, so bindings re-evaluate them together.
        /// </summary>
        private void _PropertiesThatDependOnLicenseSendPropertyChangd()
        {
            _SendPropertyChanged(nameof(TrendsVisible));
            _SendPropertyChanged(nameof(HasVideoLicense));
            _SendPropertyChanged(nameof(OverviewPanelVisible));
            _SendPropertyChanged(nameof(OverviewPanelHeight));
            _SendPropertyChanged(nameof(BottomOverviewHeight));
        }
       
        /// <summary>
        /// Mirrors the recorder's DisplayNotRecordingOverlay into the overlay toggle. The toggle's
        /// setter ignores unchanged values, so repeated notifications are harmless.
        /// </summary>
        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayNotRecordingOverlay")
            {
                IsNotRecordingToggled = RecorderProxy.DisplayNotRecordingOverlay;
                
            }
            base._OnRecorderProxyPropertyChanged(sender, e);
        }

        /// <summary>
        /// Returns whatever _LoadHelpPage has stored, or null while nothing has loaded.
        /// </summary>
        public FixedDocumentSequence HelpPage
        {
            get
            {
                lock (_helpPageLock)
                {
                    return _helpPage;
                }
            }
        }

        /// <summary>
        /// Under the lock: returns if a page is already loaded, does nothing under remote control,
        /// and otherwise asks the recorder for HelpPageInfo and parses it. The early returns leave
        /// the method, so HelpPage is announced only after a fetch attempt. Exceptions are logged
        /// and not rethrown, leaving _helpPage null so the next help toggle retries.
        /// </summary>
        private void _LoadHelpPage()
        {
            try
            {
                lock (_helpPageLock) 
                {
                    _logger.Debug("Inside _LoadHelpPage");
                    if (_helpPage != null) 
                    {
                        _logger.Debug("HelpPage already loaded!");
                        return;
                    }

                    if (MainViewModel.IsRemoteControl) return;
                    var info = MainViewModel.RecorderProxy.GetInfo(ExtensionInfoTypes.HelpPageInfo);
                    _logger.DebugFormat("HelpPageInfo = null? {0}", info == null ? "yes" : "no");
                    _LoadHelpPageFromInfo(info);
                }
                _SendPropertyChanged("HelpPage");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Only a HelpPageInfo whose name contains ".xps" in any letter case is loaded, so
        /// "Manual.XPS" becomes "manual.xps" and matches. Null or other info types are logged and
        /// ignored, and errors from the XPS load are logged here.
        /// </summary>
        private void _LoadHelpPageFromInfo(IInfoBase info)
        {
            if(info == null) {
                _logger.Debug("info == null");
                return;
            }
      
            if(!(info is HelpPageInfo)) {
                _logger.Debug("Wrong info received: " + info.ToString());
                return;
            }    

            var hpInfo = info as HelpPageInfo;

            try
            {
                if(hpInfo.HelpPage.Name.ToLower().Contains(".xps")) {
                    _LoadHelpPageFromXpsStream(hpInfo.HelpPage.Data, hpInfo.HelpPage.Name);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Wraps the buffer in a memory stream, opens it as a package and registers it in
        /// PackageStore under a URI built from the name, which the XpsDocument constructor is given
        /// as its path. The name must form an absolute URI, or the Uri constructor throws and the
        /// catch cleans up.
        /// </summary>
        private void _LoadHelpPageFromXpsStream(Byte[] xpsBuffer,String name) 
        {
            _logger.Debug("_LoadHelpPageFromXpsStream");
            var stm = new System.IO.MemoryStream(xpsBuffer);
            _logger.Debug("Stream Created");

            _xpsPackage = System.IO.Packaging.Package.Open(stm);
            _logger.Debug("Package Opened");
            // Records whether the store registration happened, so cleanup removes the entry only
            // when it exists.
            bool packageAdded = false;
            try
            {
                _xpsPackageUri = new Uri(name);
                System.IO.Packaging.PackageStore.AddPackage(_xpsPackageUri, _xpsPackage);
                packageAdded = true;
                _logger.Debug("Package added");
                _xpsDocument = new XpsDocument(_xpsPackage, System.IO.Packaging.CompressionOption.Normal, _xpsPackageUri.ToString());
                _logger.Debug("Document Created");
                var result = _xpsDocument.GetFixedDocumentSequence();
                _logger.Debug("FixedDocumentSequence received");
                // Assigned last, so a failure at any earlier step leaves _helpPage null.
                _helpPage = result;
            }
            catch
            {
                _CloseHelpPackage(packageAdded);
                throw;
            }
        } 

        /// <summary>
        /// The store entry is removed before the document and package are closed. The fields are
        /// then cleared, so Dispose's null check skips a second close. A non-null _xpsPackage after
        /// a load therefore means it was both opened and registered.
        /// </summary>
        private void _CloseHelpPackage(bool removeFromStore)
        {
            if (removeFromStore) PackageStore.RemovePackage(_xpsPackageUri);
            _xpsDocument?.Close();
            _xpsPackage.Close();
            _xpsPackage = null;
            _xpsPackageUri = null;
            _xpsDocument = null;
        }

        /// <summary>
        /// Only IsSetupViewVisible is handled. Bindings are refreshed at once, and the system lock
        /// and main content update run through the dispatcher.
        /// </summary>
        private void _MainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSetupViewVisible")
            {
                SetFENVEZAVisibility();
                _SendPropertyChanged(nameof(IsPatientInfoVisible));
                _PropertiesThatDependOnLicenseSendPropertyChangd();
                _DispatcherInvoke(delegate
                {
                    try
                    {
                        if (MainViewModel.IsRemoteControl)
                        {
                            return;
                        }
                        // Passes 1 while the setup view is visible and 0 while the locked screen
                        // is showing. This is skipped under remote control.
                        _EnableWindowsTaskSwitching(MainViewModel.IsSetupViewVisible ? 1 : 0);
                    }
                    catch (Exception ex)
                    {
                        MainViewModel.Error = ex;
                    }
                    finally
                    {
                        // Runs in finally, so main content is recomputed even after the
                        // remote-control return or an error. Example: setup hidden and no
                        // not-recording overlay gives true, and setup visible gives false.
                        IsMainContentVisible = !MainViewModel.IsSetupViewVisible && !RecorderProxy.DisplayNotRecordingOverlay;
                    }
                });
            }
        }


        /// <summary>
        /// Passes the same 1 or 0 to each WinLock call. Exceptions from those calls reach the
        /// caller, which stores them in MainViewModel.Error. Only the taskbar visibility and the
        /// main-window focus are guarded here, and their failures are just logged.
        /// </summary>
        private static void _EnableWindowsTaskSwitching(int enable)
        {
            WinLock.TaskManager_Enable_Disable(enable);
            WinLock.Desktop_Show_Hide(enable);
            WinLock.AltTab1_Enable_Disable(enable);
            WinLock.TaskSwitching_Enable_Disable(enable);
            WinLock.Keys_Enable_Disable(enable);
            WinLock.StartButton_Show_Hide(enable);
            try
            {
                Taskbar.Visible = (enable == 1);
                Application.Current.MainWindow.Focus();
            }
            catch (Exception ex)
            {
                _logger.Error("Error hiding taskbar/startbutton", ex);
            }
        }

        /// <summary>
        /// Unlock is offered only while the locked screen is showing, meaning the setup view is
        /// hidden.
        /// </summary>
        private bool _CanUnlock()
        {
            return !MainViewModel.IsSetupViewVisible;
        }

        /// <summary>
        /// Declared async void, so every exception is caught inside and stored in
        /// MainViewModel.Error rather than escaping the command. The login view is shown only while
        /// the login task is pending.
        /// </summary>
        private async void _ExecuteUnlock()
        {
            try
            {
                if (VideoViewModel.HideAllVideosCommand.CanExecute(null))
                {
                    VideoViewModel.HideAllVideos(true);
                }

                IsLoginViewVisible = true;
                bool unlocked = await MainViewModel.LoginViewModel.GetLoggedInOrCancelledTask();
                IsLoginViewVisible = false;
                // A successful login opens the setup view, which triggers
                // _MainViewModelPropertyChanged. A cancelled one brings back the current video
                // that was hidden before the login.
                if (unlocked)
                {
                    MainViewModel.IsSetupViewVisible = true;
                }
                else
                {
                    if (VideoViewModel.ShowCurrentVideoCommand.CanExecute(null))
                    {
                        VideoViewModel.ShowCurrentVideoCommand.Execute(null);
                    }
                }

                // When the operator's FENVEZA view is visible, the amplifier is switched to
                // impedance mode. This requires it to report status, to not be sending data to the
                // PC, to not be asleep, and to not already have impedance in its recording mode.
                // Failures are only logged.
                if (MainViewModel.OperatorViewModel.IsFENVEZAViewVisible)
                {
                    try
                    {
                        if (RecorderProxy.AmplifierStatus != null && !RecorderProxy.AmplifierStatus.IsSendingDataToPC && RecorderProxy.AmplifierStatus.Mode != AmplifierModes.Sleep
                            && RecorderProxy.AmplifierSetup != null && !RecorderProxy.AmplifierSetup.RecordingMode.HasFlag(RecordingModes.Impedance))
                        {
                            MainViewModel.RecorderProxy.ChangeAmplifierMode(AmplifierModes.Impedance, false);
                        }
                        return;
                    }
                    catch (Exception ex) //Changing amplifier mode may throw if no headbox is connected or there is a connection issue
                    {
                        _logger.Error(ex);
                    }
                }


            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

       

        /// <summary>
        /// The event list can be toggled only when at least one event exists.
        /// </summary>
        private bool _CanToggleEventList()
        {
            return MainViewModel.EventsViewModel.Events.Count > 0;
        }

        /// <summary>
        /// Closing hides the list first and then shows main content, which also closes any overlay.
        /// Opening hides main content first. Hiding main content leaves the other overlay flags as
        /// they are.
        /// </summary>
        private void _ExecuteToggleEventList()
        {
            try
            {
                if (IsEventListVisible)
                {
                    IsEventListVisible = false;
                    IsMainContentVisible = true;
                }
                else
                {
                    IsMainContentVisible = false;
                    IsEventListVisible = true;
                }
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        /// <summary>
        /// Always enabled. Setting IsSetupViewVisible below triggers _MainViewModelPropertyChanged,
        /// which hides main content and re-enables task switching.
        /// </summary>
        private bool _CanShowSetupView()
        {
            return true;
        }

        private void _ExecuteShowSetupView()
        {
            MainViewModel.IsSetupViewVisible = true;
        }

        /// <summary>
        /// Fires every 1000 ms with AutoReset on. System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, so CurrentTime is set off the UI thread.
        /// </summary>
        private void _StartCurrentTimeTimer()
        {
            _currentTimeUpdateTimer = new Timer(1000);
            _currentTimeUpdateTimer.AutoReset = true;
            _currentTimeUpdateTimer.Elapsed += new ElapsedEventHandler(_CurrentTimeUpdateTimerElapsed);
            _currentTimeUpdateTimer.Enabled = true;
            _currentTimeUpdateTimer.Start();
        }

        private void _StopTimers()
        {
            _currentTimeUpdateTimer.Stop();
            _currentTimeUpdateTimer.Dispose();
            _currentTimeUpdateTimer = null;
        }

        /// <summary>
        /// Errors are logged so a failing tick never escapes the timer callback.
        /// </summary>
        private void _CurrentTimeUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                CurrentTime = TimeTools.Now;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }


        /// <summary>
        /// Handlers are detached first, so no event can reach this instance during teardown. The
        /// help package is closed only if it is still open, and removing it from the store is
        /// correct then, because a non-null package is always a registered one.
        /// </summary>
        public override void Dispose()
        {
            MainViewModel.PropertyChanged -= _MainViewModelPropertyChanged;
            VideoViewModel.VideoInitilized -= _SetVideosVisibility;
            MainViewModel.State.PerspectiveChanged -= State_PerspectiveChanged;
            _StopTimers();
            if (_xpsPackage != null)
            {
                _CloseHelpPackage(true);
            }
            WifiViewModel.Dispose();
            base.Dispose();
        }

        //Faster access when getting/setting visibilty & posotion
        public Layout CLayout
        {
            // Uses the perspective's LayoutId, or the default layout ID when there is no
            // perspective, and looks it up in the editable layouts. The result is null when no
            // layout matches, which is why the getters fall back to defaults.
            get
            {
                Guid layoutId = PerspectiveSelector?.Perspective?.LayoutId ?? Parameters.DefaultLayoutId;
                return State.ConfigCache.LayoutsEditable.FirstOrDefault(l => l.LayoutId == layoutId);
            }

            set
            {
                Guid layoutId = PerspectiveSelector?.Perspective?.LayoutId ?? Parameters.DefaultLayoutId;
                State.ConfigCache.LayoutsEditable.FirstOrDefault(l => l.LayoutId == layoutId);
            }
        }
        /// <summary>
        /// With trends hidden the overview panel is always shown. Otherwise a missing layout or an
        /// unset flag also counts as shown. The setter writes into the layout and applies the
        /// config cache without a change notification.
        /// </summary>
        public bool OverviewPanelVisible
        {
            get
            {
                if (TrendsVisible) return CLayout?.LockedViewOverviewVisibility == null || (bool)CLayout?.LockedViewOverviewVisibility;
                else return true;
            }
            set
            {
                if (CLayout.LockedViewOverviewVisibility != value)
                {
                    CLayout.LockedViewOverviewVisibility = value;
                    _SendPropertyChanged(nameof(OverviewPanelVisible));
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
        }

        /// <summary>
        /// The top splitter is 0 pixels when the overview is at the bottom or when the live, dead
        /// and video panels are all hidden. Otherwise it is the stored 4 pixels. For example,
        /// overview on top with only video visible gives 4.
        /// </summary>
        public GridLength OverviewGridSplitterHeight
        {
            get
            {
                if (!(LivePanelVisible || DeadPanelVisible || VideoPanelVisible) || !OverviewOnTop) return new GridLength(0);
                return _overviewGridSplitterHeight;
            }
            set
            {
                if (_overviewGridSplitterHeight != value)
                {
                    _overviewGridSplitterHeight = value;
                    _SendPropertyChanged(nameof(OverviewGridSplitterHeight));
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
        }

        /// <summary>
        /// Mirror of the top splitter: 4 pixels only when the overview is at the bottom and at
        /// least one of the other panels is visible.
        /// </summary>
        public GridLength OverviewBottomGridSplitterHeight
        {
            get
            {
                if (!(LivePanelVisible || DeadPanelVisible || VideoPanelVisible) || OverviewOnTop) return new GridLength(0);
                return _overviewBottomGridSplitterHeight;
            }
            set
            {
                if (_overviewBottomGridSplitterHeight != value)
                {
                    _overviewBottomGridSplitterHeight = value;
                    _SendPropertyChanged(nameof(OverviewBottomGridSplitterHeight));
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
        }

        /// <summary>
        /// A missing layout or an unset flag counts as visible.
        /// </summary>
        public bool LivePanelVisible
        {
            get { return CLayout?.LockedViewLiveVisibility == null || (bool)CLayout?.LockedViewLiveVisibility; }
            set
            {
                // Despite its name, this is true when all three panels were hidden before the
                // change. The height and splitter are re-announced when either the old or the new
                // state has everything hidden. Example: live only visible, set live to false, then
                // old false and new true, so it notifies. Showing dead beside live gives false and
                // false, so it does not.
                bool anyPanelShowing = !LivePanelVisible && !DeadPanelVisible && !VideoPanelVisible;
                if (CLayout.LockedViewLiveVisibility != value)
                {
                    CLayout.LockedViewLiveVisibility = value;
                    _SendPropertyChanged(nameof(LivePanelVisible));
                    _SendPropertyChanged(nameof(LivePanelWidth));
                    State.ConfigCache.ApplyWithoutNotify();
                }


                if (anyPanelShowing || ( !LivePanelVisible && !DeadPanelVisible && !VideoPanelVisible))
                {
                    _SendPropertyChanged(nameof(LiveDeadVideoPanelHeight));
                    _SendPropertyChanged(nameof(OverviewGridSplitterHeight));
                }
            }
        }

        /// <summary>
        /// Same rules as LivePanelVisible, applied to the dead panel's flag and width.
        /// </summary>
        public bool DeadPanelVisible
        {
            get { return CLayout?.LockedViewDeadVisibility == null || (bool)CLayout?.LockedViewDeadVisibility; }
            set
            {
                bool anyPanelShowing = !LivePanelVisible && !DeadPanelVisible && !VideoPanelVisible;
                if (CLayout.LockedViewDeadVisibility != value)
                {
                    CLayout.LockedViewDeadVisibility = value;
                    _SendPropertyChanged(nameof(DeadPanelVisible));
                    _SendPropertyChanged(nameof(DeadPanelWidth));
                    State.ConfigCache.ApplyWithoutNotify();
                }
                if (anyPanelShowing || (!LivePanelVisible && !DeadPanelVisible && !VideoPanelVisible))
                {
                    _SendPropertyChanged(nameof(LiveDeadVideoPanelHeight));
                    _SendPropertyChanged(nameof(OverviewGridSplitterHeight));
                }
            }
        }

        /// <summary>
        /// Reading this calls both RoutineVideo getters, which can update each video's IsVisible
        /// and row height as a side effect.
        /// </summary>
        public bool VideoPanelVisible
        {
            get { return RoutineVideo1Visibility || RoutineVideo2Visibility; }
        }


        /// <summary>
        /// The getter has side effects. It forces video 0 hidden with a zero-height row while the
        /// camera is disabled, without changing the stored layout flag, so that choice returns once
        /// the camera is enabled. Otherwise it copies the layout flag (null counts as visible) into
        /// the video and its row height when they differ. Videos must have at least one entry.
        /// </summary>
        public bool RoutineVideo1Visibility
        {
            get
            {
                if (!IsVideo1Enabled)
                {
                    VideoViewModel.Videos[0].IsVisible = false;
                    Video1Height = _LengthDependingOnVisibiliyt(false);
                    return false;
                }
                var actualVisibility = CLayout?.LockedViewVideo1Visibility ?? true;
                //When videos are initilizied and the visibility was set to false before this we have to 
                //"Update" the Visibility of the video columns here
                if (actualVisibility != VideoViewModel.Videos[0].IsVisible)
                {
                    VideoViewModel.Videos[0].IsVisible = actualVisibility;
                    Video1Height = _LengthDependingOnVisibiliyt(actualVisibility);
                }
                return actualVisibility;
            }
            set
            {
                // Captures whether all three panels were hidden before the change, as in
                // LivePanelVisible.
                bool anyPanelShowing = !LivePanelVisible && !DeadPanelVisible && !VideoPanelVisible;
                if (CLayout.LockedViewVideo1Visibility != value)
                {
                    CLayout.LockedViewVideo1Visibility = value;
                    VideoViewModel.Videos[0].IsVisible = value;
                    Video1Height = _LengthDependingOnVisibiliyt(value);
                    _SendPropertyChanged(nameof(RoutineVideo1Visibility));
                    _SendPropertyChanged(nameof(VideoPanelVisible));
                    _SendPropertyChanged(nameof(VideoPanelWidth));
                    State.ConfigCache.ApplyWithoutNotify();
                }
                if (anyPanelShowing || (!LivePanelVisible && !DeadPanelVisible && !VideoPanelVisible))
                {
                    _SendPropertyChanged(nameof(LiveDeadVideoPanelHeight));
                    _SendPropertyChanged(nameof(OverviewGridSplitterHeight));
                }
            }
        }

        /// <summary>
        /// Set only through _SetVideosVisibility. Each change re-announces RoutineVideo1Visibility
        /// so its getter re-syncs the video.
        /// </summary>
        private bool _isVideo1Enabled = false;
        public bool IsVideo1Enabled
        {
            get => _isVideo1Enabled;
            set
            {
                _isVideo1Enabled = value;
                _SendPropertyChanged(nameof(IsVideo1Enabled));
                _SendPropertyChanged(nameof(RoutineVideo1Visibility));
            }
        }

        /// <summary>
        /// Changed by the RoutineVideo1Visibility getter and setter between one star and 0 pixels.
        /// </summary>
        public GridLength Video1Height
        {
            get { return _video1Height; }
            set
            {
                if (_video1Height != value)
                {
                    _video1Height = value;
                    _SendPropertyChanged(nameof(Video1Height));
                }
            }
        }

        /// <summary>
        /// Same as RoutineVideo1Visibility for the second camera. It needs at least two entries in
        /// Videos.
        /// </summary>
        public bool RoutineVideo2Visibility
        {
            get {
                if (!IsVideo2Enabled) //If Camera is not connected always set visibility to false
                {
                    VideoViewModel.Videos[1].IsVisible = false;
                    Video2Height = _LengthDependingOnVisibiliyt(false);
                    return false;
                }
                var actualVisibility = CLayout?.LockedViewVideo2Visibility ?? true;
                //When videos are initilizied and the visibility was set to false before this we have to 
                //"Update" the Visibility of the video columns here
                if (actualVisibility != VideoViewModel.Videos[1].IsVisible)
                {
                    VideoViewModel.Videos[1].IsVisible = actualVisibility;
                    Video2Height = _LengthDependingOnVisibiliyt(actualVisibility);
                }
                return actualVisibility;
            }
            set
            {
                // Holds the same before-change all-hidden flag as in the other panel setters.
                bool anyPanelShowing = !LivePanelVisible && !DeadPanelVisible && !VideoPanelVisible;
                if (CLayout.LockedViewVideo2Visibility != value)
                {
                    CLayout.LockedViewVideo2Visibility = value;
                    VideoViewModel.Videos[1].IsVisible = value;
                    Video2Height = _LengthDependingOnVisibiliyt(value);
                    _SendPropertyChanged(nameof(RoutineVideo2Visibility));
                    _SendPropertyChanged(nameof(VideoPanelVisible));
                    _SendPropertyChanged(nameof(VideoPanelWidth));
                    State.ConfigCache.ApplyWithoutNotify();
                }
                if (anyPanelShowing || (!LivePanelVisible && !DeadPanelVisible && !VideoPanelVisible))
                {
                    _SendPropertyChanged(nameof(LiveDeadVideoPanelHeight));
                    _SendPropertyChanged(nameof(OverviewGridSplitterHeight));
                }
            }
        }

        private bool _isVideo2Enabled = false;
        public bool IsVideo2Enabled
        {
            get => _isVideo2Enabled;
            set
            {
                _isVideo2Enabled = value;
                _SendPropertyChanged(nameof(IsVideo2Enabled));
                _SendPropertyChanged(nameof(RoutineVideo2Visibility));
            }
        }

        public GridLength Video2Height
        {
            get { return _video2Height; }
            set
            {
                if (_video2Height != value)
                {
                    _video2Height = value;
                    _SendPropertyChanged(nameof(Video2Height));
                }
            }
        }

        /// <summary>
        /// Computed on every read and re-announced with the other license-dependent properties.
        /// </summary>
        public bool HasVideoLicense => State.LicenseClient.IsAllowed(Features.Video);
        /// <summary>
        /// Visible gives one star, so the visible video rows share the space equally. Hidden gives
        /// 0 pixels.
        /// </summary>
        private GridLength _LengthDependingOnVisibiliyt(bool visibility)
        {
            if (visibility) return new GridLength(1, GridUnitType.Star);
            else return new GridLength(0);
        }

        /// <summary>
        /// Star weights default to 800 for live, 800 for dead and 500 for video. With all three
        /// visible, live gets 800/2100, about 38%, and video 500/2100, about 24%. The setter stores
        /// only value.Value, so the unit of the incoming length is dropped.
        /// </summary>
        public GridLength LivePanelWidth
        {
            get { return new GridLength(CLayout?.LockedViewLiveWidth ?? 800, GridUnitType.Star); }
            set
            {
                if (CLayout.LockedViewLiveWidth != value.Value)
                {
                    CLayout.LockedViewLiveWidth = value.Value;
                    _SendPropertyChanged(nameof(LivePanelWidth));
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
        }

        public GridLength DeadPanelWidth
        {
            get { return new GridLength(CLayout?.LockedViewDeadWidth ?? 800, GridUnitType.Star); }
            set
            {
                if (CLayout.LockedViewDeadWidth != value.Value)
                {
                    CLayout.LockedViewDeadWidth = value.Value;
                    _SendPropertyChanged(nameof(DeadPanelWidth));
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
        }

        public GridLength VideoPanelWidth
        {
            get { return new GridLength(CLayout?.LockedViewVideoWidth ?? 500, GridUnitType.Star); }
            set
            {
                if (CLayout.LockedViewVideoWidth != value.Value)
                {
                    CLayout.LockedViewVideoWidth = value.Value;
                    _SendPropertyChanged(nameof(VideoPanelWidth));
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
        }

        /// <summary>
        /// Either overview height may be the active one, so both are re-announced on a change.
        /// </summary>
        public int LockedOverviewPanelNoTrendHeight 
        { 
            get => _lockedOverviewPanelNoTrendHeight;
            set
            {
                if (_lockedOverviewPanelNoTrendHeight != value)
                {
                    _lockedOverviewPanelNoTrendHeight = value;
                    _SendPropertyChanged(nameof(OverviewPanelHeight));
                    _SendPropertyChanged(nameof(BottomOverviewHeight));
                }
            }
        }
        /// <summary>
        /// The top slot gets the overview height only when the overview is on top, and 0 otherwise.
        /// With trends hidden it is a fixed pixel height (70 by default). Otherwise it is a star
        /// weight (default 200), so against the default 800 for the live, dead and video row the
        /// overview takes 200/1000, that is 20%. The setter is ignored when the overview sits at
        /// the bottom.
        /// </summary>
        public GridLength OverviewPanelHeight
        {
            get
            {
                if (OverviewOnTop)
                {
                    if (!TrendsVisible) return new GridLength(LockedOverviewPanelNoTrendHeight);
                    return new GridLength(CLayout?.LockedOverviewHeight ?? 200, GridUnitType.Star);
                }
                else { return new GridLength(0); }
            }
            set
            {
                if (OverviewOnTop)
                {
                    if (CLayout.LockedOverviewHeight != value.Value)
                    {
                        CLayout.LockedOverviewHeight = value.Value;
                        _SendPropertyChanged(nameof(OverviewPanelHeight));
                        State.ConfigCache.ApplyWithoutNotify();
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of OverviewPanelHeight for the bottom slot. Both read and write the same
        /// LockedOverviewHeight, so resizing either slot moves the stored value used by the other.
        /// </summary>
        public GridLength BottomOverviewHeight
        {
            get
            {
                if (!OverviewOnTop) 
                {
                    if (!TrendsVisible) return new GridLength(LockedOverviewPanelNoTrendHeight);
                    return new GridLength(CLayout?.LockedOverviewHeight ?? 200, GridUnitType.Star);
                }
                else { return new GridLength(0); }
                        
            }
            set
            {
                if (!OverviewOnTop)
                {
                    if (CLayout.LockedOverviewHeight != value.Value)
                    {
                        CLayout.LockedOverviewHeight = value.Value;
                        _SendPropertyChanged(nameof(BottomOverviewHeight));
                        State.ConfigCache.ApplyWithoutNotify();
                    }
                }
            }

        }

        /// <summary>
        /// Collapses to 0 when the live, dead and video panels are all hidden, and otherwise uses
        /// the stored star weight, defaulting to 800.
        /// </summary>
        public GridLength LiveDeadVideoPanelHeight
        {
            get {
                //if all videos and deadpanel and livepanel is hidden also set the heights for the other panels to 0
                if (!(LivePanelVisible || DeadPanelVisible || VideoPanelVisible)) return new GridLength(0);
                return new GridLength(CLayout?.LockedLiveDeadVideoHeight ?? 800, GridUnitType.Star);
            }
            set {
                // True when all panels are hidden. Writes are ignored then, so the collapsed 0
                // height never overwrites the stored weight.
                bool anyPanelShowing = !LivePanelVisible && !DeadPanelVisible && !VideoPanelVisible;
                if (CLayout.LockedLiveDeadVideoHeight != value.Value && !anyPanelShowing)
                {
                    CLayout.LockedLiveDeadVideoHeight = value.Value;
                    _SendPropertyChanged(nameof(LiveDeadVideoPanelHeight));
                    State.ConfigCache.ApplyWithoutNotify();
                }
            } 
        }

        /// <summary>
        /// Position index for the overview: 0 when on top, 4 when at the bottom. It is re-announced
        /// on a perspective change.
        /// </summary>
        public int OverviewLocation
        {
            get {
                if (!OverviewOnTop) return 4;
                return 0;
            }
        }
 
        /// <summary>
        /// The splitter index sits one step inside the overview's index: 1 when on top, 3 when at
        /// the bottom.
        /// </summary>
        public int GridSplitterOverviewLocation
        {
            get
            {
                if (!OverviewOnTop) return 3;
                return 1;
            }
        }

        /// <summary>
        /// A null IsTimelineAtTop counts as on top. CLayout is dereferenced without a null check
        /// here, so a matching layout must exist.
        /// </summary>
        public bool OverviewOnTop => CLayout.IsTimelineAtTop == null || (bool)CLayout.IsTimelineAtTop;
        
    }
}
