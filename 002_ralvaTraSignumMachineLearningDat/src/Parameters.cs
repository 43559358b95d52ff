using System;

namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// Parameters for the program, those that are stored on the database - identified via GUID
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// Database parameter ids under which the version numbers are stored; they must stay fixed
        /// across releases.
        /// </summary>
        public static readonly Guid MajorVersion = new Guid("426DC3F0-999F-4EC7-ACC3-53BC668CA997");
        public static readonly Guid MinorVersion = new Guid("0EFC3A82-3A99-45F3-8E04-707AFCB6E98B");
        public static readonly Guid RevisionVersion = new Guid("30402eb2-a8c2-4cae-8b4a-876a9078f137");
    }
}
