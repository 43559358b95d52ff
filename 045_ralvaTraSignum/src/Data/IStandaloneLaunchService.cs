using System.ServiceModel;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Starts a separate review instance for a file.
    /// </summary>
    public interface IStandaloneLaunchService
    {
        /// <summary>
        /// Launches a review instance
        /// </summary>
        /// <param name="path">The file name of the file to review</param>
        void LaunchReview(string path);
    }
}
