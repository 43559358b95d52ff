using System;

namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// The set of known source types
    /// </summary>
    public static class SourceTypes
    {
        /// <summary>
        /// TimeSeries - The source is a certain time series, usually a processed source - e.g. filtered
        /// </summary>
        public static Guid TimeSeries => new Guid("81110C63-2BD0-4753-8616-4EDF21160474");
        /// <summary>
        /// Sources - raw sources e.g. channel...
        /// </summary>
        public static Guid Sources => new Guid("6D74DD01-1B25-4045-B2D6-6CDCEACB69EE");
    }
}
