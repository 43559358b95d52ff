/*
 * Holds fixed Guid values as static readonly fields in two static classes, which together act as a
 * shared catalogue of identifiers for other code to look up or compare against. Nothing in this
 * file reads them; they only supply stable values.
 */
using System;

namespace ralvaTra.Patient.Data.HL7
{
    public static class MiscDefines
    {
        /// <summary>
        /// Each Guid is parsed from its string once, when the class is first initialized. Because
        /// these are readonly fields rather than constants, they cannot be used as switch case
        /// labels or attribute arguments.
        /// </summary>
        public static readonly Guid ListeningPort = new Guid("056BB8E0-085D-4B4B-8009-F7C5E5EA9C30");
        public static readonly Guid ListeningAddress = new Guid("F8D81713-379B-48AD-9563-0B4D0A59DDF9");
        public static readonly Guid UserSR = new Guid("30AA7659-7E12-4546-AE9E-673E52ADCF40");
        public static readonly Guid SendResponse = new Guid("A5CCA37E-BC84-43B7-974A-FD5871D51BF4");
        /// <summary>
        /// The Guid string parser ignores hex letter case, so the lowercase strings here produce
        /// ordinary Guids that compare the same way as the uppercase ones.
        /// </summary>
        public static readonly Guid DeleteOldMessageDays = new Guid("74357b36-5db7-4702-8604-10a581e26a6d");
        public static readonly Guid AckMessageTimeOut = new Guid("7463584e-c203-4ee1-ac2c-2f8f727a9adc");
        public static readonly Guid SendQuery = new Guid("b4045b81-6a62-483a-858f-9b24d43d0c71");

        public static readonly Guid HL7Version = new Guid("221A7757-0FDB-4932-8A79-71E0A6761833");
        public static readonly Guid HL7DateConvention = new Guid("BB10496C-097D-4346-8F51-24D4ED023687");
        public static readonly Guid HL7MessageFromId = new Guid("E8954782-989E-41CE-879C-879B52F38184");
        public static readonly Guid HL7Splitters = new Guid("843C4672-0B77-42D2-B697-550EDA14D962");
        public static readonly Guid HL7Debugging = new Guid("01ABC9D8-7E09-4AB0-B88D-D6CB91993FD9");
        public static readonly Guid HL7PublishedReportPath = new Guid("B1A544CF-AF69-4F6C-A920-476008BB8046");

        public static readonly Guid NumberOfRetries = new Guid("5CD6725E-5B1A-47A6-BF64-D21900130560");
    }

    /// <summary>
    /// Kept apart from MiscDefines but built the same way: three readonly Guids parsed once at type
    /// initialization.
    /// </summary>
    public static class Parameters
    {
        public static readonly Guid MajorVersion = new Guid("DC0E8B65-699F-4826-BBAB-2B3003CF3A85");
        public static readonly Guid MinorVersion = new Guid("C17731E2-28DB-4432-A069-529F25ED176D");
        public static readonly Guid RevisionVersion = new Guid("30402eb2-a8c2-4cae-8b4a-876a9078f137");
    }
}
