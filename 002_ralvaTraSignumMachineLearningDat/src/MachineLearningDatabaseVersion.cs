namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// The current version of the ML database
    /// </summary>
    public static class MachineLearningDatabaseVersion
    {
        /// <summary>
        /// Current major.minor.hotfix of the ML database schema, here 2.1.0.
        /// </summary>
        public static int CurrenMajorVersion => 2;
        public static int CurrentMinorVersions => 1;
        public static int CurrentHotfix => 0;
    }
}
