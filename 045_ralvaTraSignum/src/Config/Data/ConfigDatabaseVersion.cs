namespace ralvaTra.Signum.Config.Data
{
    /// <summary>
    /// The database version this code expects, compared against the stored version parameters.
    /// </summary>
    public static class ConfigDatabaseVersion
    {
        /// <summary>
        /// Signum current major database version.
        /// </summary>
        public static int CurrenMajorVersion { get { return 3; } }

        /// <summary>
        /// Signum current minor database version.
        /// </summary>
        public static int CurrentMinorVersion { get { return 0; } }

        /// <summary>
        /// Signum current hotfix version.
        /// </summary>
        public static int CurrentHotfix { get { return 0; } }
    }
}
