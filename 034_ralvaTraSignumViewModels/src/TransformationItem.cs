/*
 * Serves as the view model behind one trend panel. It holds an Overview record, the filter, block
 * size, amplitude and scaling selections bound to the panel, and a table of FloatSerie values
 * keyed by segment index, with one series per channel. CreateViewModel picks the subclass for a
 * Transformation, and CreateDefaultOverView builds its record. Assigning Overview loads the
 * selectors, and assigning DataSupplier (done by CreateDataSupplier when an exam opens) starts
 * _ThreadLoop on a background thread. That loop reads the recording in large time blocks, appends
 * samples under a lock on the table, and raises dataChanged on the UI dispatcher, throttled by
 * _SendDataChanged. Changing a setting only sets _needToRegenerate; _ReGenerate then writes the
 * selections into the Overview, stops the old thread, clears the table and starts a new thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels.Settings;
using ralvaTra.Signum.ViewModels.Transformations;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Base View model for all trend views.
    /// </summary>
    public class TransformationItem : SignumViewModelBase
    {
        #region fields
        /// <summary>The logger</summary>
        protected static ILog _logger = LogManager.GetLogger(typeof(TransformationItem));

        /// <summary>
        /// Overview database object for this trend.
        /// </summary>
        protected Overview _overview;

        /// <summary>
        /// Logic for state display and management.
        /// </summary>
        private SignumStateManager _state;

        /// <summary>
        /// Source of trend data.
        /// </summary>
        protected IReviewDataSupplier _dataSupplier;

        /// <summary>
        /// Thread to be loading in the background.
        /// </summary>
        private Thread _readThread;

        /// <summary>
        /// Flag if need to regenerate
        /// </summary>
        protected bool _needToRegenerate;

        /// <summary>
        /// Transformation Data per segment
        /// </summary>
        protected Dictionary<int, List<FloatSerie>> _transformationData;

        /// <summary>
        /// Block size in seconds, defines summarization of readings.
        /// </summary>
        protected double _blockSize = 1;

        /// <summary>
        /// High pass value
        /// </summary>
        protected ValuesWithUnit _HPFItems;

        /// <summary>
        /// Low pass value
        /// </summary>
        protected ValuesWithUnit _LPFItems;

        /// <summary>
        /// Max value
        /// </summary>
        protected ValuesWithUnit _MaxAmplitudes;

        /// <summary>
        /// Min value
        /// </summary>
        protected ValuesWithUnit _MinAmplitudes;

        /// <summary>The bf save to cache command</summary>
        private Command _bfSaveToCacheCommand;

        /// <summary>The bf apply to cache command</summary>
        private Command _bfApplyToCacheCommand;

        /// <summary>The bf revert from cache command</summary>
        private Command _bfRevertFromCacheCommand;

        /// <summary>The _ display scaling modes</summary>
        private Overview.DisplayScalingMode[] _DisplayScalingModes;

        /// <summary>The label collection</summary>
        private LabelCollection _labels;

        /// <summary>Cached result of the export check</summary>
        private bool? _canExport;

        /// <summary>
        /// Method to Stop the Background thread
        /// </summary>
        protected volatile bool _stopThread;

        /// <summary>The _in DataChanged</summary>
        private volatile bool _inDataChanged;

        /// <summary>The _NCH</summary>
        private bool _NotchFilterOnTrend = false;

        /// <summary>The _show for version2_2</summary>
        private bool _showForVersion2_2;

        #endregion fields

        #region properties

        /// <summary>Gets or sets a value indicating whether this instance is legacy.</summary>
        public bool IsLegacy { get; set; }

        /// <summary>Gets the delete command.</summary>
        public Command DeleteCommand { get; private set; }

        /// <summary>Gets the reset command.</summary>
        public Command ResetCommand { get; private set; }

        /// <summary>Gets the export command.</summary>
        public Command ExportCommand { get; private set; }

        /// <summary>Raised when the transformation data has changed.</summary>
        public event Action<Dictionary<int, List<FloatSerie>>> dataChanged;

        /// <summary>Gets the montage view model.</summary>
        public MontageViewModel MontageViewModel { get; private set; }

        #endregion properties

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformationItem"/> class.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="patientState">The patient state.</param>
        public TransformationItem(SignumStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
            // _state keeps the concrete SignumStateManager for TransformationTypes, and the base
            // class receives the same object. The dictionary is created once here and also serves
            // as the lock shared with the reader thread, so the rest of the class clears it rather
            // than replacing it.
            _state = state;
            _transformationData = new Dictionary<int, List<FloatSerie>>();
            // The delete, reset and export commands are built once here. _CanDelete and
            // _CanRecalculate return true, and _CanExport decides from the selected
            // transformation.
            DeleteCommand = new Command(_CanDelete, _ExecuteDelete);
            ResetCommand = new Command(_CanRecalculate, _ExecuteRecalculate);
            ExportCommand = new Command(_CanExport, _ExecuteExport);
            // The group view model is built first because MontageViewModel takes it as an
            // argument. The label system chosen is the one whose id matches the perspective's
            // LabelSystemId. A missing state or perspective yields null through the ?. chain and
            // so matches nothing, and SingleOrDefault throws if two systems share that id.
            MontageGroupViewModel montageGroupViewModel = new MontageGroupViewModel(state, patientState);
            montageGroupViewModel.SelectedLabelSystem = montageGroupViewModel.LabelSystems.SingleOrDefault(l => l.LabelSystemId == state?.Perspective?.LabelSystemId);
            if (montageGroupViewModel.SelectedLabelSystem == null)
            {
                // Without a match the first label system is used; with an empty list it stays
                // null.
                montageGroupViewModel.SelectedLabelSystem = montageGroupViewModel.LabelSystems.FirstOrDefault();
            }

            // MontageViewModel holds the editable copy of the montage. The Overview setter and
            // _ExecuteRevertFromCache put a clone of the saved montage here, and _ReGenerate
            // copies an edited one back.
            MontageViewModel = new MontageViewModel(state, patientState, montageGroupViewModel);

            // Opening an exam creates the data supplier and with it the reader thread; closing
            // stops the thread. Dispose removes both handlers again.
            state.ExamOpened += new Action(_ExamOpened);
            state.ExamClosing += new Action(_ExamClosing);

            // NaN is the filter-off entry in both lists, and the default overview for aFENVEZA selects
            // it.
            double[] hf = new double[] { double.NaN, 0.01, 0.016, 0.1, 0.16, 0.3, 0.5, 1, 1.6, 2, 3, 5 };
            double[] lp = new double[] { double.NaN, 10.0, 15.0, 25.0, 30.0, 35.0, 40, 50, 70, 100 };

            // All four value lists forward their PropertyChanged events through
            // _ValuesWithUnitPropertyChanged, so a change inside a list reaches the view under
            // that list's own property name.
            _HPFItems = new ValuesWithUnit(hf, FormatItems.Current.FilterUnit, 3, "HPFs", "HighPass");
            _HPFItems.PropertyChanged += _ValuesWithUnitPropertyChanged;
            _LPFItems = new ValuesWithUnit(lp, FormatItems.Current.FilterUnit, "LPFs", "LowPass");
            _LPFItems.PropertyChanged += _ValuesWithUnitPropertyChanged;

            // Set up default scaling and unit, can be overridden in derived classes
            double[] maxAmplitudes = new double[] { 10, 30, 50, 100, 200, 300, 400, 500, 1000 };
            // The default vertical range is 100 down to -100. The Overview setter replaces both
            // with the stored MaxValue and MinValue, and subclasses can swap the lists through
            // SetAmplitudes.
            _MaxAmplitudes = new ValuesWithUnit(maxAmplitudes, "Hz", 0, "MaxAmplitudes", "MaxAmplitude");
            _MaxAmplitudes.PropertyChanged += _ValuesWithUnitPropertyChanged;
            _MaxAmplitudes.Select(100);

            double[] minAmplitudes = new double[] { -1000, -500, -200, -100, -50, -30, -10, -5, 0, 5, 10, 30, 50, 100, 200, 500 };
            _MinAmplitudes = new ValuesWithUnit(minAmplitudes, "Hz", 0, "MinAmplitudes", "MinAmplitude");
            _MinAmplitudes.PropertyChanged += _ValuesWithUnitPropertyChanged;
            // The minimum list spans negative and positive values, and MinAmplitudes filters it
            // against the selected maximum, so with a maximum of 100 the choices run from -1000 to
            // 50.
            _MinAmplitudes.Select(-100);

            // These three modes are the choices offered by DisplayScalingModes; the selected one
            // is stored on the Overview itself.
            _DisplayScalingModes = new Overview.DisplayScalingMode[] {
                Overview.DisplayScalingMode.FIXED,
                Overview.DisplayScalingMode.CONTINUOUS,
                Overview.DisplayScalingMode.ZOOM_SCALE
            };
            state.PropertyChanged += _State_PropertyChanged;
            // Removing before adding leaves this instance with exactly one PageRendered
            // subscription, so each rendered page raises LastValueFormatted once.
            state.PagerManager.PageRendered -= _UpdateNumericalValue;
            state.PagerManager.PageRendered += _UpdateNumericalValue;
            ShowForVersion2_2 = true;
        }

        #endregion constructor

        /// <summary>
        /// Called when [execute export].
        /// </summary>
        private void _ExecuteExport()
        {
            try
            {
                // The dialog comes from the service locator. A false result means the dialog was
                // cancelled, and nothing is read or written.
                IFileDialogService saveFileDialog = _GetService<IFileDialogService>();
                bool result;
                string file = null;
                file = saveFileDialog.ShowSaveFileDialog("Text document (*.txt)|*.txt", ".txt", $"{"exported trend"}.txt", out result);
                if (result)
                {
                    // The parameters describe what is on screen. aEEG is detected by the same
                    // lowercase substring test CreateViewModel uses, trace names come from the
                    // edited montage, and the sampling rate and multi-trace flag come from segment
                    // 0, which must already hold at least one series.
                    TrendExportParameters parameters = new TrendExportParameters()
                    {
                        IsAEEG = _selectedTransformation.UITypeName.ToLower().Contains("aeeg"),
                        SignalUnit = SignalUnit,
                        VisibleTraces = MontageViewModel.SelectedMontage.VisibleTraces.Select(t => t.Name).ToArray(),
                        TransformationName = _selectedTransformation.Name,
                        ZoomDuration = State.ZoomScale.ZoomDuration,
                        SamplingRate = TransformationData[0][0].SamplingRate.ToString(),
                        IsMultipleTrace = TransformationData[0].Count > 1 ? true : false,
                    };

                    // Samples are read again from the supplier for the zoom window rather than
                    // taken from _transformationData. The window starts at exam start plus
                    // ZoomStartTime and lasts ZoomDuration, and only float packets are passed to
                    // the export helper.
                    IReviewDataSupplier dataSupplier = DataSupplier;
                    var packets = dataSupplier.Read(State.Segments.ExamStartTime.Add(State.ZoomScale.ZoomStartTime), State.ZoomScale.ZoomDuration).OfType<FloatDataPacket>().ToArray();

                    TrendExportHelper exportHelper = new TrendExportHelper();
                    exportHelper.Export(file, packets, parameters);
                }
            }
            catch (IOException ex)
            {
                // File errors are shown to the user as a message. Any other failure, including a
                // missing series in segment 0, is handed to State.Error.
                _logger.Error("_ExecuteExport encountered IOException.", ex);
                this._DisplayErrorMessage(Strings.ErrorString, ex.Message);
            }
            catch (Exception ex)
            {
                _logger.Error("_ExecuteExport failed.", ex);
                State.Error = ex;
            }
        }

        /// <summary>
        /// Determines whether this instance [can execute export].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can execute export]; otherwise, <c>false</c>.
        /// </returns>
        private bool _CanExport()
        {
            try
            {
                // Power spectrum and relative asymmetry trends cannot be exported. The test is a
                // lowercase substring match on UITypeName, and a null selected transformation
                // throws here and is reported as not exportable.
                string testText = _selectedTransformation.UITypeName.ToLower();
                if (testText.Contains("powerspectrum") || testText.Contains("relativeasymmetry"))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("_CanExport() failed.", ex);
                return false;
            }
        }

        /// <summary>Gets or sets the can export.</summary>
        /// <value>The can export.</value>
        public bool? CanExport
        {
            get
            {
                // The result is computed on the first read and kept. Nothing in this class clears
                // _canExport, so a later change of SelectedTransformation does not change the
                // answer.
                if (_canExport == null)
                {
                    _canExport = _CanExport();
                }
                return _canExport;
            }
        }


        /// <summary>
        /// Creates the reader.
        /// </summary>
        internal void CreateDataSupplier()
        {
            // Nothing happens when the state has no reader. _ExamOpened calls this again once an
            // exam opens.
            IReviewDataSupplier reader = null;
            if (State?.Reader != null)
            {
                // The supplier is described by a one-trace montage whose trace is named after the
                // overview id with reference "Ref", and the montage is named after the
                // transformation. Overview and _selectedTransformation must therefore be set
                // before this runs.
                MontageTrace trace = new MontageTrace(this.Overview.OverviewId.ToString(), "Ref");
                Montage montage = new Montage(_selectedTransformation.TransformationName, Guid.NewGuid(), ContextTypes.MontageTypeId.OverviewMontage, new[] { trace }, 0, null);
                montage.AllChannelControl = new AllChannelControl();
                // The info manager receives both the montage and the Overview. _ReGenerate later
                // refreshes only the Overview info.
                reader = State.Reader.NewDataSupplier(ralvaTra.Signum.Data.DataSupplierTypes.OverviewSupplier, ContextTypes.MontageTypeId.OverviewMontage);
                reader.InfoManager.SetInfo(montage);
                reader.InfoManager.SetInfo(this.Overview);
                // Assigning through the property, not the field, is what starts the background
                // reader thread.
                this.DataSupplier = reader;
            }
        }

        /// <summary>
        /// Reacts only to a notch frequency change while the notch is applied to the trend.
        /// _ReGenerate still returns at once unless _needToRegenerate is set or the edited montage
        /// differs from the saved one.
        /// </summary>
        private void _State_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedNotchFilterFrequency" && NotchFilterOnTrend)
            {
                _ReGenerate();
            }
        }

        /// <summary>
        /// Update the numerical value showed on the top left corner of the
        /// trend graph
        /// </summary>
        private void _UpdateNumericalValue(object sender, PagerEventArgs e)
        {
            // Raising this makes the binding read LastValueFormatted again, which recomputes the
            // values from _transformationData through GetAllLatest.
            _SendPropertyChanged("LastValueFormatted");
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // The reader thread is stopped first, so it is not reading from the supplier while
                // the supplier is being closed.
                this._StopThread();
                if (this.DataSupplier != null)
                {
                    try
                    {
                        // The reader entry for this overview and the supplier are closed inside
                        // their own try. A failure there is logged and still lets the handlers
                        // below be removed.
                        this.State.Reader.Close(this.Overview.OverviewId);
                        this.DataSupplier.Close();
                        this.DataSupplier = null;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Failed to close trend", ex);
                    }
                }
                if (this.Overview != null && this.Overview.Montage != null)
                {
                    // This drops the popup's trace subscription in case the panel is disposed
                    // while the popup is open.
                    this.Overview.Montage.Traces.CollectionChanged -= this.Traces_CollectionChanged;
                }

                this.MontageViewModel?.Dispose();
                // A new delegate over the same method and target compares equal to the one added,
                // so these removals detach the handlers attached in the constructor.
                State.ExamOpened -= new Action(_ExamOpened);
                State.ExamClosing -= new Action(_ExamClosing);
                State.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_State_PropertyChanged);
                State.PagerManager.PageRendered -= _UpdateNumericalValue;
                base.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Executes the recalculate.
        /// Forces Regeneration!
        /// </summary>
        private void _ExecuteRecalculate()
        {
            try
            {
                // Errors from regeneration go to State.Error instead of escaping from the command.
                _ReGenerate();
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        /// <summary>
        /// _isOpen backs IsPopupOpen. _montageModifiedWhilePopup records that traces changed while
        /// the popup was open, and _ReGenerate clears it.
        /// </summary>
        bool _isOpen = false;
        bool _montageModifiedWhilePopup = false;

        /// <summary>
        /// Gets or sets the is popup open.
        /// </summary>
        /// <value>The is popup open.</value>
        public bool IsPopupOpen
        {
            get { return _isOpen; }
            set
            {
                // The value is stored before the try, so the flag follows the binding even when
                // the subscription work below fails.
                _isOpen = value;

                try
                {
                    if (_isOpen)
                    {
                        if (Overview.Montage != null)
                        {
                            // While the popup is open, changes to the saved montage's trace
                            // collection are watched. Removing first prevents a second
                            // subscription when the popup is reopened.
                            Overview.Montage.Traces.CollectionChanged -= this.Traces_CollectionChanged;
                            Overview.Montage.Traces.CollectionChanged += this.Traces_CollectionChanged;
                        }
                    }
                    else
                    {
                        // On closing, a trace change made during the popup triggers a regeneration
                        // before the watch is removed.
                        if (_montageModifiedWhilePopup)
                        {
                            this._ReGenerate();
                        }
                        if (Overview.Montage != null)
                        {
                            Overview.Montage.Traces.CollectionChanged -= this.Traces_CollectionChanged;
                        }
                    }
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the Montage.Traces control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void Traces_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // _needToRegenerate makes _ReGenerate do its work. _montageModifiedWhilePopup makes
            // closing the popup call it.
            this._needToRegenerate = true;
            this._montageModifiedWhilePopup = true;
        }

        /// <summary>
        /// Determines whether this instance [can execute recalculate].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can execute recalculate]; otherwise, <c>false</c>.
        /// </returns>
        private bool _CanRecalculate()
        {
            return true;
        }

        /// <summary>
        /// Executes the delete.
        /// </summary>
        private void _ExecuteDelete(object state)
        {
            try
            {
                // The reader thread is stopped before the overview is removed from the setup.
                this._StopThread();
                if (State.Perspective.OverviewSetup != null && State.Perspective.OverviewSetup.Overviews != null)
                {
                    // The overview is matched by id. The changed setup is then pushed to the
                    // perspective selector, and the config cache is applied without raising
                    // notifications.
                    Overview Overviews = State.Perspective.OverviewSetup.Overviews.FirstOrDefault(x => x.OverviewId == this._overview?.OverviewId);
                    State.Perspective.OverviewSetup.Overviews.Remove(Overviews);
                    State.PerspectiveSelector.SetOverviewSetup(State.Perspective.OverviewSetup, true);
                    State.ConfigCache.ApplyWithoutNotify();
                }
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        /// <summary>
        /// Determines whether this instance [can execute delete].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can execute delete]; otherwise, <c>false</c>.
        /// </returns>
        private bool _CanDelete()
        {
            return true;
        }
        #region public members

        /// <summary>
        /// Create the trend view model for the given overview.
        /// </summary>
        public static TransformationItem CreateViewModel(SignumStateManager state, PatientStateManager proxy, Transformation trans, Montage montage)
        {
            // The view model class is chosen by lowercase substring tests on UITypeName, checked
            // in this order with the first match winning. Both pantompkins names map to the same
            // class, and any unmatched name gets the base TransformationItem.
            if (trans.UITypeName.ToLower().Contains("generaltrend"))
                return new GeneralTrendViewModel(state, proxy);
            else if (trans.UITypeName.ToLower().Contains("brainsymmetry"))
                return new BrainSymmetryViewModel(state, proxy);
            else if (trans.UITypeName.ToLower().Contains("powerspectrum"))
                return new PowerSpectrumViewModel(state, proxy);
            else if (trans.UITypeName.ToLower().Contains("relativeasymmetry"))
                return new RelativeAsymmetryViewModel(state, proxy);
            else if (trans.UITypeName.ToLower().Contains("aeegtrend"))
                return new aFENVEZAViewModel(state, proxy);
            else if (trans.UITypeName.ToLower().Contains("pantompkinstrend"))
                return new PanTompkinsTrendViewModel(state, proxy);
            else if (trans.UITypeName.ToLower().Contains("pantompkinsrrtrend"))
                return new PanTompkinsTrendViewModel(state, proxy);
            else if (trans.UITypeName.ToLower().Contains("bsntrend"))
                return new BSNViewModel(state, proxy);
            else if (trans.UITypeName.ToLower().Contains("bsnsdtrend"))
                return new BSNSDViewModel(state, proxy);
            else
                return new TransformationItem(state, proxy);
        }

        /// <summary>
        /// Creates the default over view.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="trans">The trans.</param>
        /// <param name="montage">The montage.</param>
        /// <param name="overviewSetup">The overview setup.</param>
        /// <param name="order">The order.</param>
        /// <returns></returns>
        public static Overview CreateDefaultOverView(SignumStateManager state, Transformation trans, Guid overviewSetup, Montage montage, double lowpass, double highpass, int order)
        {
            // The new overview gets a fresh id and belongs to the given setup. It takes the
            // lowpass, highpass and order values passed in, and the branches below may override
            // the filters.
            Overview ovw = new Overview(Guid.NewGuid(), overviewSetup, trans, montage, 1, lowpass, highpass, order, 0, "");

            // General and brain symmetry trends start with a range of 100 to -100. Other types
            // keep whatever the Overview constructor sets.
            if (trans.UITypeName.ToLower().Contains("generaltrend"))
            {
                ovw.MaxValue = 100;
                ovw.MinValue = -100;
            }
            else if (trans.UITypeName.ToLower().Contains("brainsymmetry"))
            {
                ovw.MaxValue = 100;
                ovw.MinValue = -100;
            }
            else if (trans.UITypeName.ToLower().Contains("aeegtrend"))
            {
                // aFENVEZA trends start with both filters switched off.
                ovw.LowPass = double.NaN;
                ovw.HighPass = double.NaN;
            }
            // An empty montage name is filled from the transformation's short name.
            if (string.IsNullOrEmpty(ovw.Montage.Name))
            {
                ovw.Montage.Name = trans.TransformationShortName;
            }

            return ovw;
        }

        /// <summary>
        /// Forwards property changes of the value lists.
        /// </summary>
        private void _ValuesWithUnitPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The list's own property name is forwarded unchanged, so the view re-reads the
            // matching property on this object.
            _SendPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Gets the latest value.
        /// </summary>
        public float GetLatest()
        {
            // The dictionary is locked because the reader thread adds series to it. The result is
            // the last sample of the last channel in the highest segment index, or 0 when no
            // segment has been loaded.
            lock (_transformationData)
            {
                if (_transformationData == null || _transformationData.Keys.Count == 0)
                {
                    return 0f;
                }
                int index = _transformationData.Keys.Max();
                return _transformationData[index].Last().GetLast();
            }
        }

        /// <summary>
        /// Gets the latest value.
        /// </summary>
        public virtual List<string> GetAllLatest()
        {
            lock (_transformationData)
            {
                // An empty table yields an empty list, which LastValueFormatted joins into an
                // empty string.
                if (_transformationData == null || _transformationData.Keys.Count == 0)
                {
                    return new List<string>();
                }

                try
                {
                    // For a live exam (not yet recorded, or this station is the recorder) the
                    // values come from the latest samples, which DateTime.MinValue signals. For a
                    // recorded exam they come from the end of the current pager page.
                    if ((State.CurrentExam.IsRecorded == false) || (State.IsRecorder == true))
                    {
                        return _GetNumericalValuesFromSegment(true, DateTime.MinValue);
                    }
                    else
                    {
                        return _GetNumericalValuesFromSegment(false, State.PagerManager.PageEnd);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);

                    return new List<string>();
                }

            }
        }

        /// <summary>
        /// Builds the display strings for every series of one segment. lastSegment picks the
        /// highest segment; otherwise the segment is found at startTime. A startTime of
        /// DateTime.MinValue means the latest samples are used instead of a time position, and any
        /// error returns an empty list.
        /// </summary>
        private List<string> _GetNumericalValuesFromSegment(bool lastSegment, DateTime startTime)
        {
            try
            {
                int index = _GetSegmentIndex(lastSegment, startTime);
                // _GetSegmentIndex returns -1 after an error, and the highest loaded segment index
                // is used instead.
                if (index < 0)
                {
                    index = _transformationData.Keys.Max();
                }
                List<string> value = new List<string>();
                // The aFENVEZA display shows a max/min pair from the last second, and only for a
                // single channel. With more than one channel it returns an empty list.
                if (_selectedTransformation.TransformationId == TransformationGUIDs.aFENVEZA)
                {
                    if (_transformationData[index].Count > 1)
                    {
                        return new List<string>();
                    }

                    foreach (var serie in _transformationData[index])
                    {

                        double secondOffset = -1;
                        // Without a position, the offset is the length of the series in seconds.
                        // For example, 2560 samples at 256 samples per second give an offset of 10
                        // s.
                        if (startTime == DateTime.MinValue)
                        {
                            //it's not recording, get last value
                            secondOffset = (serie.Samples.Length / (double)serie.SamplingRate);
                        }
                        else
                        {
                            // With a position, the offset is its distance in seconds from the
                            // start of that segment.
                            secondOffset = (startTime - State.Segments[index].StartTime).TotalSeconds;
                        }
                        // The window passed to GetSamples starts one second before the offset, not
                        // below zero, and ends at the smaller of one second and the offset. For an
                        // offset of 0.4 s this is 0 to 0.4 s.
                        var start = TimeSpan.FromSeconds(Math.Max(0, secondOffset - 1));
                        var end = TimeSpan.FromSeconds(Math.Min(1, secondOffset));
                        float[] sample = serie.GetSamples(start, end) as float[];
                        // A window with no samples adds no strings for that series.
                        if (sample.Count() > 0)
                        {
                            // Both extremes are mapped back through SemiLogInverse before
                            // formatting. They are added with no decimals, maximum first, so a
                            // joined display reads max/min.
                            double valueMax = TransformationItemHelper.SemiLogInverse(sample.Max());

                            double valueMin = TransformationItemHelper.SemiLogInverse(sample.Min());

                            value.Add(string.Format("{0:0}", valueMax));
                            value.Add(string.Format("{0:0}", valueMin));
                        }
                    }

                    return value;
                }
                else
                {
                    foreach (var serie in _transformationData[index])
                    {
                        // Other trends show one value per series. With no position it is the last
                        // sample; otherwise it is the sample one second before the position, not
                        // earlier than the segment start. For a position 30.5 s into the segment,
                        // that is the sample at 29.5 s.
                        if (startTime == DateTime.MinValue)
                        {
                            value.Add(string.Format("{0:0}", serie.GetLast()));
                        }
                        else
                        {
                            double secondOffset = (startTime - State.Segments[index].StartTime).TotalSeconds;
                            var start = TimeSpan.FromSeconds(Math.Max(0, secondOffset - 1));
                            value.Add(string.Format("{0:0}", serie.GetSampleWithOffset(start)));
                        }
                    }
                    return value;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return new List<string>();
            }
        }

        /// <summary>
        /// Get segment index at the speciified real time position
        /// </summary>
        /// <param name="lastSegment">Get last segment</param>
        /// <param name="position">The position</param>
        /// <returns>Index of the segment</returns>
        private int _GetSegmentIndex(bool lastSegment, DateTime position)
        {
            try
            {
                int ret;
                if (lastSegment)
                {
                    // Max on an empty key set throws. The catch turns that, and any error from the
                    // segment lookup, into -1.
                    ret = _transformationData.Keys.Max();
                }
                else
                {
                    bool isContinueous;
                    // The segment that contains position is used only if it is continuous and
                    // already has data. In every other case the highest loaded segment index is
                    // returned.
                    State.Segments.GetLastSegment(position, out ret, out isContinueous);
                    if (isContinueous)
                    {
                        if (_transformationData.ContainsKey(ret))
                        {
                            return ret;
                        }
                    }
                    return _transformationData.Keys.Max();
                }
                return ret;
            }
            catch (Exception ex)
            {
                _logger.Warn($"Could not get index of Segment at {position}", ex);
                return -1;
            }
        }

        /// <summary>
        /// Gets the latest value, update at 1HZ
        /// </summary>
        public virtual string GetCurrentNumericalValue(DateTime position)
        {
            try
            {
                // Values at the given position are joined with "/", so two series showing 12 and 8
                // give "12/8". An empty table or an error gives an empty string.
                if (_transformationData == null || _transformationData.Keys.Count == 0)
                {
                    return "";
                }
                var values = _GetNumericalValuesFromSegment(false, position);
                return string.Join("/", values);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return "";
            }
        }

        /// <summary>
        /// Gets the latest value.
        /// </summary>
        public string LastValueFormatted
        {
            get
            {
                // Recomputed on every read. _SendDataChanged and _UpdateNumericalValue raise this
                // property so the binding fetches it again.
                var values = GetAllLatest();
                return string.Join("/", values);
            }
        }

        /// <summary>
        /// Gets or sets the label collection.
        /// </summary>
        public LabelCollection LabelCollection
        {
            get
            {
                return _labels;
            }
            set
            {
                _labels = value;
                // Setting the labels recomputes ACTransformation from the first label.
                ACTransformation = _GetACTransformation();
            }
        }

        /// <summary>
        /// A trend counts as AC when the first label's description has type ACHxECG. First throws
        /// on an empty collection; the null check covers only a null first element.
        /// </summary>
        protected virtual bool _GetACTransformation()
        {
            Label label = _labels.First();

            if (label == null)
                return false;

            return label.Description.TypeACDC == SeriesDescription.ACDCType.ACHxECG;
        }

        /// <summary>Gets or sets the signal unit.</summary>
        public string SignalUnit { get; set; }

        /// <summary>
        /// Get the transformation data
        /// </summary>
        public Dictionary<int, List<FloatSerie>> TransformationData
        {
            get
            {
                return _transformationData;
            }
        }

        #endregion public members

        #region SignumViewModelBase
        /// <summary>
        /// Creates the data supplier when an Exam is opened/read.
        /// </summary>
        private void _ExamOpened()
        {
            try
            {
                // An existing supplier is kept, so this handler does not start a second reader
                // thread.
                if (this.DataSupplier == null)
                {
                    this.CreateDataSupplier();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Method to clear up when an Exam is closed.
        /// </summary>
        private void _ExamClosing()
        {
            // Only the reader thread is stopped. The supplier stays until Dispose, and the loaded
            // data stays until the next load clears it.
            this._StopThread();
        }

        /// <summary>
        /// Gets or sets the overview database info.
        /// </summary>
        /// <value>The overview.</value>
        public virtual Overview Overview
        {
            get
            {
                return _overview;
            }
            set
            {
                try
                {
                    // Assigning an overview loads all its stored settings into the selectors:
                    // filters, block size, transformation, amplitude range and a clone of its
                    // montage. Edits in MontageViewModel therefore stay apart from the saved
                    // montage until _ReGenerate copies them back. This setter neither sets
                    // _needToRegenerate nor starts a thread.
                    _overview = value;
                    _HPFItems.Select(_overview.HighPass);
                    _LPFItems.Select(_overview.LowPass);
                    _blockSize = _overview.BlockSize;
                    this._selectedTransformation = _overview.Transformation;
                    _MaxAmplitudes.Select(_overview.MaxValue);
                    _MinAmplitudes.Select(_overview.MinValue);
                    MontageViewModel.SelectedMontage = _overview.Montage.Clone();
                    _SendPropertyChanged("Overview");
                    _SendPropertyChanged("MaxAmplitude");
                    _SendPropertyChanged("MinAmplitude");
                }
                catch (Exception ex)
                {
                    // Errors, including those from a null value, are logged and not rethrown.
                    _logger.Error(ex);
                    return;
                }
            }
        }
        #endregion SignumViewModelBase

        #region internal

        /// <summary>
        /// Supplier of data for this trend.
        /// </summary>
        public IReviewDataSupplier DataSupplier
        {
            get
            {
                return _dataSupplier;
            }
            set
            {
                _dataSupplier = value;
                // Each non-null assignment starts a new below-normal-priority thread running
                // _ThreadLoop. Assigning null starts nothing and does not stop a running thread;
                // _StopThread does that.
                if (_dataSupplier != null)
                {
                    _readThread = new Thread(_ThreadLoop);
                    _readThread.Priority = ThreadPriority.BelowNormal;
                    _readThread.Start();
                }
            }
        }

        /// <summary>Method to run in background process.</summary>
        protected virtual void _ThreadLoop()
        {
            try
            {
                // cumulativeTime counts loaded blocks, and each packet is rounded up to whole
                // blocks.
                double cumulativeTime = 0;
                // 3 hours of data loaded at a time
                int plotBlocks = Math.Min(262800, (int)(10800 / _overview.BlockSize));
                // The read size above is 10800 s divided by BlockSize, capped at 262800 blocks.
                // BlockSize 1 gives 10800 blocks (3 hours), while BlockSize 0.04 gives about
                // 270000, which is capped to 262800 blocks or 10512 s. _stopThread is reset to
                // false only after the one second pause.
                Thread.Sleep(1000);
                _stopThread = false;

                // clear data
                lock (_transformationData)
                {
                    // The table is cleared under the shared lock, and a forced DataChanged then
                    // makes views drop what they showed.
                    _transformationData.Clear();
                }

                // clear old data
                _SendDataChanged(true);

                // this waits for the segment information to be read
                Segments exam = State.Segments.Clone();
                // Segments are cloned so the loop works on a stable copy. While none are known for
                // an exam in a not-recorded workflow state, it polls every 2 s, and a stop request
                // ends the wait and returns.
                while ((exam == null || (FixedWorkflowStates.IsNotRecorded(State.CurrentExam.WorkflowStateId) && exam.Count == 0 && !_stopThread)))
                {
                    Thread.Sleep(2000);
                    exam = State.Segments.Clone();
                }
                if (_stopThread)
                {
                    return;
                }

                TimeSpan lastRequestedTime = TimeSpan.Zero;
                // recordEndTime is the exam end on the recorded-seconds scale of
                // DateTime2RecordedSeconds. lastRequestedTime uses the same scale, and
                // RecordedSeconds2DateTime converts it back to a start time for each read.
                TimeSpan recordEndTime = exam.DateTime2RecordedSeconds(exam.ExamEndTime);

                // we can all exit quite side this loop
                lastRequestedTime = TimeSpan.Zero;
                // The loop runs until everything up to the end time has been read. It keeps
                // running while the workflow state counts as not recorded, so a live exam is
                // followed as it grows, and _stopThread is checked once per pass.
                while ((lastRequestedTime < recordEndTime) || FixedWorkflowStates.IsNotRecorded(State.CurrentExam.WorkflowStateId))
                {
                    if (_stopThread)
                    {
                        return;
                    }

                    var duration = TimeSpan.FromSeconds(plotBlocks * _overview.BlockSize); // 10800 is 3 hours
                    // Each read asks for the smaller of the remaining time and the window above.
                    // With 20 minutes left and a 3 hour window, it asks for 20 minutes.
                    var blockDuration = Tools.Min(recordEndTime - lastRequestedTime, duration);
                    DateTime nextBlockStart = exam.RecordedSeconds2DateTime(lastRequestedTime);

                    int lastSegmentIdx;
                    bool isLastSegmentContiguous;
                    exam.GetLastSegment(nextBlockStart, out lastSegmentIdx, out isLastSegmentContiguous);

                    bool isRecording = FixedWorkflowStates.IsNotRecorded(State.CurrentExam.WorkflowStateId);

                    // isLastSegment uses a non-short-circuit & and is true only when the read
                    // starts in the final segment of a live exam.
                    bool isLastSegment = lastSegmentIdx == exam.Count - 1 & isRecording;

                    // Less than one block left in the live last segment means new data has not
                    // arrived yet. The loop waits 500 ms, refreshes the segments and end time, and
                    // tries again without reading.
                    if ((blockDuration.TotalSeconds < _overview.BlockSize) && isLastSegment)
                    {
                        Thread.Sleep(500);
                        exam = State.Segments.Clone();
                        recordEndTime = exam.DateTime2RecordedSeconds(exam.ExamEndTime);
                        continue;
                    }

                    // The supplier is copied into a local once per pass, and the thread ends if it
                    // has been cleared.
                    var reader = _dataSupplier;
                    if (reader == null)
                    {
                        return;
                    }

                    var dataPacket = reader.Read(nextBlockStart, blockDuration).OfType<FloatDataPacket>().ToArray();
                    // An empty read does not advance lastRequestedTime, so the same position is
                    // requested again after 500 ms.
                    if (dataPacket == null || dataPacket.Length == 0)
                    {
                        Thread.Sleep(500);
                        continue;
                    }

                    foreach (FloatDataPacket loadedData in dataPacket)
                    {
                        // A packet with no items is skipped after a 500 ms pause and does not
                        // advance the position.
                        if (loadedData == null || loadedData.Items.Count == 0)
                        {
                            Thread.Sleep(500);
                            continue;
                        }
                        for (int channel = 0; channel < loadedData.Items.Count; channel++)
                        {
                            // The segment index is taken from lastRequestedTime, which moves only
                            // after all channels of a packet are stored. So every channel of one
                            // packet goes to the same segment.
                            nextBlockStart = exam.RecordedSeconds2DateTime(lastRequestedTime);
                            exam.GetLastSegment(nextBlockStart, out lastSegmentIdx, out isLastSegmentContiguous);

                            lock (_transformationData)
                            {
                                // Segment lists and channel series are created on first use. A new
                                // series is added only when channel equals the current count,
                                // which holds because channels are visited from 0 upward.
                                if (!_transformationData.ContainsKey(lastSegmentIdx))
                                {
                                    _transformationData[lastSegmentIdx] = new List<FloatSerie>();
                                }

                                if (channel == _transformationData[lastSegmentIdx].Count)
                                {
                                    var serie = new FloatSerie();
                                    _transformationData[lastSegmentIdx].Add(serie);
                                }

                                var currentChannel = _transformationData[lastSegmentIdx][channel];
                                Stopwatch sw = Stopwatch.StartNew();
                                // FirstX and SamplingRate are overwritten from each packet and its
                                // samples are appended. A series thus holds all packets of its
                                // segment in arrival order.
                                currentChannel.FirstX = loadedData.Items[channel].FirstX;
                                currentChannel.SamplingRate = loadedData.Items[channel].SamplingRate;
                                currentChannel.Add(loadedData.Items[channel].Samples);
                            }
                        }
                        // The position advances by the duration of the first channel. With
                        // BlockSize 2 and a 5 s packet, cumulativeTime grows by Math.Ceiling(2.5)
                        // = 3, and a throttled DataChanged follows each packet.
                        blockDuration = loadedData.Items[0].Duration;
                        cumulativeTime += Math.Ceiling(blockDuration.TotalSeconds / _overview.BlockSize);
                        lastRequestedTime += blockDuration;
                        _SendDataChanged(false);
                    }
                    // Thread.Sleep(0) gives up the rest of the time slice between reads.
                    Thread.Sleep(0);

                }

                // force last update
                lock (_transformationData)
                {
                    // Segment 0 must hold at least one series here; otherwise the exception is
                    // caught below and logged. A forced DataChanged then pushes the final state
                    // past the throttle.
                    _transformationData[0][0].GetTotalBlocks(exam, _overview.BlockSize);
                }
                _SendDataChanged(true);
            }
            catch (ThreadAbortException ex)
            {
                // An aborted thread is logged at debug level only. Other failures are logged as
                // errors, and both end the thread.
                _logger.Debug("Aborted Transformation", ex);
            }
            catch (Exception ex)
            {
                _logger.Error("failed to do transformation", ex);
            }

        }

        /// <summary>
        /// Sends the data changed.
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        protected void _SendDataChanged(bool force = false)
        {
            // While an earlier dispatch is still pending, a non-forced call sleeps 500 ms on the
            // calling thread and drops the update. This slows the reader thread instead of
            // queueing more UI work, while forced calls always dispatch.
            if (_inDataChanged && !force)
            {
                Thread.Sleep(500);
                return;
            }
            // The flag is set before queueing and cleared in the callback's finally, so non-forced
            // updates are dropped until the previous dispatch has run.
            _inDataChanged = true;
            _SendPropertyChanged("LastValueFormatted");
            // Subscribers receive the live dictionary, the same instance the reader thread keeps
            // filling. They run on the UI thread through BeginInvoke, which does not wait for
            // them.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
           {
               try
               {
                   dataChanged?.Invoke(_transformationData);
               }
               catch (Exception ex)
               {
                   _logger.Error(ex);
               }
               finally
               {
                   _inDataChanged = false;
               }
           }));
        }

        /// <summary>
        /// Gets or sets Low Pass FilterValue
        /// </summary>
        public ValueWithUnit[] LPFs { get { return _LPFItems.Items; } }

        /// <summary>
        /// Gets or sets Low Pass FilterValue
        /// </summary>
        public ValueWithUnit LowPass
        {
            get
            {
                return _LPFItems.SelectedValue;
            }
            set
            {
                try
                {
                    // A new low pass only marks the trend for regeneration; the data is
                    // recalculated when _ReGenerate runs. A null value throws, and the error is
                    // reported through State.Error.
                    _needToRegenerate = true;
                    _LPFItems.Select(value.Value);
                    this._SendPropertyChanged("Overview");
                    this._SendPropertyChanged("LowPass");
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        /// <summary>Gets the notch frequency on trend.</summary>
        /// <value>The notch frequency on trend.</value>
        public double NotchFrequencyOnTrend
        {
            get
            {
                // The state's selected notch frequency is converted to int before being returned
                // as a double. _SetCachedParameters copies it into the overview.
                return (int)State.SelectedNotchFilterFrequency;
            }
        }

        /// <summary>Gets or sets a value indicating whether [notch filter on trend].</summary>
        /// <value>
        ///   <c>true</c> if [notch filter on trend]; otherwise, <c>false</c>.</value>
        public bool NotchFilterOnTrend
        {
            get
            {
                return _NotchFilterOnTrend;
            }
            set
            {
                // Only a real change marks the trend for regeneration and notifies. While true, a
                // notch frequency change on the state calls _ReGenerate.
                if (_NotchFilterOnTrend != value)
                {
                    _NotchFilterOnTrend = value;
                    _needToRegenerate = true;
                    _SendPropertyChanged("NotchFilterOnTrend");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether [show for version2 2].</summary>
        /// <value>
        ///   <c>true</c> if [show for version2 2]; otherwise, <c>false</c>.</value>
        public bool ShowForVersion2_2
        {
            get
            {
                return _showForVersion2_2;
            }
            set
            {
                // Stored without a change notification.
                _showForVersion2_2 = value;
            }
        }

        /// <summary>
        /// Gets or sets Block size for which to calculate averaged value
        /// </summary>
        public ValueWithUnit BlockSize
        {
            get
            {
                // A new ValueWithUnit in seconds is built from _blockSize on each read.
                return new ValueWithUnit(_blockSize, "sec", 1);
            }
            set
            {
                try
                {
                    // Setting the block size marks the trend for regeneration but raises no
                    // notification. _ReGenerate raises BlockSize and writes the value into the
                    // overview.
                    _blockSize = value.Value;
                    _needToRegenerate = true;
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        /// <summary>Sets the cached parameters.</summary>
        protected virtual void _SetCachedParameters()
        {
            // Copies the current selections into the Overview, so the supplier info set in
            // _ReGenerate and the saved perspective carry them. The amplitude and scaling setters
            // write the overview directly and are not part of this step.
            _overview.LowPass = this.LowPass.Value;
            _overview.HighPass = this.HighPass.Value;
            _overview.NotchFilterOnTrend = NotchFilterOnTrend;
            _overview.NotchFrequencyOnTrend = NotchFrequencyOnTrend;
            _overview.BlockSize = _blockSize;
        }

        /// <summary>
        /// Regenerates trend with currently selected montage and parameters
        /// </summary>
        protected virtual void _ReGenerate()
        {
            // Returns at once when no setting is flagged and the edited montage equals the saved
            // one.
            if (!_needToRegenerate && MontageViewModel.SelectedMontage.Equals(_overview.Montage)) return;

            try
            {
                // An edited montage, unless it is the as-recorded one, replaces the saved montage.
                // The replacement is a clone stamped with the current UTC time that keeps the
                // saved montage's name.
                if (!MontageViewModel.SelectedMontage.Equals(_overview.Montage) && MontageViewModel.SelectedMontage.MontageId != Montages.AsRecorded)
                {
                    string name = _overview.Montage.Name;
                    _overview.Montage = MontageViewModel.SelectedMontage.Clone();
                    _overview.Montage.LastUpdated = DateTime.UtcNow;
                    _overview.Montage.Name = name;
                }
                // A different transformation replaces the whole overview in the setup through
                // _NewTransformation and ends here. The finally block still clears
                // _needToRegenerate.
                if (_NewTransformation(_selectedTransformation))
                {
                    return;
                }
                _montageModifiedWhilePopup = false;
                // The order matters. The old thread is stopped before the overview and table it
                // uses are changed, and the new thread starts only after the table is cleared and
                // the supplier has the updated overview.
                _StopThread();
                _SetCachedParameters();
                foreach (var item in _overview.Montage.Traces)
                {
                    // Every trace's Special flag is cleared before the overview is sent to the
                    // supplier.
                    item.Special = false;
                }
                if (_dataSupplier != null && _dataSupplier.InfoManager != null)
                {
                    _dataSupplier.InfoManager.SetInfo(_overview);
                }

                // clear the current data
                lock (_transformationData)
                {
                    _transformationData.Clear();
                }

                _SendPropertyChanged("Overview");
                _SendPropertyChanged("BlockSize");
                _SendPropertyChanged("TransformationData");


                // start the thread, it will update the trends later.
                _readThread = new Thread(_ThreadLoop);
                _readThread.Priority = ThreadPriority.BelowNormal;
                _readThread.Start();

                // The setup is stamped and pushed to the perspective selector, so the changed
                // overview is kept with the perspective.
                State.Perspective.OverviewSetup.LastUpdated = DateTime.UtcNow;
                State.PerspectiveSelector.SetOverviewSetup(State.Perspective.OverviewSetup, true);

            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
            finally
            {
                // Cleared whether regeneration succeeded, failed or ended early.
                _needToRegenerate = false;
            }
        }

        /// <summary>
        /// Method to stop the background thread.
        /// </summary>
        private void _StopThread()
        {
            if (_readThread != null)
            {
                // The flag is set, and the thread is given up to 5 s to finish. It is not aborted
                // if the join times out, and the reference is dropped either way.
                _stopThread = true;
                try
                {
                    _readThread.Join(5000);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                _stopThread = true;
                _readThread = null;
            }
        }

        /// <summary>
        /// Gets the High Pass Filter values.
        /// </summary>
        /// <value>The High Pass Filter.</value>
        public ValueWithUnit[] HPFs { get { return _HPFItems.Items; } }

        /// <summary>
        /// Gets the Block sizes.
        /// </summary>
        /// <value>The Block sizes.</value>
        public virtual ValueWithUnit[] BlockSizes
        {
            // A fresh list of 1 to 128 s, doubling at each step, is built on every read, and
            // subclasses may override it.
            get { return new ValuesWithUnit(new double[] { 1, 2, 4, 8, 16, 32, 64, 128 }, "sec", 1, "BlockSizes", "BlockSize").Items; }
        }

        /// <summary>
        /// Gets or sets the High Pass Filter value
        /// </summary>
        /// <value>The High Pass Filter.</value>
        public ValueWithUnit HighPass
        {
            get
            {
                return _HPFItems.SelectedValue;
            }
            set
            {
                try
                {
                    // As with LowPass, a new high pass only marks the trend for regeneration.
                    _needToRegenerate = true;
                    _HPFItems.Select(value.Value);
                    this._SendPropertyChanged("HighPass");
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        /// <summary>
        /// Gets or sets MaxAmplitude
        /// </summary>
        /// <value>The MaxAmplitude.</value>
        public ValueWithUnit[] MaxAmplitudes
        {
            // Only values strictly above the selected minimum are offered, so with a minimum of 50
            // the list starts at 100. The MinAmplitude setter raises MaxAmplitudes so this list is
            // read again.
            get { return _MaxAmplitudes.Items.Where(amp => amp.DisplayedValue > _MinAmplitudes.SelectedValue.DisplayedValue).ToArray(); }
        }

        /// <summary>
        /// Gets or sets MinAmplitude
        /// </summary>
        /// <value>The MinAmplitude.</value>
        public ValueWithUnit[] MinAmplitudes
        {
            // Only values strictly below the selected maximum are offered, so with a maximum of
            // 100 the list runs from -1000 to 50.
            get { return _MinAmplitudes.Items.Where(amp => amp.DisplayedValue < _MaxAmplitudes.SelectedValue.DisplayedValue).ToArray(); }
        }

        /// <summary>All transformations on the current site</summary>
        /// <value>All transformations on the current site.</value>
        public Transformation[] TransformationTypes
        {
            // The transformation list is fetched from the state on every read.
            get { return _state.GetTransformations(); }
        }

        /// <summary>
        /// Gets the transformation tool tip.
        /// </summary>
        public String TransformationToolTip
        {
            get
            {
                string toolTip = string.Empty;
                // Each trace name of the saved montage is followed by a newline, so traces A and B
                // give "A\nB\n". With no overview or no montage, the result is an empty string.
                if (this.Overview == null || this.Overview.Montage == null) return toolTip;
                foreach (var trace in this.Overview.Montage.Traces)
                {
                    toolTip = toolTip + trace.Name + "\n";
                }
                return toolTip;
            }
        }

        #endregion public members
        /// <summary>The _selected transformation</summary>
        protected Transformation _selectedTransformation;

        /// <summary>
        /// Gets or sets selected transformation type
        /// </summary>
        /// <value>The selected transformation type.</value>
        public Transformation SelectedTransformation
        {
            get { return _selectedTransformation; }
            set
            {
                try
                {
                    // A value that differs by Equals marks the trend for regeneration. _ReGenerate
                    // then compares it with the overview's transformation and replaces the
                    // overview if they differ.
                    if (!Equals(_selectedTransformation, value))
                    {
                        _needToRegenerate = true;
                    }
                    _selectedTransformation = value;
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        /// <summary>The bf save to cache command</summary>
        public Command SaveToCacheCommand
        {
            get
            {
                // The command is created on first read and then reused.
                if (_bfSaveToCacheCommand == null)
                {
                    _bfSaveToCacheCommand = new Command(_CanSaveToCache, _ExecuteSaveToCache);
                }
                return _bfSaveToCacheCommand;
            }
        }

        /// <summary>Determines whether this instance [can save to cache]. </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can save to cache]; otherwise, <c>false</c>.</returns>
        protected virtual bool _CanSaveToCache()
        {
            // Saving is allowed only when the state exists and allows writing the configuration
            // database.
            return State != null && State.CanSaveConfigDB;
        }

        /// <summary>The _execute save to cache.</summary>
        private void _ExecuteSaveToCache()
        {
            try
            {
                // Pending changes are applied before the perspective is saved, so the saved
                // overview holds them.
                this._ReGenerate();
                State.PerspectiveSelector.SaveCurrentPerspective();
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        /// <summary>Gets the apply to cache command.</summary>
        /// <value>The apply to cache command.</value>
        public Command ApplyToCacheCommand
        {
            get
            {
                if (_bfApplyToCacheCommand == null)
                {
                    _bfApplyToCacheCommand = new Command(_CanApplyToCache, _ExecuteApplyToCache);
                }
                return _bfApplyToCacheCommand;
            }
        }

        /// <summary>Determines whether this instance [can save to cache]. </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can save to cache]; otherwise, <c>false</c>.</returns>
        protected virtual bool _CanApplyToCache()
        {
            return true;
        }

        /// <summary>The _execute apply to cache.</summary>
        private void _ExecuteApplyToCache()
        {
            try
            {
                // Applying regenerates without saving, and errors are only logged.
                this._ReGenerate();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>Gets the revert from cache command.</summary>
        /// <value>The revert from cache command.</value>
        public Command RevertFromCacheCommand
        {
            get
            {
                if (_bfRevertFromCacheCommand == null)
                {
                    _bfRevertFromCacheCommand = new Command(_CanRevertFromCache, _ExecuteRevertFromCache);
                }
                return _bfRevertFromCacheCommand;
            }
        }

        /// <summary>Determines whether this instance [can revert from cache]. </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can revert from cache]; otherwise, <c>false</c>.</returns>
        private bool _CanRevertFromCache()
        {
            return true;
        }

        /// <summary>The _execute revert from cache.</summary>
        protected virtual void _ExecuteRevertFromCache()
        {
            try
            {
                // Reverting reloads the editable montage, filters, block size and notch setting
                // from the saved overview. The amplitude range, scaling and selected
                // transformation are left as they are, and _needToRegenerate is not cleared.
                MontageViewModel.SelectedMontage = _overview.Montage.Clone();
                _LPFItems.Select(_overview.LowPass);
                _HPFItems.Select(_overview.HighPass);
                _blockSize = _overview.BlockSize;
                this.NotchFilterOnTrend = _overview.NotchFilterOnTrend;
                _SendPropertyChanged("LowPass");
                _SendPropertyChanged("HighPass");
                _SendPropertyChanged("BlockSize");
                _SendPropertyChanged("Overview");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Decide what to do with this new instance of <see cref="Transformation"/>
        /// </summary>
        private bool _NewTransformation(Transformation value)
        {
            // If the transformation equals the saved overview's, there is nothing to replace.
            if (_overview.Transformation.Equals(value)) return false;

            _StopThread();

            OverviewSetup setup = State.Perspective.OverviewSetup;
            // The old overview is removed by id, and a default one for the new transformation is
            // added with the same setup id, montage and filters. Its order is the count after
            // removal, so with three overviews the new one gets order 2 and is appended. The setup
            // is then pushed to the perspective selector.
            Overview overViewItem = State.Perspective.OverviewSetup.Overviews.FirstOrDefault(x => x.OverviewId == this._overview?.OverviewId);
            State.Perspective.OverviewSetup.Overviews.Remove(overViewItem);
            var overview = CreateDefaultOverView(_state, value, _overview.OverviewSetupId, _overview.Montage, _overview.LowPass, _overview.HighPass, setup.Overviews.Count);
            setup.Overviews.Add(overview);

            State.PerspectiveSelector.SetOverviewSetup(setup, true);
            return true;
        }

        /// <summary>
        /// Finds the lowest sampling rate, not below the minimum, that divides the original sampling rate.
        /// </summary>
        private static int _FindSamplingRate(int lOrgSamplingRate, int lMinSamplingRate)
        {
            // Non-positive inputs give 0. A rate below twice the minimum is returned unchanged, so
            // 15 with a minimum of 10 gives 15.
            if (lOrgSamplingRate <= 0 || lMinSamplingRate <= 0)
                return 0;

            if (lOrgSamplingRate < lMinSamplingRate * 2)
                return lOrgSamplingRate;

            // Otherwise the first divisor at or above the minimum is returned: 256 with a minimum
            // of 10 tries 10 through 15 and returns 16.
            for (int i = lMinSamplingRate; i <= lOrgSamplingRate; i++)
            {
                if (lOrgSamplingRate % i == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets or sets MaxAmplitude
        /// </summary>
        /// <value>The MaxAmplitude.</value>
        public virtual ValueWithUnit MaxAmplitude
        {
            get
            {
                return _MaxAmplitudes.SelectedValue;
            }
            set
            {
                try
                {
                    // SetMaxValue rejects a value that is not above the current minimum, and the
                    // rejection is reported as an error on the state. MaxAmplitude and the
                    // filtered MinAmplitudes list are raised in either case.
                    if (!SetMaxValue(value.Value))
                    {
                        State.Error = new Exception("Max value cannot be less or equal to Min");
                    }
                    _SendPropertyChanged("MaxAmplitude");
                    _SendPropertyChanged("MinAmplitudes");
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        /// <summary>
        /// Gets or sets MinAmplitude
        /// </summary>
        /// <value>The MinAmplitude.</value>
        public ValueWithUnit MinAmplitude
        {
            get
            {
                return _MinAmplitudes.SelectedValue;
            }
            set
            {
                try
                {
                    // SetMinValue rejects a value that is not below the current maximum.
                    // MinAmplitude and the filtered MaxAmplitudes list are raised in either case.
                    if (!SetMinValue(value.Value))
                    {
                        State.Error = new Exception("Min value cannot be more or equal to Max");
                    }
                    _SendPropertyChanged("MinAmplitude");
                    _SendPropertyChanged("MaxAmplitudes");
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        /// <summary>
        /// Sets the amplitudes.
        /// </summary>
        public void SetAmplitudes(ValuesWithUnit value, ValuesWithUnit minValues)
        {
            // Replaces the amplitude lists and subscribes to their changes. A null minValues keeps
            // the current minimum list.
            _MaxAmplitudes = value;
            _MaxAmplitudes.PropertyChanged += _ValuesWithUnitPropertyChanged;
            _SendPropertyChanged("MaxAmplitudes");
            if (minValues != null)
            {
                _MinAmplitudes = minValues;
                _MinAmplitudes.PropertyChanged += _ValuesWithUnitPropertyChanged;
                _SendPropertyChanged("MinAmplitudes");
            }
        }

        /// <summary>
        /// Sets the max amplitude.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>true if success; otherwise false.</returns>
        public virtual bool SetMaxValue(double value)
        {
            // The check is strict against the displayed minimum: with a minimum of -100, a value
            // of -100 is refused and 10 is accepted. An accepted value is selected and written to
            // the overview at once, without regeneration.
            if (value > this.MinAmplitude.DisplayedValue)
            {
                try
                {
                    _MaxAmplitudes.Select(value);
                    _overview.MaxValue = value;
                    _SendPropertyChanged("Overview");
                    return true;
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the minimum value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>true if success; otherwise false.</returns>
        public bool SetMinValue(double value)
        {
            // Mirrors SetMaxValue. The value must be strictly below the displayed maximum, so with
            // a maximum of 100, 100 is refused and 50 is accepted.
            if (value < this.MaxAmplitude.DisplayedValue)
            {
                try
                {
                    _MinAmplitudes.Select(value);
                    _overview.MinValue = value;
                    _SendPropertyChanged("Overview");
                    return true;
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets or sets Display scaling modes
        /// </summary>
        /// <value>Display scale modes.</value>
        public Overview.DisplayScalingMode[] DisplayScalingModes
        {
            get { return _DisplayScalingModes; }
        }

        /// <summary>
        /// Gets or sets Selected Display scale mode
        /// </summary>
        /// <value>The selected Display scale mode.</value>
        public Overview.DisplayScalingMode SelectedDisplayScaling
        {
            get
            {
                // The scaling mode is kept only on the overview. It is written there directly,
                // without marking the trend for regeneration.
                return _overview.ScalingMode;
            }
            set
            {
                try
                {
                    _overview.ScalingMode = value;
                    _SendPropertyChanged("SelectedDisplayScaling");
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        /// <summary>
        /// Set only through the LabelCollection setter, by way of _GetACTransformation.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool ACTransformation { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [display numerical values].
        /// </summary>
        public bool DisplayNumericalValues
        {
            get
            {
                return _overview.DisplayNumerical;
            }
            set
            {
                // Stored on the overview, with a notification raised only on a real change.
                if (_overview.DisplayNumerical != value)
                {
                    _overview.DisplayNumerical = value;
                    _SendPropertyChanged("DisplayNumericalValues");
                }
            }
        }

        /// <summary>Gets a value indicating whether this instance can edit trans formation montage.</summary>
        /// <value>
        ///   <c>true</c> if this instance can edit trans formation montage; otherwise, <c>false</c>.</value>
        public virtual bool CanEditTransFormationMontage
        {
            get { return true; }
        }

        /// <summary>Stops the thread.</summary>
        internal void StopThread()
        {
            // Gives other classes in the assembly access to _StopThread.
            _StopThread();
        }
    }
}
