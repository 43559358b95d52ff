/*
 * Removes artifacts from the FENVEZA and EKG channels by unmixing them into independent
 * components, cleaning some of those components and mixing them back. Each data packet gets its
 * own ICA unmixing matrix. Components are classified with the model from the info, and transient,
 * lead-movement, ECG or 50 Hz components are cleaned or zeroed in place before being remixed with
 * the same matrix. Info events set the removal options. Once both a montage and a label collection
 * are known, they also set the source traces whose components are appended to the output. The
 * packet counter, cleared by Reset, marks the first packet, which alone can get the 2 s Pad step.
 */
using ralvaTra.Signum.Data.Packets;
using System;
using _l = ralvaTra.Signum.Server.Packets;
using ralvaTra.Signum.Data.Processors;
using ralvaTra.Signum.Data;
using log4net;
using Toolbox.PellaNix;
using System.Collections.Generic;
using Toolbox.PellaNix.ICA;
using ralvaTra.Signum.Server.Calc;
using Toolbox.PellaNix.SignalProc;
using ralvaTra.Signum.Server.Packets;
using ralvaTra.Signum.MachineLearning.Data;
using System.Linq;
using WindowType = Toolbox.PellaNix.SignalProc.WindowType;
using Detrend = Toolbox.PellaNix.SignalProc.Detrend;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// Splits FENVEZA and EKG channels into independent components, classifies each component, and
    /// removes the artifact classes enabled in the info. Any requested source components are added
    /// to the output.
    /// </summary>
    public class ArtifactRemoverProcessor : AProcessor, IDataAccessProcessor
    {
        Montage _montage;
        LabelCollection _labelCollection;
        /// <summary>
        /// Montage traces labelled as FENVEZA sources, rebuilt whenever the montage or labels
        /// change while both are known. A non-empty list keeps the ICA path running even when
        /// removal is turned off.
        /// </summary>
        List<MontageTrace> _sources;
        public Model _model;
        RemoveArtifactsInfo _info;
        DateTime _lastTimeStamp;
        MatrixPacket _lastMatrixPacket;
        /// <summary>
        /// Counts packets that passed through without an exception since the last Reset; zero means
        /// the current packet is treated as the first.
        /// </summary>
        int _packetsProcessed;
        private static ILog _logger = LogManager.GetLogger(typeof(ArtifactRemoverProcessor));
        public ArtifactRemoverProcessor() : base()
        {
            _preProcessDefault = "ralvaTra.Signum.Server.Processors.ReadProcessor";
        }
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            // Packets that aren't data are forwarded as the same instance, unchanged.
            if (packetIn.PacketType != PacketTypes.DataPacket)
            {
                packetsOut = new IPacket[] { packetIn };
                return true;
            }
            // With removal off and no sources requested, ICA is skipped and a clone of the input
            // becomes the output.
            if ((_info == null || !_info.On) && (_sources == null || _sources.Count == 0))
            {
                var cloned = packetIn.Clone() as DataPacket;
                packetsOut = new IPacket[] { cloned };
                return true;
            }
            MatrixPacket mp = null;
            try
            {
                var dp = packetIn as DataPacket;
                if (mp == null)
                {
                    // Only the FENVEZA and EKG series are copied for ICA; any other series in dp
                    // take no part in the unmixing.
                    var icadp = dp.GetSeries(SeriesDescriptions.FENVEZA, SeriesDescriptions.EKG).Clone() as DataPacket;
                    // Only for the first packet after construction or Reset, and only if it is
                    // longer than 2 s, Pad is called with a 2 s negative lead before the matrix is
                    // built; later packets are used whole.
                    if (_packetsProcessed == 0 && icadp.Duration > TimeSpan.FromSeconds(2))
                    {
                        icadp.Pad(TimeSpan.FromSeconds(-2), TimeSpan.Zero);
                    }
                    MaMatrix mat = new MaMatrix();
                    mat.FromDataPacket(icadp);
                    // Any column whose largest absolute value is above 1e30 is reset with
                    // SetColumnValue, so such values don't reach the ICA.
                    for (int i = 0; i < mat.Columns; i++)
                    {
                        if(mat.MaxAbs(i) > 1e+30)
                        {
                            mat.SetColumnValue(0, i);
                        }
                    }
                    MaMatrix winv = new MaMatrix();
                    // ICA fills winv, which then serves both to unmix the packet and to mix it
                    // back once components have been cleaned.
                    ICAHelper.ICA(mat, winv, icadp.BaseSamplingRate, 80, 10);
                    mp = new MatrixPacket(winv);
                }

                bool processed = false;
                // dpmat holds one series per component, in place of the FENVEZA and EKG channels.
                var dpmat = _l.DataPacketUnsafe.Unmix(dp, mp.Matrix, SeriesDescriptions.FENVEZA, SeriesDescriptions.EKG);
                // Classification and removal happen only when removal is on; with sources alone,
                // dpmat is used only to expose the components.
                if (_info != null && _info.On)
                {
                    // The classifier sees a clone, padded like the ICA input on the first packet.
                    // Cleaning is applied to dpmat at the same index, since cleaned was cloned
                    // from dpmat and keeps its series order.
                    var cleaned = dpmat.Clone() as DataPacket;
                    if (_packetsProcessed == 0 && cleaned.Duration > TimeSpan.FromSeconds(2))
                    {
                        cleaned.Pad(TimeSpan.FromSeconds(-2), TimeSpan.Zero);
                    }
                    ClassifyHelper ch = new ClassifyHelper(_model);
                    int processedSerieIndex = 0;
                    for (int index = 0; index < cleaned.Count; index++)
                    {
                        if (cleaned[index].SeriesDescriptionId == SeriesDescriptions.FENVEZA ||
                            cleaned[index].SeriesDescriptionId == SeriesDescriptions.EKG
                            )
                        {
                            double cat = ch.Classify(cleaned[index], false);
                            // The model score is rounded to the nearest class: 1.4 gives (int)1.9
                            // = 1 and 1.6 gives (int)2.1 = 2. A score of -0.7 gives (int)-0.2 = 0,
                            // because the cast truncates toward zero.
                            ArtifactClasses ac = (ArtifactClasses)(int)(cat + 0.5);
                            // When 50 Hz removal is on, a strong 50/60 Hz line overrides the
                            // classifier's answer.
                            if (_info.RemoveHz50 && _Is50Hz(cleaned[index]))
                            {
                                ac = ArtifactClasses.Hz50;
                            }
                            // Transient cleaning runs on each component whatever its class, and
                            // before class-based removal. The |= keeps processed true once any
                            // step has changed a component.
                            if (_info.RemoveTransient)
                            {
                                processed |= _ProcessTransient(dpmat[index]);
                            }
                            switch (ac)
                            {
                                case ArtifactClasses.LeadMovement:
                                    if (_info.RemoveSlowWave)
                                    {
                                        _ProcessEye(dpmat[index]);
                                        processed = true;
                                    }
                                    break;
                                // ECG and 50 Hz components are removed outright by zeroing their
                                // samples in dpmat.
                                case ArtifactClasses.ECG:
                                    if (_info.RemoveECG)
                                    {
                                        _ProcessSerie(dpmat[index]);
                                        processed = true;
                                    }
                                    break;
                                case ArtifactClasses.Hz50:
                                    if (_info.RemoveHz50)
                                    {
                                        _ProcessSerie(dpmat[index]);
                                        processed = true;
                                    }
                                    break;
                            }
                            processedSerieIndex++;
                        }
                    }
                }
                DataPacket dataPackOut = null;
                // When no component changed, the input is cloned rather than remixed, so the
                // output matches the input exactly instead of passing through unmix and mix.
                if (!processed)
                {
                    dataPackOut = packetIn.Clone() as DataPacket;
                    packetsOut = new IPacket[] { dataPackOut };
                }
                else
                {
                    // Mix rebuilds the FENVEZA and EKG series from the edited components, using
                    // the same matrix that unmixed them.
                    dataPackOut = _l.DataPacketUnsafe.Mix(dpmat, mp.Matrix, SeriesDescriptions.FENVEZA, SeriesDescriptions.EKG);
                    packetsOut = new IPacket[] { dataPackOut };
                }
                // Source components are taken from dpmat after cleaning, so a component that was
                // zeroed or cleaned is appended in that state.
                if (_sources != null && _sources.Count > 0)
                {
                    int count = 0;
                    for (int index = 0; index < dpmat.Count; index++)
                    {
                        if (dpmat[index].SeriesDescriptionId == SeriesDescriptions.FENVEZA ||
                            dpmat[index].SeriesDescriptionId == SeriesDescriptions.EKG
                            )
                        {
                            // Components are named Source1, Source2 and onward in order among the
                            // FENVEZA and EKG series. Montage trace names must use these names for
                            // Find to match.
                            dpmat[index].Name = "Source" + (count + 1).ToString();
                            count += 1;
                        }
                    }
                    // Traces whose name matches no component are skipped; with three components,
                    // for example, a trace named Source4 adds nothing.
                    foreach (var src in _sources)
                    {
                        DataSerie ds = dpmat.Find(src.ActiveName) as DataSerie;
                        if (ds != null)
                        {
                            dataPackOut.Add(ds);
                        }
                    }
                }
                // These lines run only after a pass without an exception. On failure the counter
                // stays as it was, so after a failed first packet the next one is still treated as
                // the first.
                _lastTimeStamp = (packetIn as DataPacket).Timestamp;
                _lastMatrixPacket = mp;
                _packetsProcessed++;
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged here and rethrown to the caller.
                _logger.Error(ex);
                throw;
            }
        }

        private void _ProcessSerie(DataSerie serie, double lower, double upper)
        {
            FilterSingleChannel fsc = new FilterSingleChannel();
            DataSerie cloned = new DataSerie();
            cloned.Alloc(serie.Count);
            if (lower > 0 && upper < lower)
            {
                fsc.Filter = new Filter(FilterTypes.BandPass, lower, upper);
            }
            else if (upper > 0 && lower <= 0)
            {
                fsc.Filter = new Filter(FilterTypes.LowPass, lower, upper);
            }
            else
            {
                fsc.Filter = new Filter(FilterTypes.HighPass, lower, upper);
            }
            fsc.FilterSerie(serie, cloned);
            serie.Set(cloned.Samples);
        }

        private void _ProcessSerie(DataSerie serie)
        {
            // All samples of the component are set to zero, so it contributes nothing when the
            // components are mixed back.
            serie.Samples.Zero();
        }

        /// <summary>
        /// Returns true only when the cleaner hands back a different array. Getting the same array
        /// instance back is taken to mean nothing changed, and the samples are left alone.
        /// </summary>
        private bool _ProcessTransient(DataSerie serie)
        {
            using (ArtifactCleaner ac = new ArtifactCleaner())
            {
                double[] p = ac.ProcessTransient(serie.Samples, serie.SamplingRate);
                if (p == serie.Samples)
                {
                    return false;
                }
                else
                {
                    serie.Set(p);
                }
            }
            return true;
        }

        private void _ProcessEye(DataSerie serie)
        {
            using (ArtifactCleaner ac = new ArtifactCleaner())
            {
                // Lead-movement cleaning always replaces the samples with the cleaner's result.
                double[] p = ac.ProcessLeadMovements(serie.Samples, serie.SamplingRate);
                serie.Set(p);
            }
        }

        private void _ProcessSerie2(DataSerie serie, int details)
        {
            using (ArtifactCleaner ac = new ArtifactCleaner())
            {
            }
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        public override void Reset()
        {
            // Only the counter is cleared, so the next packet is again handled as the first; the
            // info, model and sources stay as they were.
            _packetsProcessed = 0;
        }

        protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
        {
            if (e.InfoType == InfoTypes.RemoveArtifactInfo)
            {
                // The info is cloned on arrival, and the model is read from the clone.
                _info = (e.Info as RemoveArtifactsInfo).Clone() as RemoveArtifactsInfo;
                _model = _info.Model as Model;
            }
            else if (e.InfoType == InfoTypes.LabelInfo)
            {
                // The handler is detached from the previous collection before it is attached to
                // the new one. The old collection then no longer triggers rebuilds, and a repeated
                // info event doesn't subscribe twice.
                if (_labelCollection != null)
                {
                    _labelCollection.LabelsChanged -= _LabelsChanged;
                }
                _labelCollection = e.Info as LabelCollection;
                _labelCollection.LabelsChanged += _LabelsChanged;
                if(_montage != null)
                {
                    _ExtractSourceTraces();
                }
            }
            // A montage event rebuilds the sources only when labels are already known; otherwise
            // the LabelInfo branch does it once labels arrive.
            if(e.InfoType == InfoTypes.MontageInfo)
            {
                _montage = e.Info as Montage;
                if (_labelCollection != null)
                {
                    _ExtractSourceTraces();
                }
            }
        }

        public IDataAccess DataAccess { private get; set; }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // With disposing true, the label handler is detached and the source list is
                // cleared. The finally block nulls the info, data access, sources and labels even
                // if base.Dispose throws.
                if (disposing)
                {
                    if(_labelCollection != null)
                    {
                        _labelCollection.LabelsChanged -= _LabelsChanged;
                    }
                    if (_sources != null)
                    {
                        _sources.Clear();
                    }
                }
                base.Dispose(disposing);
            }
            catch
            {
            }
            finally
            {
                _info = null;
                DataAccess = null;
                _sources = null;
                _labelCollection = null;
            }
        }

        /// <summary>
        /// Flags a component as mains interference when the larger of the 48–52 Hz and 58–62 Hz
        /// band powers exceeds half the 1–30 Hz band power. The power spectrum is Hann-windowed and
        /// mean-detrended at 1 Hz resolution. Example: a 1–30 Hz power of 10 and a 48–52 Hz power
        /// of 6 give 0.6, so the result is true. The bands don't overlap, so the ratio can go above
        /// 1.
        /// </summary>
        private bool _Is50Hz(DataSerie serie)
        {
            // Missing or empty samples count as not 50 Hz.
            if(serie.Samples == null || serie.Samples.Length == 0)
            {
                return false;
            }
            var fft = new Fft64f()
            {
                DetrendType = Detrend.Mean,
                Overlap = 0,
                Window = WindowType.Hann
            };
            const double _freqRes = 1.0;
            var N = fft.BlockLength(serie.SamplingRate, _freqRes);
            var bins = fft.BinCount(N);
            var spec = new double[bins];
            fft.PowerSpectrum(serie.Samples, spec, N, serie.Count);
            fft.Dispose();
            var f = fft.GetBinResolution(serie.SamplingRate, _freqRes);
            var spectrum = new Spectrum(spec, bins, f);
            var bp_all = spectrum.BandPower(1.0, 30.0);
            var bp50_60 = Math.Max(spectrum.BandPower(48, 52), spectrum.BandPower(58, 62));
            // With zero 1–30 Hz power, the division gives infinity (true) if there is any 50/60 Hz
            // power, and NaN (false) if there is none.
            return (bp50_60 / bp_all) > 0.5;
        }

        private void _LabelsChanged(object sender, EventArgs e)
        {
            // Label changes only matter once a montage exists.
            if(_montage != null)
            {
                _ExtractSourceTraces();
            }
        }

        private void _ExtractSourceTraces()
        {
            // The list is rebuilt from scratch, keeping only traces whose label marks them as an
            // FENVEZA source.
            _sources = new List<MontageTrace>();
            // The montage's trace order is kept, and it sets the order in which source components
            // are appended to the output.
            foreach(var trace in _montage.Traces)
            {
                var lbl = _labelCollection.GetLabel(trace.ActiveName);
                if(lbl != null && lbl.SeriesDescriptionId == SeriesDescriptions.FENVEZASource)
                {
                    _sources.Add(trace);
                }
            }
        }
    }

}
