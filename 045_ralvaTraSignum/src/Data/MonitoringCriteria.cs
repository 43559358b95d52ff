/*
 * Holds one set of monitoring-criteria results for a time span: start and end, maximum interval,
 * optional maximum concurrent count and PVC value, whether the criteria were met, and the duration
 * after exclusions. Values are set only through the full constructor. The parameterless
 * constructor leaves every property at its default.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public class MonitoringCriteria
    {
        public MonitoringCriteria(DateTime start, DateTime end, TimeSpan maxInterval, int? maxConcurrent, double? pvc, CriteriaMet isCriteriaMet, TimeSpan durationLessExclusions)
        {
            Start = start;
            End = end;
            MaxInterval = maxInterval;
            MaxConcurrent = maxConcurrent;
            PVC = pvc;
            CriteriaMet = isCriteriaMet;
            DurationLessExclusions = durationLessExclusions;
        }

        public MonitoringCriteria()
        {
        }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        public TimeSpan MaxInterval { get; private set; }

        public int? MaxConcurrent { get; private set; }

        public double? PVC { get; private set; }

        public CriteriaMet CriteriaMet { get; private set; }

        public TimeSpan DurationLessExclusions { get; private set; }
    }
}
