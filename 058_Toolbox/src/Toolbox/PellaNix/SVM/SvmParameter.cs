/*
 * Training settings held in public fields with no initializers, so numbers start at zero, enums at
 * their zero value and arrays at null.
 */
namespace Toolbox.PellaNix.SVM
{
    public class SvmParameter
    {
        public SvmType svm_type;
        public KernelType kernel_type;
        public int degree;
        public double gamma;
        public double coef0;
        public double cache_size;
        public double eps;
        public double C;
        public int nr_weight;
        public int[] weight_label;
        public double[] weight;
        public double nu;
        public double p;
        public int shrinking;
        public int probability;
    }
}
