#define DEBUG

using System;
using System.Diagnostics;

namespace Toolbox.PellaNix
{
    [Serializable]
    public partial class MaMatrix
    {
        /// <summary>
        /// Column-major storage puts element (row, col) at _rows * col + row, so in a 3-row matrix
        /// (1, 2) is index 7.
        /// </summary>
        double[] _data;
        int _cols;
        int _rows;

        public MaMatrix()
        {
            // Starts as an empty 0 x 0 matrix.
            _data = new double[0];
        }

        #region Accessors
        /// <summary>
        /// Gets the columns of the matrix
        /// </summary>
        public int Columns
        {
            get { return _cols; }
        }



        /// <summary>
        /// Gets the rows of the matrix
        /// </summary>
        public int Rows
        {
            get { return _rows; }
        }


        public double this[int row, int column]
        {
            get
            {
                // Only the flat index is checked by the array. A row at or beyond Rows does not
                // throw and lands in the following column.
                return _data[_rows * column + row];
            }
            set
            {
                _data[_rows * column + row] = value;
            }
        }

        /// <summary>
        /// Gets a reference to the underlying array that holds the matrix data.
        /// The array contains the colums behind each other, e.g. the matrix
        /// 1 2
        /// 4 5
        /// is represented as {1, 4, 2, 5}!
        /// </summary>
        public double[] Data
        {
            // Returns the live array, not a copy, so writes through it change the matrix.
            get { return _data; }
        }

        /// <summary>
        /// Gets a copy of the diagonal elements of the matrix
        /// </summary>
        public double[] DiagonalCopy
        {
            get
            {
                int i;
                int iCount;
                int iDim;
                double[] dRet;

                // A non-square matrix has min(rows, cols) diagonal entries. When that is zero,
                // null is returned rather than an empty array.
                iDim = (_rows <= _cols) ? _rows : _cols;

                if (iDim == 0)
                    return null;

                iCount = iDim;
                dRet = new double[iCount];

                i = 0;
                while (i < iCount)
                {
                    // Stepping by _rows + 1 walks the diagonal, so a 3 x 3 matrix gives indices 0,
                    // 4 and 8.
                    dRet[i] = _data[i * (_rows + 1)];

                    i++;
                }

                return dRet;
            }
        }

        /// <summary>
        /// Returns a deep copy of the specified column
        /// </summary>
        /// <param name="col">The zero-based column index</param>
        public double[] get_ColumnCopy(int col)
        {
            int rows;

            rows = _rows;
            // Zero rows returns null, not an empty array.
            if (rows == 0)
                return null;

            double[] ret = new double[rows];
            // Offsets are in bytes, so column 2 of a 3-row matrix starts at byte 2 * 3 * 8 = 48.
            Buffer.BlockCopy(_data, rows * col * 8, ret, 0, rows * 8);
            return ret;
        }

        /// <summary>
        /// Creates an identity matrix with the given dimensions
        /// </summary>
        public void AllocIdentity(int rows, int cols)
        {

            this.Alloc(rows, cols);

            int iDim;

            if (rows >= cols)
                iDim = cols;
            else
                iDim = rows;

            int i;
            int count = iDim;

            i = 0;
            // Only the diagonal is written, and every other entry keeps whatever Alloc left there.
            while (i < count)
            {
                _data[i * (_rows + 1)] = 1;
                ++i;
            }
        }
        #endregion
        #region Normal Methods

        public void Wrap(double[] data, int rows, int cols)
        {
            // The input is copied, so later changes to data do not reach the matrix. Elements
            // beyond rows * cols are kept.
            double[] local = new double[data.Length];
            _data = local;
            Buffer.BlockCopy(data, 0, local, 0, local.Length * 8);
            _cols = cols;
            _rows = rows;

            byte isValid;
            if (_data.Length < rows * cols) isValid = 0; else isValid = 1;
            // Debug.Assert compiles only when DEBUG is defined, and the #define at the top of this
            // file keeps this check in every build.
            Debug.Assert(isValid != 0);
        }

        /// <summary>
        /// Copies one value into a complete row
        /// </summary>
        /// <param name="val">Value to set</param>
        /// <param name="row">zero-based row index</param>
        public void SetRowValue(double val, int row)
        {

            int i;

            i = 0;
            while (i < _cols)
            {
                // Elements of one row lie _rows apart in column-major storage.
                _data[_rows * i + row] = val;
                ++i;
            }
        }

        public void ReplaceCol(double[] newData, int col)
        {
            int rows = _rows;
            // newData must hold at least Rows values, and only the first Rows are used.
            Buffer.BlockCopy(newData, 0, _data, rows * (col) * 8, rows * 8);
        }

        /// <summary>
        /// Copies the specified column into the given (!) array
        /// </summary>
        /// <param name="toReplace">The target array</param>
        public void CopyColTo(double[] toReplace, int col)
        {
            int rows = _rows;
            // toReplace must hold at least Rows values.
            Buffer.BlockCopy(_data, rows * (col) * 8, toReplace, 0, rows * 8);
        }

        /// <summary>
        /// Sets *this (!) to the product of matA* matB
        /// </summary>
        /// <param name="matA">Left matrix of the product</param>
        /// <param name="matB">Right matrix of the product</param>
        public void SetMult(MaMatrix matA, MaMatrix matB, double alpha, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool transA, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool transB)
        {
            _Mult(matA, matB, this, alpha, transA, transB);
        }

        /// <summary>
        /// Computes A' = matA * matB * matA^T
        /// </summary>
        /// <param name="matA">Basis A</param>
        /// <param name="matB">Matrix B</param>
        public void QuadraticForm_ABAt(MaMatrix matA, MaMatrix matB)
        {

            // A (m x n) times B (n x n) goes to temp first. Multiplying temp by A transposed then
            // gives the m x m result in this.
            MaMatrix temp = new MaMatrix();

            // first product
            _Mult(matA, matB, temp, 1, false, false);

            // and second product
            _Mult(temp, matA, this, 1, false, true);
        }

        /// <summary>
        /// Computes A' = A^T*A
        /// </summary>
        public MaMatrix Square_AtA()
        {
            MaMatrix temp = new MaMatrix();
            // The right operand is a copy, so _Mult never receives the same instance twice.
            MaMatrix temp2 = this.Clone();
            _Mult(this, temp2, temp, 1, true, false);
            return temp;
        }

        /// <summary>
        /// Creates the inverse of the given matrix
        /// </summary>
        /// <returns>A * A^- = I</returns>
        public MaMatrix Inverse()
        {
            // Invert works on a clone, which leaves this matrix unchanged.
            MaMatrix tmp = this.Clone();

            tmp.Invert();

            return tmp;
        }

        /// <summary>
        /// Performs a deep copy
        /// </summary>
        /// <returns>The deep copy</returns>
        public MaMatrix Clone()
        {

            double[] arrData;
            int iSize;
            double[] data;

            data = _data;
            iSize = data.Length;
            arrData = new double[iSize];
            Buffer.BlockCopy(data, 0, arrData, 0, iSize * 8);

            MaMatrix ret = new MaMatrix();
            ret.Wrap(arrData, _rows, _cols);

            return ret;
        }

        /// <summary>
        /// Multiplies this matrix M1 by another M2 =: M2 :* M1
        /// </summary>
        /// <param name="other">The left matrix of the multiplication</param>
        public void FrontMult(MaMatrix other)
        {
            MaMatrix temp = new MaMatrix();
            // The product goes to temp and is adopted afterwards, so this is not written while it
            // is still an operand.
            _Mult(other, this, temp, 1, false, false);
            _data = temp._data;
            _cols = temp._cols;
            _rows = temp._rows;
        }

        /// <summary>
        /// Multiplies this matrix M1 by another M2 =: M1 :* M2
        /// </summary>
        /// <param name="other">The right matrix of the multiplication</param>
        public void BackMult(MaMatrix other)
        {
            MaMatrix temp = new MaMatrix();

            _Mult(this, other, temp, 1, false, false);
            _data = temp._data;
            _cols = temp._cols;
            _rows = temp._rows;
        }

        /// <summary>
        /// Removes the mean value from a matrix column
        /// </summary>
        /// <param name="col">The zero-based column index</param>
        public void RemoveMeanFromColumn(int col)
        {
            int rows;
            double dMean;

            rows = _rows;
            // A column is Rows contiguous values starting at rows * col, with stride 1.
            dMean = _Mean(rows * col, rows, 1);
            rows = _rows;
            _AddC(-dMean, rows * col, rows, 1);

        }

        /// <summary>
        /// Adds a constant value to a matrix column
        /// </summary>
        /// <param name="val">Value to add</param>
        /// <param name="col">zero-based column index</param>
        public void AddConstantToColumn(double val, int col)
        {
            int rows;

            rows = _rows;
            _AddC(val, rows * col, rows, 1);
        }

        /// <summary>
        /// Sums the elements of one matrix column
        /// </summary>
        /// <param name="col">The zero-based column index to sum</param>
        public double SumColumn(int col)
        {
            int rows;

            rows = _rows;
            return _Sum(rows * col, rows, 1);
        }

        /// <summary>
        /// Calcs the mean of all elements of one matrix column
        /// </summary>
        /// <param name="col">The zero-based column index to mean</param>
        public double MeanOfColumn(int col)
        {
            int rows;

            rows = _rows;
            return _Mean(rows * col, rows, 1);
        }

        /// <summary>
        /// Scales each matrix element by a given factor
        /// </summary>
        /// <param name="factor">The factor to scale</param>
        public void Scale(double factor)
        {
            _Scale(factor, 0, (_data).Length, 1);
        }

        /// <summary>
        /// Scales one row vector of the matrix
        /// </summary>
        /// <param name="row">The zero-based row index</param>
        /// <param name="factor">The factor to scale with</param>
        public void ScaleRow(int row, double factor)
        {
            // A row starts at index row and has _cols elements at stride _rows, so row 1 of a 3 x
            // 4 matrix covers indices 1, 4, 7 and 10.
            _Scale(factor, row, _cols, _rows);
        }

        /// <summary>
        /// Scales one column vector of the matrix
        /// </summary>
        /// <param name="col">The zero-based column index</param>
        /// <param name="factor">The factor to scale with</param>
        public void ScaleColumn(int col, double factor)
        {
            int rows;

            rows = _rows;
            _Scale(factor, rows * col, rows, 1);
        }

        /// <summary>
        /// Normalizes a selected row
        /// </summary>
        /// <param name="row">The zero based row index</param>
        /// <param name="norm">The norm to normalize, e.g. ippNormInf</param>
        public void NormalizeRow(int row, NormType norm)
        {
            double dNorm;
            int iLength;
            int iIncr;

            iIncr = _rows;
            iLength = _cols;

            dNorm = _GetNorm(norm, row, iLength, iIncr);
            // A zero norm leaves the row unchanged instead of dividing by zero.
            if (dNorm != 0)
                _Scale(1 / dNorm, row, iLength, iIncr);

        }

        /// <summary>
        /// Normalizes a selected column
        /// </summary>
        /// <param name="col">zero based column index</param>
        /// <param name="norm">The norm to normalize</param>
        public void NormalizeColumn(int col, NormType norm)
        {

            double dNorm;
            int iStartPos;
            int iLength;

            int m = _rows;
            iStartPos = m * col;
            iLength = m;

            dNorm = _GetNorm(norm, iStartPos, iLength, 1);
            if (dNorm != 0)
                _Scale(1 / dNorm, iStartPos, iLength, 1);
        }

        /// <summary>
        /// Normalizes all columns
        /// </summary>
        /// <param name="norm">The norm to normalize, e.g. ippNormL2</param>
        public void NormalizeAllColumns(NormType norm)
        {

            int i;

            i = 0;
            while (i < _cols)
            {
                this.NormalizeColumn(i, norm);
                ++i;
            }
        }

        /// <summary>
        /// Determines the norm of a column
        /// </summary>
        /// <param name="col">zero-based column index</param>
        /// <param name="norm">The norm to normalize, e.g. ippNormInf</param>
        public double ColumnNorm(int col, NormType norm)
        {

            int rows;

            rows = _rows;
            return _GetNorm(norm, rows * col, rows, 1);
        }

        /// <summary>
        /// Determines the norm of a row, e.g. ippNormInf
        /// </summary>
        /// <param name="row">zero-based row index</param>
        /// <param name="norm">The norm to normalize, e.g. ippNormInf</param>
        public double RowNorm(int row, NormType norm)
        {

            return _GetNorm(norm, row, _cols, _rows);
        }

        /// <summary>
        /// Multiplies the matrix with such a factor that its determinant equals 1 afterwards
        /// </summary>
        public void ScaleIdentityDeterm()
        {

            double dFactor;

            // Scaling an n x n matrix by f multiplies its determinant by f^n, so f = |det|^(-1/n)
            // brings |det| to 1 and keeps its sign. A 2 x 2 matrix with det 4 gives f = 0.5. _cols
            // is taken as n, so the matrix must be square, and a zero determinant gives an
            // infinite factor.
            dFactor = 1.0 / System.Math.Pow(System.Math.Abs(this.Determinant), 1.0 / _cols);

            _Scale(dFactor, 0, (_data).Length, 1);
        }
        #endregion

        #region Operators
        /// <summary>
        /// Multiplies a vector by the given matrix
        /// </summary>
        /// <param name="mat">The matrix</param>
        /// <param name="vec">The vector</param>
        /// <returns>The result of the multiplication</returns>
        public static double[] operator *(MaMatrix mat, double[] vec)
        {
            MaMatrix tmp = new MaMatrix();
            MaMatrix vecMat = new MaMatrix();

            // The vector is copied into a rows x 1 column, so the result has mat.Rows entries.
            vecMat.Wrap(vec, vec.Length, 1);
            _Mult(mat, vecMat, tmp, 1, false, false);

            // Returns the temporary's array directly, since nothing else refers to it.
            return tmp._data;
        }
        /// <summary>
        /// Multiplies the two given matrices C = matA * matB
        /// </summary>
        /// <param name="matA">Left matrix of the product</param>
        /// <param name="matB">Right matrix of the product</param>
        /// <returns>The result of the product</returns>
        public static MaMatrix operator *(MaMatrix matA, MaMatrix matB)
        {
            MaMatrix tmp = new MaMatrix();
            _Mult(matA, matB, tmp, 1, false, false);
            return tmp;
        }
        #endregion

        #region Helper Methods

        int _GetIndex(int row, int col)
        {
            return _rows * col + row;
        }

        // convert a ColumnMajor index into row and column
        void _FromIndex(int index, ref int row, ref int col)
        {

            // Index 5 with 2 rows gives column 2, row 1. Zero rows throws DivideByZeroException.
            int c = index / _rows;

            col = c;
            row = index - _rows * c;
        }

        /// <summary>
        /// Shared form of row and column normalization, where a zero norm leaves the elements
        /// unchanged.
        /// </summary>
        void _Normalize(NormType norm, int iStartPos, int iLength, int iIncr)
        {

            double dNorm;
            dNorm = _GetNorm(norm, iStartPos, iLength, iIncr);
            if (dNorm != 0)
                _Scale(1 / dNorm, iStartPos, iLength, iIncr);
        }

        /// <summary>
        /// Any status other than ippStsNoErr throws, with only the numeric code in the message.
        /// </summary>
        static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.ippStsNoErr)
            {
                throw new Exception(
                    string.Format("Ipp error: {0}",
                        (int)status)
                    );
            }
        }
        #endregion
    }
}
