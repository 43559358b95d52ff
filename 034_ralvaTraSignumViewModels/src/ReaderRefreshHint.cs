using System;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Which parts of the open exam RefreshExamData reloads.
    /// </summary>
    [Flags]
    public enum ReaderRefreshHint
    {
        Exam = 1,
        Patient = 2,
        Events = 4,
        Video = 8,
        Analyses = 16,
        All = Exam | Patient | Events | Video | Analyses
    }
}
