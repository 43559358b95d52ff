/*
 * Classifies signal data with a trained model, where an SVM is the only type handled.
 * Classify(DataSerie) scans one series window by window until the SVM returns a positive value.
 * Classify(DateTime, TimeSpan) reads the recording in regions of up to 60 seconds through a
 * DataSupplier opened on the data source. It predicts on block-sized windows of each packet's
 * FENVEZA series and opens or extends seizure EventMarkers. The feature calculator is created on
 * the first Classify call and reused. DetectedEvents, Progress and Error expose the run's results
 * and state to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.Logics;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Signum.MachineLearning.FeatureCalculators;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Server
{
    /// <summary>
    /// The ClassifyHelper class is used for classifying data with a trained SVM model
    /// </summary>
    public class ClassifyHelper : IDataBlockClassifier
    {
        /// <summary>
        /// Supplies block size, model type, source type, filter band and the SVM data used in every
        /// prediction.
        /// </summary>
        private Model _model;
        /// <summary>
        /// The region loop checks this before and after each region and returns as soon as it is
        /// null.
        /// </summary>
        private IDataAccess2 _data = null;
        private IConfigCache _cache;
        private IFeatureCalculator _calculator;
        private List<EventMarker> _detectedEvents;
        /// <summary>
        /// Volatile so that a thread polling Progress sees the percentage written by the
        /// classifying thread.
        /// </summary>
        private volatile int _progress;
        private string _error;
        private SVMHelper _svmHelper;

        /// <summary>
        /// The progress of the operation
        /// </summary>
        public virtual int Progress { 
            get { return _progress; } 
            set { _progress = value; } 
        }
        /// <summary>
        /// Set the Classify source
        /// </summary>
        public ralvaTra.Signum.Data.IDataAccess2 Source
        {
            set
            {
                _data = value;
            }
        }

        public Guid LicensedOperationId
        {
            get { return Guid.Empty; }
        }

        public string ClassifierName
        {
            get
            {
                return "SVM classifier";
            }
        }

        /// <summary>
        /// Constructor for the ClassifyHelper
        /// </summary>
        /// <param name="dataAccess">The source</param>
        /// <param name="cache">The cache</param>
        /// <param name="model">The extracted data model</param>
        public ClassifyHelper(IDataAccess2 dataAccess, IConfigCache cache, Model model)
        {
            _data = dataAccess;
            _cache = cache;
            _model = model;
            _calculator = null;
            _detectedEvents = new List<EventMarker>();
            // The SVMHelper is built only when the model id is not PersystSpikeAndSeizureTask;
            // otherwise _svmHelper stays null. ExtraData is cast with as, so a value that is not
            // an SVMModel is passed on as null.
            if (model.ModelId != FixedTaskTypes.PersystSpikeAndSeizureTask)
                _svmHelper = new SVMHelper(model.ExtraData as SVMModel);
        }
        /// <summary>
        /// Leaves _data and _cache unset, so Source must be assigned before the region overload of
        /// Classify opens its supplier.
        /// </summary>
        public ClassifyHelper(Model model)
        {
            _model = model;
            _calculator = null;
            _detectedEvents = new List<EventMarker>();
            if (model.ModelId != FixedTaskTypes.PersystSpikeAndSeizureTask)
                _svmHelper = new SVMHelper(model.ExtraData as SVMModel);
        }

        /// <summary>
        /// Returns 0 for a null or empty series; otherwise returns the first positive prediction,
        /// or the last one made if none is positive.
        /// </summary>
        public double Classify(DataSerie serie, bool useblocksize = true)
        {
            double result = 0;

            if (serie.Samples == null || serie.Samples.Length == 0)
                return result;

            if (_calculator == null)
                _calculator = Helper.GetFeatureCalculator(_model.Problem.FeatureCalculator);

            if (_model.ModelTypeId == MachineLearningModelTypes.SVM)
            {
                double start = 0;

                int blocksz = _model.BlockSize;

                // The window becomes the whole series length in seconds, truncated, with a minimum
                // of 1; for example, 2600 samples at 256 Hz give 10 s.
                if (!useblocksize)
                    blocksz = Math.Max(1, (int)(serie.Samples.Length / (double)serie.SamplingRate));

                // Because overlap is 0, each step advances by a full block, so windows never
                // overlap.
                int overlap = 0;

                //Take the first x seconds
                do
                {
                    double[] samples = (double[])serie.GetSamples(TimeSpan.FromSeconds(start), TimeSpan.FromSeconds(blocksz));

                    start = start + blocksz - blocksz*overlap;
                    
                    // The window is fetched before this bound check, but it is never predicted
                    // once its start has passed the end. For a 10 s series with a 4 s block,
                    // windows 0–4 and 4–8 are predicted; for 8–12 the start moves to 12, which is
                    // past 10, so the loop stops.
                    if (start > serie.Count / (double)serie.SamplingRate)
                    {
                        break;
                    }

                    result = _svmHelper.Predict(samples, serie.SamplingRate, _calculator);
                } while (!(result > 0));

                return result;
            }
            else
                throw new NotImplementedException("Unknown Model Type!");
        }

        /// <summary>
        /// The lock only covers returning the reference: callers get the same list object that
        /// Classify clears and appends to, not a copy.
        /// </summary>
        public List<EventMarker> DetectedEvents
        {
            get
            {
                lock (_detectedEvents)
                {
                    return _detectedEvents;
                }
            }
        }

        /// <summary>
        /// Fills DetectedEvents for the span of recSecs from start. On failure it stores the
        /// message in Error and rethrows.
        /// </summary>
        public void Classify(DateTime start, TimeSpan recSecs)
        {
            DataSupplier classifySupplier = null;
            try
            {
                lock (_detectedEvents)
                {
                    // Clears results from any earlier run, so the list reflects only this call.
                    _detectedEvents.Clear();
                }

                if (_calculator == null)
                    _calculator = Helper.GetFeatureCalculator(_model.Problem.FeatureCalculator);

                classifySupplier = _GetClassifySupplier(_calculator);

                // Regions are 60 s, and the last one is shorter; 150 s of recording is read as 60
                // + 60 + 30 s.
                int blockSize = 60;
                TimeSpan tBlockSize = TimeSpan.FromSeconds(blockSize);
                TimeSpan tProcessedSeconds = TimeSpan.Zero;
                // Kept across packets and regions, so positive windows in a later packet or region
                // can extend an event opened earlier.
                EventMarker event_ = null;
                DateTime regionStart = start;

                //Process Next Seconds
                while (tProcessedSeconds < recSecs)
                {
                    if (_data == null)
                        return;

                    TimeSpan tElapsed = (recSecs - tProcessedSeconds);

                    TimeSpan blockElapsed = TimeSpan.FromSeconds(Math.Min(tBlockSize.TotalSeconds, tElapsed.TotalSeconds));
                    DataPacket[] packets = classifySupplier.Read(regionStart, blockElapsed).OfType<DataPacket>().ToArray();
                    // Counted before the packets are processed, so Progress includes the region
                    // being handled.
                    tProcessedSeconds += blockElapsed;
                    foreach (DataPacket packet in packets)
                    {
                        double elsapedTime = 0;
                        // Each window is the model's block length and steps by a full block. The
                        // do-while always runs the first window, even when a packet is shorter
                        // than one block.
                        int szOverlap = _model.BlockSize;
                        int overlap = 0;
                        do
                        {
                            DateTime timestamp = packet.Timestamp + TimeSpan.FromSeconds(elsapedTime);

                            // Reset for each window; it counts the series in that window that
                            // predict positive.
                            int seriescount = 0;

                            // Packets whose FENVEZA series is not itself a DataPacket are skipped
                            // entirely after the first window.
                            if ((packet.GetSeries(SeriesDescriptions.FENVEZA)) is DataPacket)
                            {
                                foreach (DataSerie serie in (packet.GetSeries(SeriesDescriptions.FENVEZA)))
                                {
                                    double[] samples = (double[])serie.GetSamples(TimeSpan.FromSeconds(elsapedTime), TimeSpan.FromSeconds(szOverlap));

                                    if (samples.Length == 0)
                                        continue;

                                    if (_model.ModelTypeId == MachineLearningModelTypes.SVM)
                                    {
                                        double result = _svmHelper.Predict(samples, serie.SamplingRate, _calculator);

                                        if (result > 0)
                                        {
                                            seriescount++;

                                            // The third positive series marks the window as
                                            // seizure, and the break skips the remaining series
                                            // for that window.
                                            if (seriescount == 3)
                                            {
                                                // A new event starts when there is none yet or the
                                                // current one's EndTime is before this window's
                                                // timestamp; otherwise the current event grows by
                                                // one block length.
                                                if (event_ == null || event_.EndTime < timestamp)
                                                {
                                                    _logger.Debug("New Seziure Event opened");
                                                    event_ = new EventMarker(timestamp, TimeSpan.FromSeconds(szOverlap), EventTypes.Seizure, "System Detected");
                                                    lock (_detectedEvents)
                                                    {
                                                        _detectedEvents.Add(event_);
                                                    }
                                                }
                                                else
                                                {
                                                    _logger.Debug("Seziure Event Extended");
                                                    event_.Duration += TimeSpan.FromSeconds(szOverlap);
                                                }

                                                break;
                                            }
                                        }
                                    }
                                    else
                                        throw new NotImplementedException("Model Type not recognized!");

                                }
                            }
                            else
                                break;

                            // For a 60 s packet and a 4 s block, windows start at 0, 4, … 56,
                            // giving 15 windows; the next window would start at 60, and 60 + 4 >
                            // 60 ends the loop.
                            elsapedTime = elsapedTime + szOverlap - overlap*szOverlap;
                        } while (elsapedTime + szOverlap <= packet.Duration.TotalSeconds);
                    }

                    //Set next ConsiderSeconds to process
                    if (_data == null)
                        return;

                    // The next region start is obtained from _data.Segments.Step on the current
                    // start and the length just read, not by simple addition; the null check above
                    // guards this dereference.
                    regionStart = _data.Segments.Step(regionStart, blockElapsed);
                    // With 150 s in total, Progress goes 40, 80, 100 across the three regions.
                    Progress = (int)((tProcessedSeconds.TotalSeconds / recSecs.TotalSeconds) * 100);
                }
            }
            catch (Exception ex)
            {
                // throw; rethrows with the original stack, after the message has been kept in
                // Error.
                Error = ex.Message;
                _logger.Error(ex);
                throw;
            }
            finally
            {
                // The supplier is closed on normal completion, on the early returns and on an
                // exception.
                if (classifySupplier != null)
                    classifySupplier.Close();
                classifySupplier = null;
            }
        }

        /// <summary>
        /// Chooses the supplier type from the model's source type, opens it on _data, and then
        /// configures it. The configuration covers as-recorded info, segments, an all-channel
        /// control filtered by the model's low and high cut, and the calculator's training montage
        /// if it has one. The caller owns the returned supplier and must Close it.
        /// </summary>
        private DataSupplier _GetClassifySupplier(IFeatureCalculator calculator)
        {
            DataSupplier supplier = null;
            if (_model.SourceTypeId == SourceTypes.TimeSeries)
                supplier = new DataSupplier(DataSupplierTypes.SleepStagingDataSupplier, ContextTypes.MontageTypeId.ReviewMontage);
            else if (_model.SourceTypeId == SourceTypes.Sources)
                supplier = new DataSupplier(DataSupplierTypes.ICARawDataSupplier, ContextTypes.MontageTypeId.ReviewMontage);
            else
                throw new NotImplementedException("Unknown Source Type!");

            supplier.Open(_data);
            UseAsRecordedInfo useAsRec = new UseAsRecordedInfo(true, true, DateTime.MinValue);
            supplier.SetInfo(useAsRec);
            supplier.SetInfo(_data.Segments);

            AllChannelControl allChannels = FeatureCalculatorHelper.GetAllChannelControl(_model.Lowcut, _model.Highcut);
            supplier.SetInfo(allChannels);
            Montage trainingMontage = calculator.TrainingMontage;
            if (trainingMontage != null)
            {
                _logger.Debug("Setting the Clasify Montage");

                supplier.SetInfo(trainingMontage);
            }

            return supplier;
        }

        /// <summary>
        /// Holds the message of the last exception from region classification; it is set only
        /// inside this class.
        /// </summary>
        public string Error { 
            get 
            { 
                return _error; 
            }
            private set
            {
                _error = value;
            }
        }
        #region Members

        /// <summary>
        /// Logging.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(ClassifyHelper));
        #endregion
    }
}
