using System;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Steps run after an import (ExamDataImportInfo.PostProcessType holds them as an int).
    /// </summary>
    [Flags]
    public enum ImportPostProcessType
    {
        None = 0,
        SetWorkflowStateToUploaded = 1,
        RecalculateCounters = 2,
        GenerateEventHeatmapIfNecessary = 4,
        BrainAmplifiersFromFile = 8,
        NihonKohdenUncompressedFile = 16
    }
}
