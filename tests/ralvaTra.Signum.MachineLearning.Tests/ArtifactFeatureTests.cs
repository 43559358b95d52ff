/*
 * Builds the GenArtifactFeatures calculator at version 1 through the factory. It checks that an
 * 8-second flat signal at 250 Hz still yields a feature vector of the calculator's declared
 * Dimension.
 */
using System;
using System.Linq;
using ralvaTra.Signum.MachineLearning.FeatureCalculators;
using Xunit;
using Ids = ralvaTra.Signum.MachineLearning.Data.FeatureCalculators;

namespace ralvaTra.Signum.MachineLearning.Tests
{
    public class ArtifactFeatureTests
    {
        [Fact]
        public void GenArtifactFeaturesOfAFlatSignalWithoutArtifacts()
        {
            // a flat line: the wave detector finds no artifacts
            var calculator = FeatureCalculatorFactory.CreateFeatureCalculator(Ids.GenArtifactFeatures, 1);
            // 250 × 8 = 2000 zero samples at 250 Hz.
            var f = calculator.CalculateFeatures(new double[250 * 8], 250);

            Assert.Equal(calculator.Dimension, f.Length);
        }
    }
}
