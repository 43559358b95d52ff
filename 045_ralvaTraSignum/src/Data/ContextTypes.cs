using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// ContextTypes er en samling medlemmer der beskriv context, hvori de forskellige begivenheder, events og ændringer i systemet skal behandles.
    /// </summary>
    public static class ContextTypes
    {
        /// <summary>
        /// Same Guid value as DatasourceTypes.TransformationData; the two must be kept identical if
        /// either changes.
        /// </summary>
        public static readonly Guid Transformation = new Guid("C135950C-81CB-4E02-BCC5-E2BA67992009");
        public static readonly Guid Event = new Guid("F0512E96-6AE1-4085-9717-B0D6D972B5F9");
        public static readonly Guid VideoSync = new Guid("C759E736-55D9-4e57-B0D4-D43362A09F7E");

        /// <summary>
        /// AllMontageTypes builds a new array on every call, so changing the returned array does
        /// not affect later calls. RawDataMontage is not part of it.
        /// </summary>
        /// <summary>
        /// Montage index of a montage that belongs to no sleep stage.
        /// </summary>
        public static class StageTypeId
        {
            public const int None = 0;
        }

        public static class MontageTypeId
        {
            /// <summary>
            /// Array that contains all allowed montage types
            /// </summary>
            public static Guid[] AllMontageTypes { get { return new Guid[] { ReviewMontage, OverviewMontage }; } }

            /// <summary>
            /// Montage type review
            /// </summary>
            public static readonly Guid ReviewMontage = new Guid("F1DC5F99-9EF8-40d8-802F-FD45B6B09659");
            /// <summary>
            /// Montage type overview
            /// </summary>
            public static readonly Guid OverviewMontage = new Guid("BFE84239-A4BC-4225-9462-2CF1D9FBF20B");
            /// <summary>
            /// Montage type raw
            /// </summary>
            public static readonly Guid RawDataMontage = new Guid("50F7101C-E204-4E97-87C5-35AC07FAD262");
        }
    }
}
