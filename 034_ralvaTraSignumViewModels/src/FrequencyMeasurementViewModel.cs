/*
 * Summarises the frequency content of one montage trace over a chosen time window and shows it as
 * bindable properties, a spectrum plot, a list of band bars and a band-power table. SetInfo sets
 * up a spectrum data supplier for a single-trace montage and reads the window. It keeps the first
 * SpectrumPacket and copies peak frequencies and band powers from that packet's channel 0 into
 * properties. GeneratePlotModels then builds the OxyPlot spectrum model, the bar list and the
 * FlowDocument table from those properties, so SetInfo must run before any of them. The
 * spectral-edge values have no backing fields; they are recomputed from the stored packet and
 * threshold on each read. SetInfo and CreateBandPowerTable catch exceptions and store them in
 * State.Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using OxyPlot;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Builds on SignumViewModelBase's _SendPropertyChanged and _LoadString; most setters below
    /// notify only when the new value differs from the stored one.
    /// </summary>
    public class FrequencyMeasurementViewModel: SignumViewModelBase
    {
        /// <summary>
        /// The as-cast yields null instead of throwing when the base state is of another type.
        /// </summary>
        public ReaderStateManager State => base.State as ReaderStateManager; // Syntactic sugar for the base class' State.
        /// <summary>
        /// SetInfo replaces this with the first packet it reads; until then SpectralEdgeFrequency
        /// guards against a null channel at index 0.
        /// </summary>
        private SpectrumPacket _packet = new SpectrumPacket();

        public FrequencyMeasurementViewModel(ReaderStateManager state) : base(state)
        {
        }

        #region PACKET PROPERTIES FOR FREQUENCY MEASUREMENTS (SILENT)
        /// <summary>
        /// Power per frequency bin from channel 0 of the packet; CreateFFTModel plots bin i at i *
        /// FrequencyResolution Hz.
        /// </summary>
        private double[] _spectrum;
        /// <summary>
        /// The comparison is by reference, so reassigning the same array after changing it in place
        /// raises no notification.
        /// </summary>
        public double[] Spectrum { get { return _spectrum; } set { if (value != _spectrum) { _spectrum = value; _SendPropertyChanged("Spectrum"); } } }

        private string _channelName;
        public string ChannelName { get { return _channelName; } set { if (value != _channelName) { _channelName = value; _SendPropertyChanged("ChannelName"); } } }
        private string _samplingRate;
        public string SamplingRate { get { return _samplingRate; } set { if (value != _samplingRate) { _samplingRate = value; _SendPropertyChanged("SamplingRate"); } } }
        private double _frequencyResolution;
        public double FrequencyResolution { get { return _frequencyResolution; } set { if (value != _frequencyResolution) { _frequencyResolution = value; _SendPropertyChanged("FrequencyResolution"); } } }
        private double _lowestFrequency;
        public double LowestFrequency { get { return _lowestFrequency; } set { if (value != _lowestFrequency) { _lowestFrequency = value; _SendPropertyChanged("LowestFrequency"); } } }
        private double _nyquistFrequency;
        public double NyquistFrequency { get { return _nyquistFrequency; } set { if (value != _nyquistFrequency) { _nyquistFrequency = value; _SendPropertyChanged("NyquistFrequency"); } } }
        /// <summary>
        /// Band peaks below are frequencies in Hz that SetInfo gets from PeakFrequency over fixed
        /// limits: delta 0-4, theta 4-8, alpha 8-13, beta 13-30, gamma 30-100, above-gamma 100 to
        /// Nyquist.
        /// </summary>
        private double _peakFrequency;
        public double PeakFrequency { get { return _peakFrequency; } set { if (value != _peakFrequency) { _peakFrequency = value; _SendPropertyChanged("PeakFrequency"); } } }
        private double _deltaPeakFrequency;
        public double DeltaPeakFrequency { get { return _deltaPeakFrequency; } set { if (value != _deltaPeakFrequency) { _deltaPeakFrequency = value; _SendPropertyChanged("DeltaPeakFrequency"); } } }
        private double _thetaPeakFrequency;
        public double ThetaPeakFrequency { get { return _thetaPeakFrequency; } set { if (value != _thetaPeakFrequency) { _thetaPeakFrequency = value; _SendPropertyChanged("ThetaPeakFrequency"); } } }
        private double _alphaPeakFrequency;
        public double AlphaPeakFrequency { get { return _alphaPeakFrequency; } set { if (value != _alphaPeakFrequency) { _alphaPeakFrequency = value; _SendPropertyChanged("AlphaPeakFrequency"); } } }
        private double _betaPeakFrequency;
        public double BetaPeakFrequency { get { return _betaPeakFrequency; } set { if (value != _betaPeakFrequency) { _betaPeakFrequency = value; _SendPropertyChanged("BetaPeakFrequency"); } } }
        private double _gammaPeakFrequency;
        public double GammaPeakFrequency { get { return _gammaPeakFrequency; } set { if (value != _gammaPeakFrequency) { _gammaPeakFrequency = value; _SendPropertyChanged("GammaPeakFrequency"); } } }
        private double _aboveGammaPeakFrequency;
        /// <summary>
        /// Unlike the neighbouring setters, this one raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public double AboveGammaPeakFrequency { get { return _aboveGammaPeakFrequency; } set { _aboveGammaPeakFrequency = value; _SendPropertyChanged("AboveGammaPeakFrequency"); } }
        /// <summary>
        /// Divisor for every percentage in the band table; a zero total turns those percentages
        /// into infinities or NaN before formatting.
        /// </summary>
        private double _totalPower;
        public double TotalPower { get { return _totalPower; } set { if (value != _totalPower) { _totalPower = value; _SendPropertyChanged("TotalPower"); } } }
        /// <summary>
        /// Kept apart from delta so the table can show DC and delta as separate rows.
        /// </summary>
        private double _dcPower;
        public double DCPower { get { return _dcPower; } set { if (value != _dcPower) { _dcPower = value; _SendPropertyChanged("DCPower"); } } }
        private double _deltaPower;
        public double DeltaPower { get { return _deltaPower; } set { if (value != _deltaPower) { _deltaPower = value; _SendPropertyChanged("DeltaPower"); } } }
        private double _thetaPower;
        public double ThetaPower { get { return _thetaPower; } set { if (value != _thetaPower) { _thetaPower = value; _SendPropertyChanged("ThetaPower"); } } }
        private double _alphaPower;
        public double AlphaPower { get { return _alphaPower; } set { if (value != _alphaPower) { _alphaPower = value; _SendPropertyChanged("AlphaPower"); } } }
        private double _betaPower;
        public double BetaPower { get { return _betaPower; } set { if (value != _betaPower) { _betaPower = value; _SendPropertyChanged("BetaPower"); } } }
        private double _gammaPower;
        public double GammaPower { get { return _gammaPower; } set { if (value != _gammaPower) { _gammaPower = value; _SendPropertyChanged("GammaPower"); } } }
        private double _aboveGammaPower;
        /// <summary>
        /// Like AboveGammaPeakFrequency, this setter notifies on every assignment.
        /// </summary>
        public double AboveGammaPower { get { return _aboveGammaPower; } set { _aboveGammaPower = value; _SendPropertyChanged("AboveGammaPower"); } }
        #endregion

        #region PLOTS PROPERTIES (SILENT)
        /// <summary>
        /// CreateFFTModel replaces this with a new instance each time, so the reference check
        /// always lets the notification through.
        /// </summary>
        private PlotModel _fftModel;
        public PlotModel FFTModel { get { return _fftModel; } set { if (value != _fftModel) { _fftModel = value; _SendPropertyChanged("FFTModel"); } } }
        private List<BarItem> _bandPowerModel;
        public List<BarItem> BandPowerModel { get { return _bandPowerModel; } set { if (value != _bandPowerModel) { _bandPowerModel = value; _SendPropertyChanged("BandPowerModel"); } } }
        /// <summary>
        /// Kept so XAxisMin and XAxisMax can read the current range and re-apply it after the model
        /// is rebuilt with fresh axes.
        /// </summary>
        private LinearAxis _xAxis;
        private LinearAxis _yAxis;
        #endregion

        #region UI INPUT PROPERTIES AND THEIR ASSOCIATED TEXT PROPERTIES (NOTIFY)
        /// <summary>
        /// With the default of 400, BandPowerBarHeight is 320.
        /// </summary>
        private int _bandPowerPlotHeight = 400;
        /// <summary>
        /// Besides rebuilding the bar list, the setter notifies the two derived heights, because
        /// they have no fields of their own to raise changes.
        /// </summary>
        public int BandPowerPlotHeight { get { return _bandPowerPlotHeight; } set { if (value != _bandPowerPlotHeight) { _bandPowerPlotHeight = value; CreateBandPowerModel(); _SendPropertyChanged("BandPowerBarHeight"); _SendPropertyChanged("SpectralEdgeLabelHeight"); _SendPropertyChanged("BandPowerPlotHeight"); } } }

        /// <summary>
        /// SetInfo sets this to 0.8; it is treated as a fraction, and the label height and percent
        /// string scale with it.
        /// </summary>
        private double _spectralEdgeThreshold = 0;
        /// <summary>
        /// Every property computed from the threshold is notified here, since none of them raises
        /// its own change.
        /// </summary>
        public double SpectralEdgeThreshold { get { return _spectralEdgeThreshold; } set { if (value != _spectralEdgeThreshold) { _spectralEdgeThreshold = value; _SendPropertyChanged("SpectralEdgeThreshold"); _SendPropertyChanged("SpectralEdgeThresholdString"); _SendPropertyChanged("SpectralEdgeFrequency"); _SendPropertyChanged("SpectralEdgeFrequencyString"); _SendPropertyChanged("SpectralEdgeLabelHeight"); } } }
        #endregion

        #region UI GUI ONLY PROPERTIES (NOTIFY)
        /// <summary>
        /// The empty setter discards writes; the value always follows the plot height, e.g. 400
        /// gives (int)(0.8 * 400) = 320.
        /// </summary>
        public int BandPowerBarHeight { get { return (int) (0.8 * _bandPowerPlotHeight); } set { } }
        /// <summary>
        /// The percent format multiplies by 100, so 0.8 shows as 80.0 with a culture-dependent
        /// percent sign.
        /// </summary>
        public string SpectralEdgeThresholdString { get { return _spectralEdgeThreshold.ToString("p1"); } set { } }
        /// <summary>
        /// Computed on every read from channel 0 of the stored packet, so a new threshold or packet
        /// takes effect at once.
        /// </summary>
        public double SpectralEdgeFrequency { get { if (_packet[0] == null) return 0; return _packet[0].SpectralEdge(_spectralEdgeThreshold); } set { } }
        /// <summary>
        /// One decimal place, e.g. 12.345 shows as "12.3 Hz".
        /// </summary>
        public string SpectralEdgeFrequencyString { get { return String.Format("{0:N1} Hz", SpectralEdgeFrequency); } set { } }
        /// <summary>
        /// Places the label along the bar by threshold: with height 400 the bar is 320 and
        /// threshold 0.8 gives (320 - 9) * 0.8 + 48 = 296.8.
        /// </summary>
        public double SpectralEdgeLabelHeight  { get { return (BandPowerBarHeight - 9) * SpectralEdgeThreshold + 48; } set { } }
        #endregion

        #region AXIS TITLES AND RANGES (NOTIFY)
        /// <summary>
        /// Returns 0 before any model exists. The setter rebuilds the whole spectrum model, which
        /// creates new axes, then restores the previous maximum and applies the new minimum so the
        /// redrawn plot takes the range.
        /// </summary>
        public double XAxisMin { get { if (_xAxis == null) return 0; return _xAxis.Minimum; } set { if (value != _xAxis.Minimum) { var max = _xAxis.Maximum; CreateFFTModel(); _xAxis.Minimum = value; _xAxis.Maximum = max; _SendPropertyChanged("XAxisMin"); } } }
        /// <summary>
        /// Mirror of XAxisMin: the old minimum is saved before the rebuild and set back together
        /// with the new maximum.
        /// </summary>
        public double XAxisMax { get { if (_xAxis == null) return 0; return _xAxis.Maximum; } set { if (value != _xAxis.Maximum) { var min = _xAxis.Minimum; CreateFFTModel(); _xAxis.Minimum = min; _xAxis.Maximum = value; _SendPropertyChanged("XAxisMax"); } } }
        /// <summary>
        /// Stored here only; InitializePlotSettings rejects a minimum above the maximum.
        /// </summary>
        private double _yAxisMin;
        public double YAxisMin { get { return _yAxisMin; } set { if (value != _yAxisMin) { _yAxisMin = value; _SendPropertyChanged("YAxisMin"); } } }
        private double _yAxisMax;
        public double YAxisMax { get { return _yAxisMax; } set { if (value != _yAxisMax) { _yAxisMax = value; _SendPropertyChanged("YAxisMax"); } } }
        private int _xAxisMajorGridlineThickness;
        public int XAxisMajorGridlineThickness { get { return _xAxisMajorGridlineThickness; } set { if (value != _xAxisMajorGridlineThickness) { _xAxisMajorGridlineThickness = value; _SendPropertyChanged("XAxisMajorGridlineThickness"); } } }
        private int _xAxisMinorGridlineThickness;
        public int XAxisMinorGridlineThickness { get { return _xAxisMinorGridlineThickness; } set { if (value != _xAxisMinorGridlineThickness) { _xAxisMinorGridlineThickness = value; _SendPropertyChanged("XAxisMinorGridlineThickness"); } } }
        #endregion

        #region TABLE PROPERTIES (NOTIFY)
        private FlowDocument _dataTable;
        public FlowDocument DataTable { get { return _dataTable; } set { if (value != _dataTable) { _dataTable = value; _SendPropertyChanged("DataTable"); } } }
        #endregion

        #region PDF EXPORT PROPERTIES (NOTIFY)
        private string _annotation;
        public string Annotation { get { return _annotation; } set { if (value != _annotation) { _annotation = value; _SendPropertyChanged("Annotation"); } } }
        #endregion

        /// <summary>
        /// Fills every displayed property from one trace and window and then rebuilds the plots and
        /// table. On failure the exception goes to State.Error; properties assigned before the
        /// failure keep their new values and the rest keep their old ones.
        /// </summary>
        public void SetInfo(MontageTrace trace, DateTime startTime, TimeSpan duration)
        {
            try
            {
                // Starts from the review display's all-channel settings; for a special trace the
                // filter list is replaced with clones of the trace's own filters.
                var ctrl = State.ReviewDisplay.GetAllChannelControl().Clone();
                if (trace.Special)
                {
                    ctrl.Filters.Clear();
                    foreach (Filter filter in trace.SpecialFilters)
                    {
                        ctrl.Filters.Add(filter.Clone() as Filter);
                    }
                }

                // A new supplier is created and registered on each call, with a montage that holds
                // only the given trace.
                var supplier = State.Reader.NewDataSupplier(DataSupplierTypes.SpectrumDataSupplier, ContextTypes.MontageTypeId.ReviewMontage);
                State.RegisterDataSupplier(supplier);
                var montage = new Montage(null);
                montage.Traces.Add(trace);
                // Default display settings, with only the duration changed so the supplier covers
                // the requested window.
                var disp = DisplayInfo.CreateWithDefaults();
                disp.SetDuration(duration);

                supplier.InfoManager.SetInfo(disp);
                supplier.InfoManager.SetInfo(montage);
                supplier.InfoManager.SetInfo(ctrl); // After montage is set.

                // A freshly created SpectrumInfo is passed, so the spectrum parameters are its
                // defaults.
                SpectrumInfo info = new SpectrumInfo();
                supplier.InfoManager.SetInfo(info);

                // Non-spectrum results are dropped; if none remain, packets[0] throws
                // IndexOutOfRangeException, which the catch below stores in State.Error.
                var packets = supplier.Read(startTime, duration).OfType<SpectrumPacket>().ToArray();
                // Only the first packet is kept, and only its channel 0 is read below, matching
                // the single-trace montage.
                _packet = packets[0];

                #region SET PROPERTIES FOR GUI
                Spectrum = _packet[0].Spectrum;
                ChannelName = _packet[0].Name;
                Annotation = ChannelName + ": ";

                LowestFrequency = 0;
                NyquistFrequency = _packet[0].NyquistFrequency();
                FrequencyResolution = _packet[0].FrequencyResolution;
                PeakFrequency = _packet[0].PeakFrequency();
                DeltaPeakFrequency = _packet[0].PeakFrequency(0, 4);
                ThetaPeakFrequency = _packet[0].PeakFrequency(4, 8);
                AlphaPeakFrequency = _packet[0].PeakFrequency(8, 13);
                BetaPeakFrequency = _packet[0].PeakFrequency(13, 30);
                GammaPeakFrequency = _packet[0].PeakFrequency(30, 100);
                AboveGammaPeakFrequency = _packet[0].PeakFrequency(100, _packet[0].NyquistFrequency());

                SpectralEdgeThreshold = 0.8;
                SpectralEdgeFrequency = _packet[0].SpectralEdge(SpectralEdgeThreshold);
                // The threshold setter notifies only on change, so on a later SetInfo with the
                // threshold already at 0.8, these calls are what refresh the edge values for the
                // new packet.
                _SendPropertyChanged("SpectralEdgeFrequency"); _SendPropertyChanged("SpectralEdgeFrequencyString"); _SendPropertyChanged("SpectralEdgeLabelHeight");

                DCPower = _packet[0].DCPower();
                // DC power is subtracted from the 0-4 Hz band power, so Delta matches the ">0-4
                // Hz" tooltip in the table and DC gets its own row.
                DeltaPower = _packet[0].BandPower(0, 4) - DCPower;
                ThetaPower = _packet[0].BandPower(4, 8);
                AlphaPower = _packet[0].BandPower(8, 13);
                BetaPower = _packet[0].BandPower(13, 30);
                GammaPower = _packet[0].BandPower(30, 100);
                // The single argument covers the range above 100 Hz, which the table labels as 100
                // Hz to Nyquist.
                AboveGammaPower = _packet[0].BandPower(100);
                TotalPower = _packet[0].TotalPower();

                // Must come after all the assignments above, because the models and table read
                // these properties.
                GeneratePlotModels();

                _SendPropertyChanged("Packets");
                #endregion
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        /// <summary>
        /// Builds the spectrum model with a full range, then narrows it. For example, a Nyquist
        /// frequency of 127.9 gives a maximum of (int)128.4 = 128; setting XAxisMax to 30 then
        /// rebuilds the model with range 0 to 30. The bar list and table follow.
        /// </summary>
        private void GeneratePlotModels()
        {
            CreateFFTModel();
             _xAxis.Minimum = 0;
            _xAxis.Maximum = (int) (NyquistFrequency + 0.5);
            XAxisMax = 30;
            CreateBandPowerModel();
            CreateBandPowerTable();
        }

        // OxyPlot series do NOT use _SendPropertyChanged explicitly
        private static String _microVoltsSquared = "\u03BCV\u00B2";

        /// <summary>
        /// Microvolts squared per hertz label the spectrum axis; plain microvolts squared label
        /// band totals in the table.
        /// </summary>
        private static String _powerFrequencyUnits = "(" + _microVoltsSquared + "/Hz)";
        private static String _powerBandsUnits = "(" + _microVoltsSquared + ")";

        /// <summary>
        /// Every call makes a new model and new axes with no explicit range, so callers must
        /// re-apply any range afterwards. Spectrum must be set, since counting a null array throws.
        /// </summary>
        private void CreateFFTModel()
        {
            PlotModel model = new PlotModel(_LoadString("FrequencySpectrumString"), null);
            model.PlotType = OxyPlot.PlotType.XY;
            model.IsLegendOutsidePlotArea = false;
            model.LegendPosition = LegendPosition.TopRight;
            model.LegendLayout = LegendLayout.Horizontal;
            model.LegendFontSize = 12;
            model.LegendSymbolLength = 20;

            var series = new OxyPlot.LineSeries() { StrokeThickness = 2, Color = OxyColors.Red, MarkerSize = 3, MarkerStroke = OxyColors.Red };
            // Bin i is placed at i * FrequencyResolution Hz, e.g. with a resolution of 0.5 Hz, bin
            // 10 sits at 5 Hz.
            for (int i = 0; i < Spectrum.Count(); i++)
            {
                var point = new DataPoint();
                point.X = i * FrequencyResolution;

                point.Y = Spectrum[i];
                series.Points.Add(point);
            }
            series.Title = ChannelName;
            model.Series.Add(series);

            _xAxis = new LinearAxis(AxisPosition.Bottom, _LoadString("FrequencyHzString"));
            _xAxis.FontWeight = 700;
            _xAxis.TickStyle = TickStyle.Outside;
            _xAxis.MajorGridlineThickness = 2;
            _xAxis.MinorGridlineThickness = 1;
            _xAxis.MajorGridlineStyle = LineStyle.Solid;
            _xAxis.MinorGridlineStyle = LineStyle.Solid;
            model.Axes.Add(_xAxis);
            _SendPropertyChanged("XAxis");

            _yAxis = new LinearAxis(AxisPosition.Left, _powerFrequencyUnits);
            _yAxis.FontWeight = 700;
            _yAxis.TickStyle = TickStyle.Inside;
            _yAxis.MajorGridlineThickness = 2;
            _yAxis.MinorGridlineThickness = 1;
            _yAxis.MajorGridlineStyle = LineStyle.Solid;
            _yAxis.MinorGridlineStyle = LineStyle.Solid;
            model.Axes.Add(_yAxis);
            _SendPropertyChanged("YAxis");

            FFTModel = model;
        }

        /// <summary>
        /// Builds a new list each call so the BandPowerModel setter sees a new reference and
        /// notifies. Bars run from gamma down to DC; above-gamma power and the total have no bar.
        /// </summary>
        private void CreateBandPowerModel()
        {
            List<BarItem> barItems = new List<BarItem>();
            var barItem = new BarItem();

            barItem.Label = "Gamma";
            barItem.Value = GammaPower;
            barItem.Color = Brushes.DarkBlue;
            barItems.Add(barItem);
            barItem = new BarItem();

            barItem.Label = "Beta";
            barItem.Value = BetaPower;
            barItem.Color = Brushes.Blue;
            barItems.Add(barItem);
            barItem = new BarItem();

            barItem.Label = "Alpha";
            barItem.Value = AlphaPower;
            barItem.Color = Brushes.DodgerBlue;
            barItems.Add(barItem);
            barItem = new BarItem();

            barItem.Label = "Theta";
            barItem.Value = ThetaPower;
            barItem.Color = Brushes.Coral;
            barItems.Add(barItem);
            barItem = new BarItem();

            barItem.Label = "Delta";
            barItem.Value = DeltaPower;
            barItem.Color = Brushes.Red;
            barItems.Add(barItem);
            barItem = new BarItem();

            barItem.Label = "DC";
            barItem.Value = DCPower;
            barItem.Color = Brushes.Firebrick;
            barItems.Add(barItem);

            BandPowerModel = barItems;
        }

        /// <summary>
        /// Builds a four-column table: band name, power, percent of total and peak frequency. Two
        /// header rows come first, then one row per band-array entry, including an empty spacer row
        /// and the total.
        /// </summary>
        public void CreateBandPowerTable()
        {
            try
            {
                FlowDocument document = new FlowDocument();
                // A missing resource key throws here, and the catch below stores that exception in
                // State.Error.
                document.FontFamily = (FontFamily) Application.Current.FindResource("DefaultFontFamily2");
                document.FontSize = (double) Application.Current.FindResource("DefaultFontSize");
                Table table = new Table();
                document.Blocks.Add(table);
                table.TextAlignment = TextAlignment.Left;

                for (int c = 0; c < 4; c++)
                {
                    table.Columns.Add(new TableColumn());
                }
                
                // Columns 0 and 3 are sized to their content; columns 1 and 2 keep the default
                // width.
                table.Columns[0].Width = new GridLength(55, GridUnitType.Auto);
                table.Columns[3].Width = new GridLength(55, GridUnitType.Auto);

                table.RowGroups.Add(new TableRowGroup());
                table.RowGroups[0].Rows.Add(new TableRow());
                table.RowGroups[0].Rows.Add(new TableRow());
                
                var row = table.RowGroups[0].Rows[0];
                var row2 = table.RowGroups[0].Rows[1];
                int bias = 2; // Because of the two header rows

                // The percent column has no header text, so cells 0 and 2 are empty in both header
                // rows.
                row.Cells.Add(new TableCell(new Paragraph(new Run(""))));
                row.Cells.Add(new TableCell(new Paragraph(new Run(_LoadString("PowerString")))));
                row.Cells.Add(new TableCell(new Paragraph(new Run(""))));
                row.Cells.Add(new TableCell(new Paragraph(new Run(_LoadString("PeakString")))));
                row.Cells[1].TextAlignment = TextAlignment.Right;
                row.Cells[3].TextAlignment = TextAlignment.Right;
                row.Cells[1].ToolTip = _LoadString("BandPowerString");
                row.Cells[3].ToolTip = _LoadString("PeakFrequencyString");
                row.FontWeight = FontWeights.Bold;
                row2.Cells.Add(new TableCell(new Paragraph(new Run(""))));
                row2.Cells.Add(new TableCell(new Paragraph(new Run(_powerBandsUnits)))); // The next column indicates (Hz) for the Peak column.
                row2.Cells.Add(new TableCell(new Paragraph(new Run(""))));
                row2.Cells.Add(new TableCell(new Paragraph(new Run("(Hz)"))));
                row2.Cells[1].TextAlignment = TextAlignment.Right;
                row2.Cells[3].TextAlignment = TextAlignment.Right;
                row2.FontWeight = FontWeights.Bold;

                // The five arrays are aligned by index: 0 is the empty spacer row, 1 to 7 are DC
                // to above-gamma, and 8 is the total.
                var bandNames    = new string[] { "", "DC:", "Delta:", "Theta:", "Alpha:", "Beta:", "Gamma:", "Above:", _LoadString("TotalString") + ":" };
                var bandToolTips = new string[] { "", "0 Hz", ">0-4 Hz", "4-8 Hz", "8-13 Hz", "13-30 Hz", "30-100 Hz", String.Format("100-{0} Hz", _packet[0].NyquistFrequency()), "" };
                var bandValues = new double[] { 0, DCPower, DeltaPower, ThetaPower, AlphaPower, BetaPower, GammaPower, AboveGammaPower, TotalPower };
                // Each band is divided by the total, so the total row is fixed at 1.0 and shows as
                // 100 %.
                var percentValues = new double[] { 0, DCPower / TotalPower, DeltaPower / TotalPower, ThetaPower / TotalPower, AlphaPower / TotalPower, BetaPower / TotalPower, GammaPower / TotalPower, AboveGammaPower / TotalPower, 1.0 };
                // DC has no peak of its own, so a 0 is shown.
                var peakValues = new double[] { 0, 0, DeltaPeakFrequency, ThetaPeakFrequency, AlphaPeakFrequency, BetaPeakFrequency, GammaPeakFrequency, AboveGammaPeakFrequency, PeakFrequency };

                double DCDeltaPower = DeltaPower;
                double DCDeltaPercent = (double) DCDeltaPower / TotalPower;
                String DCDeltaToolTip = "DC+Delta: " + DCDeltaPower.ToString("f1") + _microVoltsSquared;
                String DCDeltaPercentToolTip = "DC+Delta: " + DCDeltaPercent.ToString("p0");

                // Runs i from 2 to 10, so nine rows follow the headers, and each row reads array
                // index i - 2.
                for (int i = bias; i < bias + bandValues.Length; i++)
                {
                    table.RowGroups[0].Rows.Add(new TableRow());
                    table.RowGroups[0].Rows[i].Cells.Add(new TableCell(new Paragraph(new Run(bandNames[i - 2]))));
                    table.RowGroups[0].Rows[i].Cells[0].TextAlignment = TextAlignment.Left;
                    table.RowGroups[0].Rows[i].Cells[0].FontWeight = FontWeights.Bold;
                    // Both the spacer row and the total row have empty tooltip strings, so neither
                    // gets one.
                    if (bandToolTips[i - 2] != "") // Tooltips not applied to Totals row.
                    {
                        table.RowGroups[0].Rows[i].Cells[0].ToolTip = bandToolTips[i - 2];
                    }
                    // Totals row needs special attention
                    if (i != bias && i != bias + bandValues.Length) // Skip the empty first row
                    {
                        table.RowGroups[0].Rows[i].Cells.Add(new TableCell(new Paragraph(new Run(bandValues[i - 2].ToString("f1"))))); // Power: 1 decimal place
                        table.RowGroups[0].Rows[i].Cells[1].TextAlignment = TextAlignment.Right;

                        String format = "p1";
                        // Only the total row drops the decimal, showing 1.0 as 100 %; other rows
                        // show values such as 0.2345 as 23.5 %.
                        if (i == bias + bandValues.Length - 1) format = "p0"; // Last row

                        table.RowGroups[0].Rows[i].Cells.Add(new TableCell(new Paragraph(new Run(percentValues[i - 2].ToString(format))))); // Percent: 1 decimal place
                        // Left padding separates the percent column from the right-aligned power
                        // values.
                        table.RowGroups[0].Rows[i].Cells[2].Padding = new Thickness(10, 0, 0, 0);
                        
                        table.RowGroups[0].Rows[i].Cells.Add(new TableCell(new Paragraph(new Run(peakValues[i - 2].ToString("f1"))))); // Peak: 1 decimal place
                        table.RowGroups[0].Rows[i].Cells[3].TextAlignment = TextAlignment.Right;

                        // Rows bias + 1 and bias + 2 are the DC and Delta rows; both get the same
                        // DC+Delta tooltips on their power and percent cells.
                        if (i == bias + 1 || i == bias + 2)
                        {
                            table.RowGroups[0].Rows[i].Cells[1].ToolTip = DCDeltaToolTip;
                            table.RowGroups[0].Rows[i].Cells[2].ToolTip = DCDeltaPercentToolTip;
                        }
                    }
                }
                // Give the total row greater fonts.
                table.RowGroups[0].Rows[bias + bandValues.Length - 1].FontSize = (double) Application.Current.FindResource("LargeFontSize"); // Last row
                // Row bias + bandValues.Length - 1, which is 10, is the total row.
                table.RowGroups[0].Rows[bias + bandValues.Length - 1].FontWeight = FontWeights.Bold;

                DataTable = document;
            }
            catch (Exception err)
            {
                State.Error = err;
            }
        }

        private void InitializePlotSettings()
        {
            if (Spectrum == null)
                return;

            // Equal limits pass this check; only a strictly inverted range throws.
            if (YAxisMin > YAxisMax)
                throw (new Exception("XYPlot with YAxisMin > YAxisMax is not feasible to draw."));
        }
    }
}
