/*
 * Keeps the mean of the last length values added, using a queue and a running sum so that each Add
 * takes constant time. Ready reports a full window.
 */
using System.Collections.Generic;

namespace ralvaTra.Signum.FileFormats.EDF.Trackit
{
    public class MovingAverage
    {
        int _length;
        double _sum;
        Queue<double> _que = new Queue<double>();

        public MovingAverage( int length )
        {
            _length = length;
            _sum = 0;
        }

        public int Length
        {
            get
            {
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
                // With nothing added this is 0 / 0, which is NaN for a double.
                return _sum / _que.Count;
            }
        }

        public double Add( double value )
        {
            _que.Enqueue( value );
            _sum += value;

            // With length 3, adding 1, 2 and 3 returns 2; adding 6 then drops the 1, leaving 11 /
            // 3 ≈ 3.67.
            if( _que.Count > _length )
            {
                var old = _que.Dequeue();
                _sum -= old;
            }

            return _sum / _que.Count;
        }
    }
}
