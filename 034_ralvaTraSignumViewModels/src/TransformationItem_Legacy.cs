/*
 * A legacy transformation item that fills one FloatSerie per time segment by reading the data
 * supplier chunk by chunk on a worker loop, and that offers maximum power and frequency resolution
 * choices. _ThreadLoop resets _transformationData and walks each segment from its start in chunks
 * of at most three hours. It appends each chunk's samples to that segment's series under a lock
 * and raises notifications, and while the exam is recording it keeps polling the last segment.
 * Changing FrequencyResolution regenerates through the data supplier, whereas MaximumPower only
 * records its value; failures are logged or sent to State.Error.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using ralvaTra.Signum.ViewModels.ColorMap;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    public class TransformationItem_Legacy : TransformationItem
    {
        #region Construction

        public TransformationItem_Legacy(SignumStateManager state, ralvaTra.Patient.ViewModels.PatientStateManager proxy) : base(state, proxy)
        {
            IsLegacy = true;
            var maximumPowers = new[] { 5.0, 10, 30, 60, 120, 500, 1000, 10000 };
            _MaximumPower = new ValuesWithUnit(maximumPowers, "µV^2", 0, "MaximumPowers", "MaximumPower");
            double[] frequencyResolutions = { 0.25, 0.5, 1, 2 };
            _FrequencyResolution = new ValuesWithUnit(frequencyResolutions, "Hz", 2, "FrequencyResolutions", "FrequencyResolution");
            // Select is called with values here, as the setters do, so the defaults 1 and 60 must
            // be entries of the lists built above.
            this._FrequencyResolution.Select(1);
            this._MaximumPower.Select(60);
        } 

        #endregion

        #region Fields

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TransformationItem_Legacy));

        private ValuesWithUnit _MaximumPower;

        private ValuesWithUnit _FrequencyResolution; 

        #endregion

        #region Public

        protected override void _ThreadLoop()
        {
            try
            {
                // Cleared at the start of each run; the loop returns as soon as it sees the flag
                // set.
                _stopThread = false;

                lock (_transformationData)
                    _transformationData = new Dictionary<int, List<FloatSerie>>();

                // Listeners get true before reading starts and again after the last segment; the
                // per-chunk notifications pass false.
                _SendDataChanged(true);

                var segments = State.Segments;
                DateTime progress;
                if (segments.Count > 0)
                    progress = segments.ExamStartTime;
                var interval = TimeSpan.FromSeconds(10800.0);

                    for (int index = 0; index < segments.Count; ++index)
                    {
                        var fSerie = new FloatSerie();
                        lock (_transformationData)
                        {
                            if (!_transformationData.ContainsKey(index))
                                _transformationData[index] = new List<FloatSerie>();
                            _transformationData[index].Add(fSerie);
                        }

                        progress = segments.GetStartTime(index);

                        // Continues while progress is valid and before the segment end. For the
                        // last segment of an exam that is still recording, it continues past the
                        // end, polling for new data until _stopThread is set.
                        while ((progress < segments.GetEndTime(index) && progress != DateTime.MinValue) || (State.CurrentExam.WorkflowStateId == ralvaTra.Patient.Data.FixedWorkflowStates.Recording && index == segments.Count - 1))
                        {
                            if (this._stopThread)
                                return;
                            var _segmentEnd = segments.GetEndTime(index);
                            // The chunk length is the smaller of what remains in the segment and
                            // three hours, so with 40 minutes left it is 40 minutes.
                            var shortestinterval = Tools.Min(_segmentEnd - progress, interval);
                            bool addendMissing = shortestinterval.TotalSeconds < this._overview.Transformation.BlockSize && progress + shortestinterval == segments.ExamEndTime && State.CurrentExam.WorkflowStateId == ralvaTra.Patient.Data.FixedWorkflowStates.Recording;
                            // A chunk shorter than the transformation block size that, during
                            // recording, ends exactly at the current exam end is not read yet.
                            // Instead the loop waits 3 s, refreshes the segments and retries from
                            // the same progress. For example, with a block size of 4 s and 2 s
                            // left up to the exam end, nothing is read.
                            if ((shortestinterval.TotalSeconds < this._overview.Transformation.BlockSize && progress + shortestinterval != _segmentEnd) | addendMissing)
                            {
                                Thread.Sleep(3000); // there is no data in disk yet, wait a moment
                                segments = State.Segments;
                                continue;
                            }

                            if (this._dataSupplier == null)
                                return;

                            var data = this._dataSupplier.Read(progress, shortestinterval);
                            // Empty results do not advance progress; the same interval is retried
                            // after 2 s.
                            if (data == null || data.Length == 0)
                                Thread.Sleep(2000);
                            else
                            {
                                var fdp = data[0] as FloatDataPacket;
                                if (fdp == null || fdp.Items.Count == 0)
                                    Thread.Sleep(2000);
                                else
                                {
                                    FloatSerie first = fdp.Items[0];

                                    // Uses the duration actually returned, so progress below
                                    // advances by what was read rather than by what was asked for.
                                    shortestinterval = first.Duration;
                                    lock (_transformationData)
                                    {
                                        // FirstX and SamplingRate are overwritten with each
                                        // chunk's values while the samples are appended, so the
                                        // series carries the latest chunk's metadata.
                                        fSerie.FirstX = fdp.Items[0].FirstX;
                                        fSerie.SamplingRate = fdp.Items[0].SamplingRate;
                                        fSerie.Add(first.Samples);
                                    }
                                    _SendPropertyChanged("TransformationData");
                                    _SendDataChanged(false);

                                    var step = segments.Step(progress, shortestinterval);
                                    // A MinValue step advances progress by the duration just read,
                                    // so the same interval is not read again on the next pass.
                                    if (step != DateTime.MinValue)
                                        progress = step;
                                    else
                                        progress = progress + shortestinterval;
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                    }

                    _SendDataChanged(true);
                    _SendPropertyChanged("TransformationData"); // Refresh the control binding
            }
            catch (ThreadAbortException tae)
            {
                // An aborted thread is logged at debug level only and is not reported as an error.
                _logger.Debug("Aborted Transformation", tae);
            }
            catch (Exception ex)
            {
                // Other failures end the run and are reported through the shared state.
                _logger.Error("failed to do transformation", ex);
                this.State.Error = ex;
            }
        }

        /// <summary>
        /// Builds a new palette from the Jet color map resource on every read; a failure sets
        /// State.Error and returns null.
        /// </summary>
        public BitmapPalette BitmapPalette
        {
            get
            {
                try
                {
                    return new BitmapPalette(ColormapFile.GetFromResource("ColorMap.Jet.txt").ColorPalette);
                }
                catch (Exception e)
                {
                    this.State.Error = e;
                    return null;
                }
            }
        }

        public ValueWithUnit[] MaximumPowers { get { return _MaximumPower.Items; } }

        public ValueWithUnit MaximumPower
        {
            get { return _MaximumPower.SelectedValue; }
            set
            {
                try
                {
                    // Only selects the value and stores it in the overview's extra parameters,
                    // with no regeneration afterwards. Errors, such as those from a null value, go
                    // to State.Error.
                    this._MaximumPower.Select(value.Value);
                    this._overview.ExtraParameters["MaximumPower"] = value.Value;
                    _SendPropertyChanged();
                }
                catch (Exception e)
                {
                    this.State.Error = e;
                }
            }
        }
        public ValueWithUnit[] FrequencyResolutions { get { return _FrequencyResolution.Items; } }


        public ValueWithUnit FrequencyResolution
        {
            get
            {
                return this._FrequencyResolution.SelectedValue;
            }
            set
            {
                // The order matters: the overview gets the new resolution, the updated overview is
                // handed to the data supplier, and only then is the transformation regenerated. A
                // null supplier throws into the catch.
                try
                {
                    this._FrequencyResolution.Select(value.Value);
                    this._overview.Transformation.FrequencyResolution = value.Value;
                    this._dataSupplier.InfoManager.SetInfo(this._overview);
                    this._ReGenerate();
                    this._SendPropertyChanged();
                }
                catch (Exception e)
                {
                    this.State.Error = e;
                }
            }
        } 
        #endregion
    }
}
