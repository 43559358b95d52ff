using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ralvaTra.Signum.MachineLearning.Logics
{
    public class SVMHMMHelper
    {
        /// <summary>
        /// Trains an HMM model based on sequence data and prints it to file.
        /// </summary>
        /// <param name="trainingSetPath">Sequence data - see CreateHmmData.</param>
        /// <param name="modelPath">The path to store the trained HMM in.</param>
        public static void Train(string trainingSetPath, string modelPath, double C, double e = 0.5)
        {
            _RunSvmHmmLearn(trainingSetPath, modelPath, C, e);
        }

        /// <summary>
        /// Classifies an HMM test data set and prints it to file.
        /// </summary>
        /// <param name="testSetPath">TestSet data - see CreateHmmData.</param>
        /// <param name="modelPath">The path to where the trained HMM is stored.</param>
        public static void Classify(string testSetPath, string modelPath, string classificationsPath)
        {
            _RunSvmHmmClassify(testSetPath, modelPath, classificationsPath);
        }

        private static void _RunSvmHmmLearn(string trainingSetPath, string modelPath, double C, double e)
        {
            var svm_hmm_learn = new Process();
            svm_hmm_learn.StartInfo = new ProcessStartInfo(
                @"svm_hmm_learn.exe",
                string.Format(CultureInfo.InvariantCulture,
                    "-c {0} -e {1} \"{2}\" \"{3}\"", C, e, trainingSetPath, modelPath));
            // Starts the executable directly rather than through the shell.
            svm_hmm_learn.StartInfo.UseShellExecute = false;
            svm_hmm_learn.Start();
            // Blocks the calling thread until the learner exits; the exit code is never read, so a
            // failed run is noticed only when the model file is missing or stale.
            svm_hmm_learn.WaitForExit();
        }

        private static void _RunSvmHmmClassify(string testSetPath, string modelPath, string classificationsPath)
        {
            var svm_hmm_classify = new Process();
            svm_hmm_classify.StartInfo = new ProcessStartInfo(
                @"svm_hmm_classify.exe",
                string.Format("\"{0}\" \"{1}\" \"{2}\"", testSetPath, modelPath, classificationsPath));
            svm_hmm_classify.StartInfo.UseShellExecute = false;
            svm_hmm_classify.Start();
            svm_hmm_classify.WaitForExit();
        }

        public static double[] LoadClassificationsFromFile(string classificationsPath)
        {
            // One label per line, parsed with the current culture; a blank or non-numeric line
            // throws FormatException.
            return File.ReadAllLines(classificationsPath).Select(t => Double.Parse(t.Trim())).ToArray();
        }
    }
}
