/*
 * IInfoBase entry carrying a NotchFrequency value under the fixed NotchFrequencyInfo type id.
 */
using System;

namespace ralvaTra.Patient.Extensions
{
    public class NotchFrequencyInfo : IInfoBase
    {
        public Guid InfoType
        {
            get { return ExtensionInfoTypes.NotchFrequencyInfo; }
        }

        public string UniqueId
        {
            // Generates a fresh GUID on every read, so two reads never return the same id.
            get { return Guid.NewGuid().ToString(); }
        }

        public NotchFrequency NotchFrequency { get; set; }

        public NotchFrequencyInfo() { }

        public NotchFrequencyInfo(NotchFrequency freq)
        {
            this.NotchFrequency = freq;
        }
    }
}
