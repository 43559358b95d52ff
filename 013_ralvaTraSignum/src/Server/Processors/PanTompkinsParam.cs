/*
 * Holds the seven heart-rate detection settings that PanTompkinsProcessor fills from its
 * transformation parameters and hands to each calculator.
 */
using log4net;

namespace ralvaTra.Signum.Server.Processors
{
    public class PanTompkinsParam
    {
        public HRVisualization Visualization { get; set; }

        public int BinLength { get; set; }

        public double UpperThreshold { get; set; }

        public double LowerThreshold { get; set; }

        public int MedianCount { get; set; }

        public int ArtifactFactor { get; set; }

        public int RRCount { get; set; }
    }
}
