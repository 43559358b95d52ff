/*
 * Public fields L, Y and the jagged SvmNode rows X, not checked against each other.
 */
namespace Toolbox.PellaNix.SVM
{
    public class SvmProblem
    {
        public int L;
        public double[] Y;
        public SvmNode[][] X;
    }
}
