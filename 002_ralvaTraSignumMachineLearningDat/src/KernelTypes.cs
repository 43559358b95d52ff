namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// Kernel stored in SVMModel.KernelType; the numbers are libsvm's kernel_type values, which the
    /// stored int is cast back to.
    /// </summary>
    public enum KernelTypes
    {
        RBF = 2
    }
}
