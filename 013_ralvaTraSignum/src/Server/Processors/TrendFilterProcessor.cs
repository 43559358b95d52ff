/*
 * Configures the base FilterProcessor for trend filtering: zero left margin and delay, derivation
 * as the default preprocessing, and a TrendFilterSingleChannel per channel. Reset and the
 * post-processing reset hook both do nothing, so filter state carries across runs.
 */
using System.Collections.Generic;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix;
using Toolbox.Utils;

namespace ralvaTra.Signum.Server.Processors
{
    public class TrendFilterProcessor : FilterProcessor
    {
        #region ~

        public TrendFilterProcessor() : this(true)
        {
        }

        /// <summary>
        /// The useInfoPackets argument is not forwarded; true is passed regardless.
        /// </summary>
        public TrendFilterProcessor(bool useInfoPackets = true, bool averaging = false) : base(useInfoPackets: true, applyAveraging: averaging)
        {
            LeftMargin = Tools.FromSeconds(0.0);
            Delay = Tools.FromSeconds(0.0);

            _preProcessDefault = typeof(DerivationProcessor).ToString();
            // Starts empty.
            _filters = new List<FilterSingleChannel>();
        }

        protected override FilterSingleChannel _ConstructFilterChannel()
        {
            return new TrendFilterSingleChannel();
        }

        public override void Reset()
        {
        }

        protected override void _ApplyIdentityFilter(MontageTrace trace)
        {
            base._ApplyIdentityFilter(trace);
        }

        protected override void _CheckAndResetFiltersAfterProcessing()
        {
            // We don't want the filter to reset after running
        }

        #endregion
    }
}
