/*
 * Reports progress as Step divided by TotalSteps, so 3 of 4 gives 0.75; a TotalSteps of zero
 * yields 0 instead of dividing.
 */
namespace ralvaTra.Signum.MachineLearning.Data
{
    public class EstimationProgress
    {
        public int TotalSteps { get; set; }

        public int Step { get; set; }

        public double Progress
        {
            get
            {
                if (TotalSteps == 0)
                {
                    return 0;
                }

                return (double) Step / TotalSteps;
            }
        }
    }
}
