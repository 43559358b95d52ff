using System;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    public abstract partial class SignumStateManager
    {
        private SleepStages _sleepAnalysis;
        private AnalysisSessions _analysisSessions;

        /// <summary>
        /// Sleep stages shown with the traces (those of the review analysis session).
        /// </summary>
        public SleepStages SleepAnalysis
        {
            get { return _sleepAnalysis; }
            set
            {
                _sleepAnalysis = value;
                _SendPropertyChanged(nameof(SleepAnalysis));
            }
        }

        /// <summary>
        /// The analysis sessions of the open exam.
        /// </summary>
        public AnalysisSessions AnalysisSessions
        {
            get { return _analysisSessions; }
            set
            {
                _analysisSessions = value;
                _SendPropertyChanged(nameof(AnalysisSessions));
            }
        }

        /// <summary>
        /// Sleep stages of one analysis session; null when the service has none.
        /// </summary>
        public SleepStages GetSleepAnalysis(Guid analysisSessionId)
        {
            var data = _Reader?.GetInfo(InfoTypes.SleepAnalysisInfo, analysisSessionId, DateTime.MinValue);
            return data == null ? null : Tools.DataContractDeserialize<SleepStages>(data);
        }

        /// <summary>
        /// Sessions first, so listeners of SleepAnalysis find them. Analyses are optional: a
        /// service that has none for the exam leaves both empty and the rest of the refresh goes on.
        /// </summary>
        protected void _RefreshAnalyses()
        {
            try
            {
                var data = _Reader.GetExamData(InfoTypes.AnalysisSessionsInfo);
                AnalysisSessions = data == null ? null : Tools.DataContractDeserialize<AnalysisSessions>(data);
                SleepAnalysis = GetSleepAnalysis(AnalysisSession.ReviewAnalysisSessionId);
            }
            catch (Exception ex)
            {
                nk.Warn("No analyses for the exam", ex);
            }
        }
    }
}
