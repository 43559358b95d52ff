using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Enum der beskriver den kilde et display trækker sine data fra.
    /// </summary>
    public static class DatasourceTypes
    {
        /// <summary>
        /// Display viser rå data
        /// </summary>
        public static readonly Guid RawData = new Guid("7A6A7DEE-FD90-4727-B313-4AB0950AE7EA");
        /// <summary>
        /// Display viser en transformation
        /// </summary>
        public static readonly Guid TransformationData = new Guid("C135950C-81CB-4E02-BCC5-E2BA67992009");
    }
}
