using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Data.OverviewSetupsTransfer
{
    /// <summary>
    /// Carries an overview setup with its raw data, a position index and a date.
    /// </summary>
    public class OverviewSetupTransferData
    {
        public OverviewSetup OverviewSetup { get; set; }
        public List<OverviewRawData> OverviewsRawData { get; set; }
        public int Index { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// Raw series for one overview, keyed by marker hour; Rewrite replaces stored data rather than
    /// adding to it.
    /// </summary>
    public class OverviewRawData
    {
        /// <summary>
        ///     Id which points to the overview in the existing overview setup
        /// </summary>
        public Guid OverviewId { get; set; }

        /// <summary>
        ///     Dictionary where keys are Tasklist markers (hours post onset) and value is list of raw data for each float serie.
        /// </summary>
        public Dictionary<int, List<Packets.FloatSerie>> RawData { get; set; }

        /// <summary>
        ///     Rewrite raw data over existing
        /// </summary>
        public bool Rewrite { get; set; }
    }
}
