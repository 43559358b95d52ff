using System.Collections.Generic;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// Gives the montage traces the user has selected (LabelBar).
    /// </summary>
    public interface ISelectedTracesProvider
    {
        List<MontageTrace> GetSelectedTraces();
        List<MontageTrace> GetSelectedTracesCloned();
    }
}
