/*
 * Two convenience overloads of ICA build an ICAParams and pass it to the ICA overload that takes
 * ICAParams. The settings are whitening and DetermEQ1 on, FullMatrix and UseOldMix off, plus the
 * caller's iteration and time limits.
 */
namespace Toolbox.PellaNix.ICA
{
    public partial class ICAHelper
    {
        public ICAHelper() { }
        public static void ICA(MaMatrix matIn, MaMatrix startSolution, MaMatrix unmix,
            double rate, int maxIterations, double maxSeconds)
        {
            ICAParams para = new ICAParams();
            para.DetermEQ1 = true;
            para.FullMatrix = false;
            para.UseOldMix = false;
            para.MaxIterations = maxIterations;
            para.MaxSeconds = maxSeconds;
            para.Whitening = true;

            ICA(matIn, startSolution, unmix,rate, para);
        }
        public static void ICA(MaMatrix matIn, MaMatrix unmix,
            double rate, int maxIterations, double maxSeconds)
        {
            ICAParams para = new ICAParams();
            para.DetermEQ1 = true;
            para.FullMatrix = false;
            para.UseOldMix = false;
            para.MaxIterations = maxIterations;
            para.MaxSeconds = maxSeconds;
            para.Whitening = true;

            // This overload takes no start solution, so null is passed in its place.
            ICA(matIn, null, unmix,rate, para);
        }
    }
}
