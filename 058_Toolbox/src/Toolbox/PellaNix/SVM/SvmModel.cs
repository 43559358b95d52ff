/*
 * Public-field holder for a trained model, which SvmWrapper.Predict copies into native memory
 * before each prediction.
 */
namespace Toolbox.PellaNix.SVM
{
    public class SvmModel
    {
        public SvmParameter param;
        public int nr_class;
        public int l;
        public SvmNode[][] SV;
        public double[][] sv_coef;

        public double[] rho;
        public double[] probA;
        public double[] probB;
        public int[] label;
        public int[] nSV;
        public int free_sv;
    }
}
