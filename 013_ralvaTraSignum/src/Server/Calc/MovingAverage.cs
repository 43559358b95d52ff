/*
 * Keeps a running mean over the last _length values, using a queue together with a running sum so
 * that each Add takes constant time.
 */
using System.Collections.Generic;

namespace ralvaTra.Signum.Server.Calc
{
    #region MovingAverageClass
    public class MovingAverage
    {
        int _length;
        double _sum;
        Queue<double> _que = new Queue<double>();

        #region public methods

        public MovingAverage(int length)
        {
            _length = length;
            _sum = 0;
        }
        #endregion

        #region public properties
        public int Length
        {
            get
            {
                // This is the current fill of the window, not the window size given to the
                // constructor.
                return _que.Count;
            }
        }

        public void Reset()
        {
            _que.Clear();
            _sum = 0;
        }


        public bool Ready
        {
            get
            {
                return _que.Count == _length;
            }
        }

        public static implicit operator double(MovingAverage ma)
        {
            return ma.Value;
        }

        public double Value
        {
            get
            {
                // Before any Add the count is zero, so this computes 0/0, which for doubles is
                // NaN.
                return _sum / _que.Count;
            }
        }

        public double Add(double value)
        {
            _que.Enqueue(value);
            _sum += value;
            // Once the queue holds more than _length values, the oldest is removed and subtracted.
            // With length 4 and inputs 1 to 5, the sum goes 10 → 15 → 14, giving a mean of 3.5.
            if (_que.Count > _length)
            {
                double p = _que.Dequeue();
                _sum -= p;
            }
            return _sum / _que.Count;
        }

        #endregion

        #region public methods
        public void Dispose()
        {
            _que = null;
        }
        #endregion

    }
    #endregion
}
