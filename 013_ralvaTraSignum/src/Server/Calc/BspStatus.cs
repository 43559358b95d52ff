using ralvaTra.Signum.Data.TransformationParams;
using ralvaTra.Signum.Server.Processors;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.Server.Calc
{
    /// <summary>
    /// This class is basically a replica of the EMZ_BSP.m matlab function for burst supression 
    /// detection. It detects Artifacts, Bursts and Supression using 4 parameters:
    /// Thr_Mean, Thr_Artifact, Thr_Burst, Thr_Suppr.
    /// 
    /// Furthermore 3 background checks detects whether the signal is supression using the background state.
    /// 
    /// This method aims to detect whether the segment sample is concidered as a Burst sample or Supressed sample.
    /// </summary>
    public class BSPStatus
    {
        // State types that signifies what state a sample can be labelled as
        public enum Status
        { Artifact, Suppression, Burst }

        // EMZ_BSP.m feature rate - always 250 (Hz)
        private double _samplingRate;

        //Mean threshold - 50 Default
        readonly double THR_MEAN;
        //Artifact threshold - 30 default
        readonly double THR_ARTIFACT;
        //Burst threshold 600 default
        readonly double THR_BURST;
        // Supression threshold 10 default
        readonly double THR_SUPPR;
        //Window length 300 default
        readonly double WINDOWLENGTH;
        //Minimum supression length default 3.5
        readonly double MINSUPPR_LENGTH;

        // total supression status length
        uint _totalSuppressionSamples;

        // total bursts
        uint _bursts;

        /// <summary>
        /// Length of the current run of suppression samples, and the length of the last completed
        /// run, in samples.
        /// </summary>
        uint _suppressionStatusLength;
        uint _lastSuppressionStatusLength;

        Status _lastStatus;

        /// <summary>
        /// Sliding window holding the statuses of the last WINDOWLENGTH * _samplingRate samples.
        /// The ratios below are computed over this window.
        /// </summary>
        Queue<Status> _statusQue;

        /// <summary>
        /// Use to determine last samples status
        /// </summary>
        private Status _currentStatus;

        private uint _burstLength;
        private uint _suppresionLength;
        private uint _artifactLength;

        /// <summary>
        /// Default constructor of BSPStatus
        /// </summary>
        /// <param name="samlingRate">Underlying samplingrate (FENVEZA specific), always 250 (Hz)</param>
        public BSPStatus(double samlingRate, BurstSuppressionParameters param)
        {
            THR_MEAN = param.Thr_Mean;
            THR_ARTIFACT = param.Thr_Artifact;
            THR_BURST = param.Thr_Burst;
            THR_SUPPR = param.Thr_Suppr;
            WINDOWLENGTH = param.WindowLength;
            MINSUPPR_LENGTH = param.Min_SupprLength;

            _samplingRate = samlingRate;

            _statusQue = new Queue<Status>();
        }

        /// <summary>
        /// The number of suppression episodes started in the window, per minute of window. For
        /// example, 15000 samples at 250 Hz is 1 minute. With an empty queue the result is NaN.
        /// </summary>
        public double BurstPrMinute
        {
            get
            {
                double m = ((double)_statusQue.Count / _samplingRate) / 60; // Segment interval in minutes
                return ((double)_bursts) / m;
            }
        }
        public double BurstSuppressionRatio
        {
            get
            {
                // The percentage of samples in the window marked as suppression. It is NaN before
                // the first sample.
                return (100d * _totalSuppressionSamples) / this._statusQue.Count;
            }
        }

        public double InterBurstInterval
        {
            get
            {
                // The last completed suppression run, in seconds. For example, 875 samples at 250
                // Hz is 3.5 s.
                return (double)this._lastSuppressionStatusLength / this._samplingRate;
            }

        }


        public Status AddSample(double average, double bsNLEO, double artifactNLEO)
        {
            Status curStatus = _SetStatus(average, bsNLEO, artifactNLEO);

            if (curStatus == Status.Suppression)
            {
                _totalSuppressionSamples++;
                _suppressionStatusLength++;
                // _bursts counts the starts of suppression runs, not bursts; the counter goes up
                // on entry into suppression.
                if (this._statusQue.Count == 0 || _lastStatus != Status.Suppression)
                    _bursts++;
            }
            else
            {

                if (_lastStatus == Status.Suppression)
                {
                    _lastSuppressionStatusLength = _suppressionStatusLength;
                    _suppressionStatusLength = 0;
                }
                else
                    _suppressionStatusLength = 0;
            }


            this._statusQue.Enqueue(curStatus);
            // Once the window is full, each new sample drops the oldest. If the dropped sample was
            // suppression and the new head is not, a whole run has left the window, so its count
            // is removed too.
            if (this._statusQue.Count > WINDOWLENGTH * _samplingRate)
                if (_statusQue.Dequeue() == Status.Suppression)
                {
                    _totalSuppressionSamples--;
                    if (this._statusQue.First() != Status.Suppression)
                        _bursts--;
                }
            this._lastStatus = curStatus;

            return curStatus;
        }

        /// <summary>
        /// Classifies with hysteresis. A state changes only after its condition holds long enough:
        /// 1 s of samples normally, or 2 s when leaving Burst for Artifact or leaving Artifact for
        /// Burst. Suppression needs MINSUPPR_LENGTH seconds and a low bsNLEO. Until then the
        /// previous status is returned.
        /// </summary>
        private Status _SetStatus(double average, double bsNLEO, double artifactNLEO)
        {
            // A high mean or a zero NLEO is an immediate artifact, with no dwell time.
            if (average >= THR_MEAN || bsNLEO == 0)                      // If input is an artifact.
            {
                _burstLength = 0;
                _suppresionLength = 0;
                _artifactLength++;
                _currentStatus = Status.Artifact;
            }
            else if (artifactNLEO >= THR_ARTIFACT && bsNLEO < THR_BURST)
            {
                _burstLength = 0;
                _artifactLength++;
                _suppresionLength++;
                if (_artifactLength >= _samplingRate && _currentStatus != Status.Burst) // Last artifact was more than one second ago 
                {
                    _currentStatus = Status.Artifact;
                    _suppresionLength = 0;
                }
                else if (_artifactLength >= 2 * _samplingRate && _currentStatus == Status.Burst) // Last artifact was more than two seconds ago 
                {
                    _currentStatus = Status.Artifact;
                    _suppresionLength = 0;
                }
                else if (_suppresionLength >= MINSUPPR_LENGTH * _samplingRate && _currentStatus != Status.Artifact)
                {
                    if (bsNLEO < THR_SUPPR)
                        _currentStatus = Status.Suppression;
                }
                else if (_suppresionLength >= MINSUPPR_LENGTH * _samplingRate && _currentStatus == Status.Artifact && bsNLEO < THR_SUPPR)
                {
                    _currentStatus = Status.Suppression;
                }
            }
            else if (artifactNLEO >= THR_ARTIFACT) // If input is Artifact
            {
                _suppresionLength = 0;
                _artifactLength++;
                _burstLength++;
                if (_artifactLength >= _samplingRate && _currentStatus != Status.Burst) // Last artifact was more than one second ago 
                {
                    _currentStatus = Status.Artifact;
                    _burstLength = 0;
                }
                else if (_artifactLength >= 2 * _samplingRate && _currentStatus == Status.Burst) // Last artifact was more than two seconds ago 
                {
                    _currentStatus = Status.Artifact;
                    _burstLength = 0;
                }
                else if (_burstLength >= _samplingRate && _currentStatus != Status.Artifact)
                {
                    _currentStatus = Status.Burst;
                }
                else if (_burstLength >= 2 * _samplingRate && _currentStatus == Status.Artifact)
                {
                    _currentStatus = Status.Burst;
                }
            }
            else if (bsNLEO >= THR_BURST) // If Input is a Burst.
            {
                _artifactLength = 0;
                _suppresionLength = 0;
                _burstLength++;
                if (_burstLength >= _samplingRate && _currentStatus != Status.Artifact)
                {
                    _currentStatus = Status.Burst;
                }
                else if (_burstLength >= 2 * _samplingRate && _currentStatus == Status.Artifact)
                {
                    _currentStatus = Status.Burst;
                }
            }
            else // Input is sample or Suppression 
            {
                _artifactLength = 0;
                _burstLength = 0;
                _suppresionLength++;
                if (_suppresionLength >= MINSUPPR_LENGTH * _samplingRate && _currentStatus != Status.Artifact)
                {
                    if (bsNLEO < THR_SUPPR)
                        _currentStatus = Status.Suppression;
                }
                else if (_suppresionLength >= MINSUPPR_LENGTH * _samplingRate && _currentStatus == Status.Artifact && bsNLEO < THR_SUPPR)
                {
                    _currentStatus = Status.Suppression;
                }
            }

            return _currentStatus;
        }

        /// <summary>
        /// Getter of the current (last) status of the current sample.
        /// </summary>
        public Status CurrentStatus { get { return _currentStatus; } }
    }
}
