/*
 * Provides named Guid values, one read-only property per name. Each getter parses its literal and
 * returns a new Guid on every call, but Guid is a value type compared by content, so repeated
 * reads are equal.
 */
using System;
using System.Data.Objects.DataClasses;

namespace ralvaTra.Signum.MachineLearning.Data
{
    public static class FeatureCalculators { 
        /// <summary>
        /// Each of these can be compared with == against Guid keys such as FeatureCalculatorId.
        /// </summary>
        public static Guid EyeMovementFeatures { get { return new Guid("D4A1F2E7-C2FD-4702-A23B-FCEF4CFCD6A5"); } }
        
        public static Guid SeizureFeatures { get { return new Guid("9D0DB1B7-D875-4FA4-89DC-726F1A1186B3"); } }
        public static Guid HeartRateFeatures { get { return new Guid("B869C7BC-468D-430D-A359-F222062C81A3"); } }
        public static Guid NormalizedWaveStatistics { get { return new Guid("916283EE-B2C5-48D9-A324-9A0D2C07127F"); } }
        public static Guid SeizureStatistics { get { return new Guid("F35C6050-7605-467A-9F42-7B7639B63E13"); } }
        public static Guid SeizurePow { get { return new Guid("093280C8-E72D-45F3-8B8A-F36F07A3E435"); } }
        /// <summary>
        /// Written in lowercase unlike its neighbours; Guid parsing ignores case, so it equals the
        /// uppercase spelling of the same digits.
        /// </summary>
        public static Guid NormalizedWaveLite { get { return new Guid("2fde039f-de77-4d13-b09b-0091d312c6e1"); } }
        public static Guid NormalizedWaveMedium { get { return new Guid("5FFDB410-3442-477A-B3D8-67100425FE5E"); } }
        public static Guid NormalizedWavelet { get { return new Guid("C4BEC36C-6771-4948-ACC1-7A15B4F0C531"); } }
        public static Guid GenArtifactFeatures { get { return new Guid("032753BB-4279-4402-A8B8-A265DEE37DE9"); } }
        public static Guid SleepFeature1 { get { return new Guid("991E3E14-4A1A-44C2-BDFA-CD05FA1A5099"); } }
        public static Guid SleepFeature2 { get { return new Guid("6C7A3D3B-AF6D-48BE-AF53-83BD5B3C5C2D"); } }
        public static Guid SleepFeature3 { get { return new Guid("5B242874-17DB-4D92-AA53-89A9BBDAFFF1"); } }
        public static Guid SleepFeature4 { get { return new Guid("F43CAA1B-192B-473E-8044-EDC4B52C0E30"); } }
        public static Guid SleepFeature5 { get { return new Guid("338F1517-DF8A-45EF-A078-50415E21209D"); } }
        public static Guid SleepFeature6 { get { return new Guid("94912A6C-4EDE-4CD8-8AEE-D24429F3EB2F"); } }
        public static Guid SleepFeature7 { get { return new Guid("AB2FAB6E-8A22-434D-BC0F-10CBC73CDA29"); } }
        public static Guid WakeFeatureCalculator { get { return new Guid("E6ED51CE-1C88-46EE-B6F2-26FC0AD6A49A"); } }
        /// <summary>
        /// The Guid constructor accepts the braced form, and it yields the same value as the
        /// unbraced digits.
        /// </summary>
        public static Guid AutoCorrelationFeatureID { get { return new Guid("{E9B2D803-4F4C-47D9-95DD-46983F6AD6F9}"); } }
    }
}
