/*
 * Model states valued in steps of 100, from Initiated 0 to Ready 400.
 */
namespace ralvaTra.Signum.MachineLearning.Data
{
    public enum ModelStatus
    {
        Initiated = 0,
        Estimating = 100,
        Estimated = 200,
        Training = 300,
        Ready = 400
    }
}
