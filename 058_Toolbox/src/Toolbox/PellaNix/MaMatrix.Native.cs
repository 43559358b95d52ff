// Members of MaMatrix: allocation, the strided vector helpers, products, inversion, determinant and
// symmetric diagonalization.
using System;

namespace Toolbox.PellaNix
{
    public partial class MaMatrix
    {
        /// <summary>
        /// Allocates a zeroed rows x cols matrix
        /// </summary>
        public void Alloc(int rows, int cols)
        {
            // Replaces the storage with a new zeroed array; the old contents are dropped.
            _data = new double[rows * cols];
            _rows = rows;
            _cols = cols;
        }

        /// <summary>
        /// Copies one value into a complete column
        /// </summary>
        public void SetColumnValue(double val, int col)
        {
            // Storage is column-major: element (i, col) sits at _data[_rows * col + i], so a
            // column is one contiguous run.
            for (int i = 0; i < _rows; i++)
                _data[_rows * col + i] = val;
        }

        /// <summary>
        /// Largest absolute value of a column
        /// </summary>
        public double MaxAbs(int col)
        {
            // Starts at 0, so a matrix with no rows gives 0.
            double max = 0;
            for (int i = 0; i < _rows; i++)
                max = Math.Max(max, Math.Abs(_data[_rows * col + i]));
            return max;
        }

        /// <summary>
        /// Inverts the square matrix in place (Gauss-Jordan with partial pivoting)
        /// </summary>
        public void Invert()
        {
            int n = _rows;
            if (n != _cols)
                throw new InvalidOperationException("Matrix must be square");
            MaMatrix inv = new MaMatrix();
            // inv starts as the identity and receives every row operation applied to this; once
            // this is reduced to the identity, inv holds the inverse.
            inv.AllocIdentity(n, n);
            for (int c = 0; c < n; c++)
            {
                int p = c;
                // Partial pivoting takes the largest magnitude at or below row c, to limit
                // rounding error.
                for (int r = c + 1; r < n; r++)
                    if (Math.Abs(this[r, c]) > Math.Abs(this[p, c])) p = r;
                // Only an exact zero pivot is rejected; when it throws, this is left partly
                // reduced.
                if (this[p, c] == 0)
                    throw new InvalidOperationException("Matrix is singular");
                _SwapRows(p, c);
                inv._SwapRows(p, c);
                double d = this[c, c];
                // In column-major storage, start c with stride n visits row c in every column, so
                // the whole pivot row is divided by its pivot.
                _Scale(1 / d, c, n, n);
                inv._Scale(1 / d, c, n, n);
                // Gauss-Jordan elimination clears column c from every other row, above as well as
                // below the pivot.
                for (int r = 0; r < n; r++)
                {
                    double f = this[r, c];
                    if (r == c || f == 0) continue;
                    for (int k = 0; k < n; k++)
                    {
                        this[r, k] -= f * this[c, k];
                        inv[r, k] -= f * inv[c, k];
                    }
                }
            }
            // Only the data is swapped in; the shape is unchanged because the matrix is square.
            _data = inv._data;
        }

        /// <summary>
        /// Determinant of the square matrix (LU decomposition with partial pivoting)
        /// </summary>
        public double Determinant
        {
            get
            {
                // Works on a clone, so the matrix itself is left unchanged.
                MaMatrix lu = Clone();
                int n = _rows;
                double det = 1;
                for (int c = 0; c < n; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < n; r++)
                        if (Math.Abs(lu[r, c]) > Math.Abs(lu[p, c])) p = r;
                    if (lu[p, c] == 0) return 0;
                    // Each row swap flips the sign. For example, [[0, 2], [3, 4]] swaps at c = 0
                    // (det = -1) and times 3 gives -3; the pivot 2 then gives -6 = 0*4 - 2*3.
                    if (p != c) { lu._SwapRows(p, c); det = -det; }
                    det *= lu[c, c];
                    for (int r = c + 1; r < n; r++)
                    {
                        double f = lu[r, c] / lu[c, c];
                        for (int k = c; k < n; k++) lu[r, k] -= f * lu[c, k];
                    }
                }
                return det;
            }
        }

        /// <summary>
        /// Eigen decomposition of the symmetric matrix (cyclic Jacobi). Returns the eigenvalues; the rows
        /// of baseChange become the matching eigenvectors, so baseChange * x gives x in the eigenbasis.
        /// </summary>
        public double[] Diagonalize(MaMatrix baseChange)
        {
            int n = _rows;
            MaMatrix a = Clone();
            MaMatrix v = new MaMatrix();
            v.AllocIdentity(n, n);
            // At most 100 sweeps; the loop stops once the sum of squares above the diagonal is
            // below 1e-30.
            for (int sweep = 0; sweep < 100; sweep++)
            {
                double off = 0;
                for (int p = 0; p < n; p++)
                    for (int q = p + 1; q < n; q++) off += a[p, q] * a[p, q];
                if (off < 1e-30) break;
                for (int p = 0; p < n; p++)
                    for (int q = p + 1; q < n; q++)
                    {
                        if (a[p, q] == 0) continue;
                        // t is the tangent of the rotation that zeroes a[p, q], taking the smaller
                        // root for stability; theta 0 gives t = 1, a 45 degree turn.
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta == 0 ? 1 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                        // The column update followed by the row update applies J^T a J, which
                        // keeps a symmetric; v receives the same row rotation, so its rows collect
                        // the eigenvectors.
                        for (int k = 0; k < n; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = c * akp - s * akq;
                            a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < n; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk;
                            a[q, k] = s * apk + c * aqk;
                            double vpk = v[p, k], vqk = v[q, k];
                            v[p, k] = c * vpk - s * vqk;
                            v[q, k] = s * vpk + c * vqk;
                        }
                    }
            }
            baseChange.Wrap(v._data, n, n);
            // The eigenvalues come in diagonal order, matching the rows of baseChange, and are not
            // sorted.
            return a.DiagonalCopy;
        }

        /// <summary>
        /// result = alpha * op(matA) * op(matB), op transposing when asked
        /// </summary>
        static void _Mult(MaMatrix matA, MaMatrix matB, MaMatrix result, double alpha, bool transA, bool transB)
        {
            // op(A) is m x inner and op(B) is innerB x n; the inner sizes must agree.
            int m = transA ? matA._cols : matA._rows;
            int inner = transA ? matA._rows : matA._cols;
            int innerB = transB ? matB._cols : matB._rows;
            int n = transB ? matB._rows : matB._cols;
            if (inner != innerB)
                throw new ArgumentException("Matrix dimensions do not match");
            // The product is built in a new array and assigned at the end, so result can be one of
            // the operands.
            double[] data = new double[m * n];
            for (int c = 0; c < n; c++)
                for (int r = 0; r < m; r++)
                {
                    double sum = 0;
                    for (int k = 0; k < inner; k++)
                        sum += (transA ? matA[k, r] : matA[r, k]) * (transB ? matB[c, k] : matB[k, c]);
                    // Column-major index of element (r, c).
                    data[m * c + r] = alpha * sum;
                }
            result._data = data;
            result._rows = m;
            result._cols = n;
        }

        void _SwapRows(int a, int b)
        {
            if (a == b) return;
            for (int k = 0; k < _cols; k++)
            {
                double t = this[a, k];
                this[a, k] = this[b, k];
                this[b, k] = t;
            }
        }

        /// <summary>
        /// The strided helpers walk _data from iStartPos in steps of iIncr. A step of 1 walks a
        /// column, and a step of _rows walks a row; for example, row 1 of a 3 x 2 matrix is start
        /// 1, length 2, step 3, giving indices 1 and 4.
        /// </summary>
        double _Sum(int iStartPos, int iLength, int iIncr)
        {
            double sum = 0;
            for (int i = 0; i < iLength; i++) sum += _data[iStartPos + i * iIncr];
            return sum;
        }

        double _Mean(int iStartPos, int iLength, int iIncr)
        {
            // An iLength of 0 gives NaN.
            return _Sum(iStartPos, iLength, iIncr) / iLength;
        }

        void _AddC(double val, int iStartPos, int iLength, int iIncr)
        {
            for (int i = 0; i < iLength; i++) _data[iStartPos + i * iIncr] += val;
        }

        void _Scale(double factor, int iStartPos, int iLength, int iIncr)
        {
            for (int i = 0; i < iLength; i++) _data[iStartPos + i * iIncr] *= factor;
        }

        double _GetNorm(NormType norm, int iStartPos, int iLength, int iIncr)
        {
            double res = 0;
            for (int i = 0; i < iLength; i++)
            {
                double v = Math.Abs(_data[iStartPos + i * iIncr]);
                if (norm == NormType.Inf) res = Math.Max(res, v);
                else if (norm == NormType.L1) res += v;
                else res += v * v;
            }
            // Inf keeps the largest magnitude and L1 sums them; any other type sums squares, and
            // only L2 takes the root.
            return norm == NormType.L2 ? Math.Sqrt(res) : res;
        }
    }

    public partial class MatrixIpp
    {
        public void Alloc(int rows, int cols)
        {
            _data = new double[rows * cols];
            _rows = rows;
            _cols = cols;
        }
    }
}
