/*
 * Holds one annotation's id, name, description, timestamp, offset from start and duration as a
 * plain settable data object.
 */
using System;

namespace CentrumAPI
{
    public class AnnotationData
    {
        public Guid AnnotationId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime Timestamp { get; set; }

        public TimeSpan TimestampFromStart { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
