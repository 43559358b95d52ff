/*
 * Maps a feature-calculator GUID to a new calculator instance and checks that the instance's
 * Version is at least the version requested. Most identifiers construct a class directly. Two are
 * created by reflection from the assembly named "ralvaTra.Signum.Server" using a full type name.
 * Every failure, including an unknown id, a failed load or a version that is too low, reaches the
 * caller as a FaultException. Helper is a thin wrapper that reads the id and version from a
 * model's FeatureCalculator record.
 */
using System;
using System.ServiceModel;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.MachineLearning.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.MachineLearning.FeatureCalculators
{
    public static class FeatureCalculatorFactory
    {


        public static IFeatureCalculator CreateFeatureCalculator(Guid featureCalculatorId, int version)
        {
            try
            {
                IFeatureCalculator result = null;

                // Each branch compares against one GUID constant from Data.FeatureCalculators, and
                // the first match wins.
                if (featureCalculatorId == Data.FeatureCalculators.EyeMovementFeatures)
                {
                    result = new EyeMovementFeatures();
                }
                else if (featureCalculatorId == Data.FeatureCalculators.SeizureFeatures)
                {
                    result = new SeizureFeatures();
                }
                else if (featureCalculatorId == Data.FeatureCalculators.HeartRateFeatures)
                {
                    result = new HeartRateFeatures();
                }
                else if (featureCalculatorId == Data.FeatureCalculators.NormalizedWaveStatistics)
                {
                    result = new NormalizedWaveStatistics();
                }
                else if (featureCalculatorId == Data.FeatureCalculators.NormalizedWavelet)
                {
                    result = new NormalizedWavelet();
                }
                else if (featureCalculatorId == Data.FeatureCalculators.SeizureStatistics)
                {
                    var a = AssemblyLoader.GetAssemblyByName("ralvaTra.Signum.Server");
                    // If the type is missing or does not implement IFeatureCalculator, the as-cast
                    // yields null. The Version check below then throws, and that exception is
                    // wrapped like any other.
                    result = a.CreateInstance("ralvaTra.Signum.MachineLearning.FeatureCalculators.SeizureStatistics") as IFeatureCalculator;
                }
                else if (featureCalculatorId == Data.FeatureCalculators.SeizurePow)
                {
                    var a = AssemblyLoader.GetAssemblyByName("ralvaTra.Signum.Server");
                    result = a.CreateInstance("ralvaTra.Signum.MachineLearning.FeatureCalculators.SeizurePow") as IFeatureCalculator;
                }
                else if (featureCalculatorId == Data.FeatureCalculators.NormalizedWaveLite)
                {
                    result = new NormalizedWaveLite();
                }
                else if (featureCalculatorId == Data.FeatureCalculators.NormalizedWaveMedium)
                {
                    result = new NormalizedWaveMedium();
                }
                else if (featureCalculatorId == Data.FeatureCalculators.GenArtifactFeatures)
                {
                    result = new GenArtifactFeatures();
                }
                else
                {
                    // An identifier with no branch ends here and is reported through the catch
                    // below.
                    throw new NotImplementedException("Unknown FeatureCalculatorId");
                }

                // The requested version is a minimum. For example, every calculator built directly
                // here has Version 1, so a request for version 2 fails while a request for 0 or 1
                // succeeds.
                if (result.Version < version)
                    throw new NullReferenceException("Current version is too old. Update feature calculator!");

                return result;
            }
            catch (Exception e)
            {
                // Wraps any exception into a service-model FaultException whose message is "failed
                // to create calculator:" followed by the full text of the original exception,
                // including its stack trace.
                throw new FaultException("failed to create calculator:"+e.ToString());
            }
        }
    }

    public static class Helper
    {
        /// <summary>
        /// The calculator a model's problem names, at least of its version.
        /// </summary>
        public static IFeatureCalculator GetFeatureCalculator(ralvaTra.Signum.MachineLearning.Data.FeatureCalculator featureCalculator)
        {
            return FeatureCalculatorFactory.CreateFeatureCalculator(featureCalculator.FeatureCalculatorId, featureCalculator.Version);
        }
    }
}
