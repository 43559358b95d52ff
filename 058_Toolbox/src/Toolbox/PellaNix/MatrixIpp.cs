/*
 * Stores a dense matrix of doubles in one column-major array, so element (row, col) sits at col *
 * _rows + row. The indexer maps through _GetIndex, and _FromIndex inverts that mapping. Wrap takes
 * a copy of the caller's array rather than the array itself.
 */
using System;

namespace Toolbox.PellaNix
{
    public partial class MatrixIpp
    {
        private double[] _data;
        private int _cols;
        private int _rows;

        public MatrixIpp()
        {
            _data = new double[0];
        }

        public int Columns
        {
            get { return _cols; }
        }

        public int Rows
        {
            get { return _rows; }
        }

        public double this[int row, int column]
        {
            get { return _data[_GetIndex(row, column)]; }
            set { _data[_GetIndex(row, column)] = value; }
        }

        public double[] Data
        {
            get { return _data; }
        }

        public void AllocIdentity(int rows, int cols)
        {
            Alloc(rows, cols);
            int diagonal = ((rows >= cols) ? cols : rows);
            for (int i = 0; i < diagonal; i++)
            {
                // Stepping by _rows + 1 moves down one row and across one column at once; with 3
                // rows the ones land at indices 0, 4 and 8.
                _data[(_rows + 1) * i] = 1;
            }
        }

        public void Wrap(double[] data, int rows, int cols)
        {
            double[] copy = new double[data.Length];
            _data = copy;
            // The byte count is the length times 8, because each double takes 8 bytes.
            Buffer.BlockCopy(data, 0, copy, 0, (int)(copy.Length * 8L));
            _cols = cols;
            _rows = rows;
            System.Diagnostics.Debug.Assert(_data.Length >= rows * cols);
        }

        private int _GetIndex(int row, int col)
        {
            return (_rows * col) + row;
        }

        private void _FromIndex(int index, ref int row, ref int col)
        {
            // With 3 rows, index 7 gives column 2 and row 1; zero rows throws
            // DivideByZeroException.
            int column = index / _rows;
            col = column;
            row = index - (_rows * column);
        }

        private static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.ippStsNoErr)
            {
                throw new Exception("Ipp error: " + ((int)status));
            }
        }

    }
}
