/*
 * Labelled sample for classification, holding a class value, its feature array as given and an
 * example number that defaults to -1.
 */
namespace ralvaTra.Signum.Data
{
    public class FeatureVector
    {
        public FeatureVector(double classification, double[] features, int exampleNo = -1)
        {
            Classification = classification;
            Features = features;
            ExampleNo = exampleNo;
        }

        public int ExampleNo { get; private set; }

        public double[] Features { get; private set; }

        public double Classification { get; private set; }
    }
}
