/*
 * Computes per-column averages and a covariance built from mean-removed columns of a matrix.
 * ZScore then measures a single observation's distance from the average relative to that
 * covariance.
 */
namespace Toolbox.PellaNix
{
    public class MultiVariateStatistics
    {
        public static double[] Average(MaMatrix observations)
        {
            double[] result = new double[observations.Columns];
            for(int i=0; i<observations.Columns; i++)
                result[i] = observations.MeanOfColumn(i);
            return result;
        }
        public static MaMatrix Covariance(MaMatrix observations)
        {
            // Centering modifies the matrix in place, so it runs on the Clone result rather than
            // on observations.
            MaMatrix clone = observations.Clone();
            for(int i=0; i<clone.Columns; i++)
                clone.RemoveMeanFromColumn(i);
            return clone.Square_AtA();
        }
        public static double ZScore(double[] observation,
                                    double[] average,
                                    MaMatrix covariace)
        {
            MaMatrix base_change;
            double[] diagon;
            double[] result;
            double[] diff;
            base_change = new MaMatrix();
            // The observation minus the average is mapped through base_change and each component
            // is divided by the square root of the matching diagonal value. The L2 norm of that
            // vector is the score. For example, diagonal values 4 and 1 with mapped differences 2
            // and 0 give 1.
            diagon = covariace.Diagonalize(base_change);
            // Sub works in place, so the subtraction runs on a clone and observation stays
            // unchanged.
            diff = (double[])observation.Clone();
            DoubleExtensions.Sub(diff, average);
            result = base_change * diff;
            double[] std = DoubleExtensions.Sqrt(diagon);
            DoubleExtensions.Div(result, std);
            return DoubleExtensions.NormL2(result);
        }
    }
}
