/*
 * Serializable context records stored with an exam: the amplitude map scale, and per-trace areas
 * for frequency and Fenveza measurements, each area placed by trace name, start time and duration.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class AmplitudeMapContext
    {
        public AmplitudeMapContext(double scale)
        {
            MinMaxScaleValue = scale;
        }

        [DataMember]
        public double MinMaxScaleValue { get; set; }
    }

    [DataContract]
    public class FrequencyMeasurementsContext
    {
        /// <summary>
        /// Keeps the given areas array itself, so later changes made by the caller show through.
        /// </summary>
        public FrequencyMeasurementsContext(double frequencyResolution, Area[] areas)
        {
            FrequencyResolution = frequencyResolution;
            Areas = areas;
        }

        [DataMember]
        public double FrequencyResolution { get; set; }

        [DataMember]
        public Area[] Areas { get; set; }

        /// <summary>
        /// The nested area types carry DataMember properties; the Fenveza version below adds two
        /// optional point indices.
        /// </summary>
        public class Area
        {
            [DataMember]
            public string TraceName { get; set; }

            [DataMember]
            public DateTime StartTime { get; set; }

            [DataMember]
            public double Duration { get; set; }
        }
    }

    [DataContract]
    public class FenvezaMeasurementsContext
    {
        public FenvezaMeasurementsContext(Area[] areas)
        {
            Areas = areas;
        }

        [DataMember]
        public Area[] Areas { get; set; }

        public class Area
        {
            [DataMember]
            public string TraceName { get; set; }

            [DataMember]
            public DateTime StartTime { get; set; }

            [DataMember]
            public double Duration { get; set; }

            /// <summary>
            /// Null when no point index is given.
            /// </summary>
            [DataMember]
            public int? Point1Index { get; set; }

            [DataMember]
            public int? Point2Index { get; set; }
        }
    }
}
