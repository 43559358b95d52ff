using System;
using System.Collections.Generic;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data;

/// <summary>
/// Adds prune that can be previewed and then reverted with RevertPrune.
/// </summary>
public interface IPrunePreviewableDataAccess : IDataAccess2, IDataAccess, IDisposable
{
    /// <summary>
    /// pruneOnlyVideo defaults to false, so FENVEZA data is pruned too.
    /// </summary>
    void Prune(IEnumerable<IPruneInfo> pruneInfo, bool pruneOnlyVideo = false);
    void RevertPrune();
    bool IsPruned { get; }
}
