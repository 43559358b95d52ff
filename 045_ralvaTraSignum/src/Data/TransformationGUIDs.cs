/*
 * Fixed Guid identifiers, one per named transformation or event/hypnogram category, held as static
 * readonly fields so callers compare against shared values.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public static class TransformationGUIDs
    {
        /// <summary>
        /// This run of fields shares one Guid prefix and differs only in the final digits of the
        /// last group.
        /// </summary>
        public static readonly Guid MA = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E72");
        public static readonly Guid RAV = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E73");
        public static readonly Guid PSD = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E74");
        public static readonly Guid PSADR = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E75");
        public static readonly Guid BSR = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E76");
        public static readonly Guid General = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E77");
        public static readonly Guid BPM = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E78");
        public static readonly Guid IBI = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E79");
        public static readonly Guid NLEO = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E80");
        public static readonly Guid RASSYM = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E81");
        public static readonly Guid BAI = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E82");
        public static readonly Guid aFENVEZA = new Guid("F1055708-D257-4EA9-B3FD-A30DBB869E83");
        /// <summary>
        /// Guid parsing ignores letter case, so these lowercase strings give the same values as
        /// identically spelled uppercase text passed to the constructor.
        /// </summary>
        public static readonly Guid HR = Guid.Parse("f1055708-d257-4ea9-b3fd-a30dbb869e84");
        public static readonly Guid RR = Guid.Parse("f1055708-d257-4ea9-b3fd-a30dbb869e85");
        public static readonly Guid HBSN = Guid.Parse("f1055708-d257-4ea9-b3fd-a30dbb869e87");
        public static readonly Guid HSD = Guid.Parse("f1055708-d257-4ea9-b3fd-a30dbb869e88");
        public static readonly Guid BP = new Guid("8A1EADCF-9BD0-45EB-A49A-D3EF9BD9DFC1");

        /// <summary>
        /// Event and hypnogram identifiers, unrelated in form to the transformation group above.
        /// </summary>
        public static readonly Guid DurationEvents = new Guid("65BD6DAB-0160-4710-9DAC-D8FCE49ABD51");
        public static readonly Guid MomentEvents = new Guid("2D3E8A6D-CF7C-4BB5-A327-EDB1444E07D7");
        public static readonly Guid SleepEvents = new Guid("EBD01F5F-A8FD-4129-B09C-F0C2298B5448");
        public static readonly Guid Hypnogram = new Guid("B66C3605-FCE4-4EB3-A64F-FD772A6C17F5");
    }  
}
