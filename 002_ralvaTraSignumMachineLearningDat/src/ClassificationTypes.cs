/*
 * Fixed GUID identifiers for signal classification categories, each exposed as a static property.
 * Every read builds a new Guid from its string, so repeated reads return equal values.
 */
using System;

namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// The set of classification types
    /// </summary>
    public static class ClassificationTypes
    {
        public static Guid Blink => new Guid("E2007936-C44F-441B-A1FB-C2514E1DDDAA");
        public static Guid Seizure => new Guid("7ECDADAF-AEB7-4AA5-AF30-36E4E286D380");
        public static Guid FENVEZA => new Guid("62951EA2-07B0-4DD8-8153-2A7FC1669413");
        public static Guid ECG => new Guid("7BFD3868-CFEC-4BDA-BA0D-37F06B57FCE4");
        public static Guid LeadMovement=>new Guid("CA43371B-3988-4884-871A-33CEC63214D7");
        public static Guid Spike => new Guid("6549965D-D816-49D7-B925-9D26114C9D00");
        public static Guid Noise => new Guid("9295BD2B-C54A-44EE-93AB-CB93C0CBCAE9");
        /// <summary>
        /// Braced and unbraced strings both parse to a plain Guid; the braces are not part of the
        /// value and do not affect comparison.
        /// </summary>
        public static Guid Hz50 => new Guid("{89B697A5-F916-43E3-92B3-57EEC42C18D0}");
        public static Guid TransientArtifact => new Guid("{449DD713-9EB1-42DA-83E3-1AF209CE4E25}");
        public static Guid SlowArtifact => new Guid("{964C38C6-4192-4604-895B-E1E2EC12D09B}");
    }
}
