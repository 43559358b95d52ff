/*
 * Keeps the screen's pixel size in millimetres in step with the calibration that the local
 * configuration stores for the monitor holding the main window; ruler sizes and both signal
 * displays use it. Edits to PixelWidth or PixelHeight are checked against the range (0, 10] and
 * written into that calibration parameter, and configuration changes push the values into the
 * review and live displays. While an exam is open, a background thread checks once a second which
 * monitor holds the main window. On a change it reloads that monitor's calibration and, if the
 * monitor is uncalibrated, warns once after a delay. Opening an exam on an uncalibrated display
 * also warns, unless the ShowCalibrationWarningDialog app setting turns warnings off.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Patient.Data;
using log4net;
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Configuration;

using WF = System.Windows.Forms;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.ViewModels.Settings {
    public class CalibrationViewModel : SignumViewModelBase, IDataErrorInfo {
        private double _verticalRulerSize;
        private double _HorizontalRulerSize;
        private int _unitSizeInMM;
        private double _pixelWidth;
        private LocalConfiguration.CalibrationParameter _calibrationParameter;
        private double _pixelHeight;
        private string _currentDisplayName;
        private Thread _displayThread;
        private bool _runThread;
        /// <summary>
        /// Static and volatile because both the UI thread and the delayed warning threads read and
        /// set it; once it is true, a pending delayed warning is dropped.
        /// </summary>
        private static volatile bool _cancelWarning;
        const double PixelDimensionMaxValue = 10.0;
        protected static ILog _logger = LogManager.GetLogger( typeof( CalibrationViewModel ) );
        /// <summary>
        /// Cached ShowCalibrationWarningDialog app setting, null until first read.
        /// </summary>
        private bool? _showCalibrationWarningDialog;

        #region Public Interface

        public int NumberOfUnits { get; private set; }
        public int NumberOfSubUnits { get; private set; }

        public bool CheckCalibration { get; set; }

        public string ApplyText { get; private set; }

        public double VerticalRulerSize {
            get => _verticalRulerSize;
            set {
                _verticalRulerSize = value;
                _SendPropertyChanged( "VerticalRulerSize" );
            }
        }

        public double HorizontalRulerSize {
            get => _HorizontalRulerSize;
            set {
                _HorizontalRulerSize = value;
                _SendPropertyChanged( "HorizontalRulerSize" );
            }
        }

        public int UnitSizeInMM {
            get => _unitSizeInMM;
            set {
                _unitSizeInMM = value;
                _SendPropertyChanged( "UnitSizeInMM" );
            }
        }

        /// <summary>
        /// An out-of-range value is still stored and shown so the binding can report the error.
        /// Only a value in (0, 10] reaches the calibration parameter and marks it calibrated.
        /// </summary>
        public double PixelWidth {
            get => _pixelWidth;
            set {
                if(string.IsNullOrEmpty( _GetErrorMessage( value ) )) {
                    _calibrationParameter.PixelSize.Width = value;
                    _calibrationParameter.Calibrated = true;
                }
                _pixelWidth = value;
                _SendPropertyChanged( "PixelWidth" );
            }
        }

        /// <summary>
        /// Runs on the UI thread and blocks until done, since it reads
        /// Application.Current.MainWindow. Each call replaces the parameter with the one for the
        /// window's current monitor.
        /// </summary>
        private void _UpdateCalibrationParameter()
        {
            Application.Current.Dispatcher.Invoke( () =>
            {
                _calibrationParameter = LocalConfiguration.CurrentConfiguration.GetCalibrationParameter( Application.Current.MainWindow );
            } );
        }

        public double PixelHeight {
            get => _pixelHeight;
            set {
                if(string.IsNullOrEmpty( _GetErrorMessage( value ) )) {
                    _calibrationParameter.PixelSize.Height = value;
                    _calibrationParameter.Calibrated = true;
                }
                _pixelHeight = value;
                _SendPropertyChanged( "PixelHeight" );
            }
        }

        /// <summary>
        /// Self-contained exports use their own warning text.
        /// </summary>
        private string _calibrationWarningKey {
            get {
                return State.IsSelfContainedExport ? "NoCalibrationWarningSelfContained" : "NoCalibrationWarning";
            }
        }

        #endregion Public Interface

        #region Constructor

        /// <summary>
        /// _LoadConfig runs first so the pixel sizes are set before the ruler sizes are divided by
        /// them. For example, 10 units of 10 mm at a pixel width of 0.25 mm give a horizontal ruler
        /// of 400 pixels, and a width of 0 would give an infinite size.
        /// </summary>
        public CalibrationViewModel( SignumStateManager state ) : base( state ) {
            _LoadConfig();

            UnitSizeInMM = 10;
            NumberOfUnits = 10;
            NumberOfSubUnits = 10;
            CheckCalibration = true;

            HorizontalRulerSize = NumberOfUnits * UnitSizeInMM / PixelWidth;
            VerticalRulerSize = NumberOfUnits * UnitSizeInMM / PixelHeight;
            ApplyText = string.Format( _LoadString( "ScreenCalibrationHelpText" ), NumberOfUnits );

            _UpdateCalibrationParameter();
            // Changes made to the pixel size elsewhere are relayed as PixelWidth and PixelHeight
            // notifications.
            _calibrationParameter.PixelSize.PropertyChanged += _PixelSizePropertyChanged;

            State.ConfigLoaded += _ConfigLoaded;

            State.ExamClosed += _ExamClosed;
            State.ExamOpened += _ExamOpened;
        }

        /// <summary>
        /// Stops the polling loop, unhooks the events, and gives the polling thread one second to
        /// finish before aborting it.
        /// </summary>
        public override void Dispose()
        {
            _runThread = false;

            _calibrationParameter.PixelSize.PropertyChanged -= _PixelSizePropertyChanged;

            State.ConfigLoaded -= _ConfigLoaded;
            State.ExamClosed -= _ExamClosed;
            State.ExamOpened -= _ExamOpened;

            if( _displayThread != null ) {
                if(!_displayThread.Join( 1000 )) {
                    _displayThread.Abort();
                }
                _displayThread = null;
            }

            base.Dispose();
        }

        #endregion Constructor

        /// <summary>
        /// Reloads the calibration and, if checking is on and the display is uncalibrated, queues a
        /// warning at idle priority so it waits for pending UI work. It then starts a new polling
        /// thread, and resetting _cancelWarning lets the first display change warn again.
        /// </summary>
        private void _ExamOpened() {
            _UpdateCalibrationParameter();
            if(CheckCalibration && !_calibrationParameter.Calibrated) {
                Application.Current.Dispatcher.InvokeAsync( () =>
                {
                    try {
                        if(_ShowCalibrationWarningDialog) {
                            _GetService<IMessageBoxService>().ShowWarningMessage( _LoadString( "NoCalibrationCaption" ), _LoadString( _calibrationWarningKey ) );
                        }
                    }
                    catch(Exception e) {
                        State.Error = e;
                    }
                }, System.Windows.Threading.DispatcherPriority.ApplicationIdle );
            }

            // Recording the current monitor first means the poll reacts only to a later move to
            // another monitor.
            _currentDisplayName = _calibrationParameter.DeviceName;

            _displayThread = new Thread( _PollDisplay ) {
                Name = "PollDisplay Thread",
                IsBackground = true,
            };
            _runThread = true;

            _cancelWarning = false;
            _displayThread.Start();
        }

        /// <summary>
        /// Waits four seconds, then once a second queues a monitor check on the UI thread. The loop
        /// ends when _runThread turns false or when the application or its dispatcher is gone, and
        /// an exception is logged and ends the thread.
        /// </summary>
        private void _PollDisplay()
        {
            try
            {
                Thread.Sleep(4000);
                while (_runThread)
                {
                    var app = System.Windows.Application.Current;
                    if (app == null)
                        return;

                    var dispatcher = app.Dispatcher;
                    if (dispatcher == null)
                        return;

                    dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var mw = Application.Current?.MainWindow;

                        if (mw == null)
                        {
                            return;
                        }

                        WF.Screen currentScreen = WF.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(mw).Handle);
                        string displayName = currentScreen.DeviceName;
                        // Device names may carry null characters, so everything from the first one
                        // is cut off before the name is compared with the stored one.
                        if(displayName.Contains( '\0' )) {
                            displayName = displayName.Substring( 0, currentScreen.DeviceName.IndexOf( '\0' ) );
                        }

                        // Checked again because the exam may have closed between queuing and
                        // running this check.
                        if(!_runThread)
                            return;

                        if (displayName != _currentDisplayName)
                        {
                            // A new monitor clears _cancelWarning so that its own calibration
                            // warning can be shown.
                            _currentDisplayName = displayName;
                            _cancelWarning = false;
                            _ActiveDisplayChanged();
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }));

                if(!_runThread)
                    return;

                    Thread.Sleep(1000);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
            
        } //_PollDisplay

        /// <summary>
        /// Maps the parameter's Width and Height change names to PixelWidth and PixelHeight.
        /// </summary>
        private void _PixelSizePropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if(e.PropertyName == "Height") {
                _SendPropertyChanged( "PixelHeight" );
            }
            else if(e.PropertyName == "Width") {
                _SendPropertyChanged( "PixelWidth" );
            }
        }

        /// <summary>
        /// Only stops polling; the thread leaves its loop at its next check of _runThread.
        /// </summary>
        private void _ExamClosed()
        {
            _runThread = false;
        }

        //switching displays may change the factor
        private void _ActiveDisplayChanged()
        {
            try
            {
                // Reloads the calibration for the new monitor, then sets the backing fields
                // directly so the setters do not mark the monitor as calibrated.
                _RefreshDisplay();
                _pixelWidth = _calibrationParameter.PixelSize.Width;
                _pixelHeight = _calibrationParameter.PixelSize.Height;
                _SendPropertyChanged( "PixelWidth" );
                _SendPropertyChanged( "PixelHeight" );

                //show a dialog if no calibration factor is available for the display
                if(!_calibrationParameter.Calibrated && State.CurrentView == SignumView.Review) {
                    (new Thread(async () =>
                    {
                        //wait for the display info for the display to be updated if need be
                        Thread.Sleep(4000); 
                        // Each warning thread waits four seconds first. If a later display change
                        // or a calibrated display has set _cancelWarning meanwhile, it shows
                        // nothing, and setting the flag here lets only one of several pending
                        // threads show the dialog.
                        if(_cancelWarning) {
                            return;
                        }

                        _cancelWarning = true;

                        var app = Application.Current;
                        if(app == null) {
                            return;
                        }

                        var dispatcher = app.Dispatcher;
                        if(dispatcher == null) {
                            return;
                        }

                        try
                        {
                            await dispatcher.InvokeAsync(new Action(() =>
                            {
                                if (_ShowCalibrationWarningDialog)
                                {
                                    _GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("NoCalibrationCaption"), _LoadString("NoCalibrationWarning"));
                                }
                            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                        }
                        catch(Exception e) {
                            State.Error = e;
                        }
                    })).Start();
                }
                else {
                    // A calibrated display, or any view other than Review, cancels a warning that
                    // is still waiting.
                    _cancelWarning = true;
                }
            }
            catch(Exception e) {
                State.Error = e;
            }
            
        } //_ActiveDisplayChanged

        //from local configuration
        private void _LocalConfigurationConfigChanged( object sender, BaseConfigChangedEventArgs<LocalConfigPropertiesChanged> e )
        {
            // Only a change to the calibration parameters refreshes the displays, and errors go to
            // State.Error.
            if(e.Changes.ContainsKey( LocalConfigPropertiesChanged.CALIBRATIONPARAMETERS )) { //changed calibration
                try {
                    _RefreshDisplay();
                }catch(Exception e1) {
                    State.Error = e1;
                }
            }
        }

        /// <summary>
        /// Hooked on each ConfigLoaded so that changes and reverts of the loaded local
        /// configuration reach this view model.
        /// </summary>
        private void _ConfigLoaded()
        {
            LocalConfiguration.CurrentConfiguration.ConfigChanged += _LocalConfigurationConfigChanged;
            LocalConfiguration.CurrentConfiguration.Reverted += _LocalConfigurationReverted;
        }

        private void _LocalConfigurationReverted( object sender, EventArgs e )
        {
            _LoadConfig();
        }

        /// <summary>
        /// The setters mark the parameter as calibrated whenever a stored size is valid. Saving the
        /// flag first and restoring it afterwards means loading never changes whether the monitor
        /// counts as calibrated.
        /// </summary>
        private void _LoadConfig()
        {
            _UpdateCalibrationParameter();
            bool wasCalbrated = _calibrationParameter.Calibrated;
            PixelHeight = _calibrationParameter.PixelSize.Height;
            PixelWidth = _calibrationParameter.PixelSize.Width;
            _calibrationParameter.Calibrated = wasCalbrated;
        }

        //update any display with new local configuration values for calibration
        private void _RefreshDisplay()
        {
            // The parameter is fetched again so the displays get the values for the window's
            // current monitor.
            _UpdateCalibrationParameter();
            if(State == null)
                return;

            // Both displays receive the sizes, but only the review display also reloads its pages.
            var displayInfo = State?.ReviewDisplay?.DisplayInfo;
            if(displayInfo != null) {
                displayInfo.PixelWidthMM = _calibrationParameter.PixelSize.Width;
                displayInfo.PixelHeightMM = _calibrationParameter.PixelSize.Height;

                State.ReviewDisplay.InfoManager?.SetInfo( displayInfo );
                State.PagerManager.Reload();
            }

            displayInfo = State?.LiveDisplay?.DisplayInfo;
            if(displayInfo != null) {
                displayInfo.PixelWidthMM = _calibrationParameter.PixelSize.Width;
                displayInfo.PixelHeightMM = _calibrationParameter.PixelSize.Height;

                State.LiveDisplay.InfoManager?.SetInfo( displayInfo );
            }
        }

        #region IDataErrorInfo
        /// <summary>
        /// Joins the PixelHeight and PixelWidth messages in that order with no separator; the
        /// result is empty when both are valid.
        /// </summary>
        public string Error {
            get {
                StringBuilder sb = new StringBuilder();
                if(this["PixelHeight"].Length > 0) {
                    sb.Append( this["PixelHeight"] );
                }

                if(this["PixelWidth"].Length > 0) {
                    sb.Append( this["PixelWidth"] );
                }

                return sb.ToString();
            }
        }

        public string this[string columnName] {
            get {
                if(columnName == "PixelHeight") {
                    return _GetErrorMessage(PixelHeight);
                }
                else if(columnName == "PixelWidth") {
                    return _GetErrorMessage(PixelWidth);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Valid values lie in (0, 10]: 0 and -1 fail as not positive, 10 passes, and 10.5 fails as
        /// too large.
        /// </summary>
        private string _GetErrorMessage(double value) {
            if(value <= 0) {
                return "Pixel dimensions must be positive";
            }
            else if(value > PixelDimensionMaxValue) {
                return $"Pixel dimensions can't be greater than {PixelDimensionMaxValue}";
            }
            return string.Empty;
        }

        #endregion IDataErrorInfo

        /// <summary>
        /// Whether we should show warning or not.
        /// </summary>
        private bool _ShowCalibrationWarningDialog
        {
            // Read once and cached. A missing, unparsable or unreadable setting leaves the default
            // of true.
            get
            {
                if (_showCalibrationWarningDialog.HasValue)
                {
                    return _showCalibrationWarningDialog.Value;
                }

                _showCalibrationWarningDialog = true;
                try
                {
                    if (bool.TryParse(ConfigurationManager.AppSettings["ShowCalibrationWarningDialog"], out var value))
                    {
                        _showCalibrationWarningDialog = value;
                    }
                }
                catch
                {
                }

                return _showCalibrationWarningDialog.Value;
            }
        }
    } //CalibrationViewModel
}
