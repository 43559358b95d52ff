namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// SVM formulation stored in SVMModel.SvmType; the numbers are libsvm's svm_type values, which
    /// the stored int is cast back to.
    /// </summary>
    public enum SvmTypes
    {
        C_SVC = 0
    }
}
