/*
 * Builds a one-dimensional interpolant as a weighted sum of multiquadric kernels
 * sqrt((r/epsilon)^2 + 1), one centred on each data point. The constructor fills the n by n matrix
 * of kernel values between every pair of points. It solves that matrix against y by Gaussian
 * elimination, giving one weight per point, and Interpolate sums the weighted kernels at a query
 * position. The x and y arrays are held by reference, and the weights match the values those
 * arrays held at construction.
 */
using System;

public class RbfInterpolator
{
    private float[] x;  // x data points
        private float[] y;  // y values at data points
        private float[] weights;  // weights for each data point
        private float epsilon;  // Shape parameter for the multiquadric basis function

        // Multiquadric Radial Basis Function (RBF)
        private float MultiquadricBasis(float r)
        {
            // The division is done in double. For r = 2 and epsilon = 1 the result is sqrt(5),
            // about 2.236, and for any nonzero epsilon r = 0 gives 1, so the matrix diagonal is
            // all ones.
            double ratio = (double)r / epsilon;
            float result = (float)Math.Sqrt(ratio * ratio + 1);
            GC.KeepAlive(this);
            return result;
        }

       

        // Solving a system of linear equations using Gaussian elimination
        private static float[] SolveLinearSystem(float[][] A, float[] b)
        {
            int n = b.Length;
            int i;
            // Works on a copy so that A and b stay unchanged; b is the caller's y array, which the
            // instance keeps.
            float[][] augmented = new float[n][];
            for (int row = 0; row < n; row++)
            {
                augmented[row] = new float[n + 1];
                for (int col = 0; col < n; col++)
                {
                    augmented[row][col] = A[row][col];
                }
                augmented[row][n] = b[row];
            }

            // Gaussian elimination with partial pivoting
            for (i = 0; i < n; i++)
            {
                // Picks the row at or below i with the largest absolute entry in column i, so each
                // division uses the biggest pivot available.
                int maxRow = i;
                for (int j = i + 1; j < n; j++)
                {
                    var value = Math.Abs(augmented[j][i]);
                    if (value > Math.Abs(augmented[maxRow][i]))
                    {
                        maxRow = j;
                    }
                }

                // Swap the rows
                for (int k = 0; k <= n; k++)
                {
                    var tmp = augmented[i][k];
                    augmented[i][k] = augmented[maxRow][k];
                    augmented[maxRow][k] = tmp;
                }

                // Perform row operations
                for (int j = i + 1; j < n; j++)
                {
                    // Duplicate x values give identical rows, so a pivot can reach zero, and float
                    // division then yields infinity or NaN rather than an exception.
                    float factor = augmented[j][i] / augmented[i][i];
                    // Columns left of i are already zero in the rows below i, so the update starts
                    // at column i.
                    for (int k = i; k <= n; k++)
                    {
                        augmented[j][k] -= augmented[i][k] * factor;
                    }
                }
            }

            // Back substitution
            float[] solution = new float[n];
            for (int row = n - 1; row >= 0; row--)
            {
                solution[row] = augmented[row][n];
                for (int j = row + 1; j < n; j++)
                {
                    solution[row] -= augmented[row][j] * solution[j];
                }
                solution[row] /= augmented[row][row];
            }

            return solution;
        }
        public RbfInterpolator(float[] x, float[] y, float epsilon)
        {
            if (x.Length != y.Length)
                throw new ArgumentException("x and y must have the same length");

            this.x = x;
            this.y = y;
            this.epsilon = epsilon;

            // Number of points
            int n = x.Length;

            // Create matrix A for the RBF system (A * weights = b)
            float[][] A = new float[n][];
            for (int i = 0; i < n; i++)
            {
                A[i] = new float[n];
                for (int j = 0; j < n; j++)
                {
                    float d = Math.Abs(x[i] - x[j]);
                    A[i][j] = MultiquadricBasis(d);
                }
            }

            // Solve the system A * weights = y
            this.weights = SolveLinearSystem(A, y);
        }

        public float Interpolate(float xi)
        {
            float sum = 0;
            foreach (var x1 in x)
            {
                float d = Math.Abs(xi - x1);
                // Array.IndexOf returns the first match, so with x = {0, 1, 0} both zeros use
                // weights[0].
                sum += MultiquadricBasis(d) * weights[Array.IndexOf(x, x1)];
            }
            return sum;
        }
}
