using System;

namespace ralvaTra.Signum.ViewModels.Video
{
    /// <summary>
    /// Event arguments carrying the number of frames to step
    /// </summary>
    public class StepEventArgs : EventArgs
    {
        /// <summary>
        /// Signed count: positive steps forward, negative backward.
        /// </summary>
        public int Units { get; private set; }

        public StepEventArgs(int units)
        {
            Units = units;
        }
    }
}
