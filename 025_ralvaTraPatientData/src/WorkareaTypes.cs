/*
 * Fixed identifiers for kinds of workarea. Each getter builds a new Guid from its constant text on
 * every read; Guid is a value type, so the results compare equal with == across calls.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public static class WorkareaTypes
    {
        /// <summary>
        /// Active
        /// </summary>
        public static Guid Active { get { return new Guid("26B98CDF-F8D1-445E-A087-70BF539614DB"); } }
        /// <summary>
        /// Archive
        /// </summary>
        public static Guid Archive { get { return new Guid("789AE44A-8BAF-404A-ADE8-2FC15F333FA5"); } }
        /// <summary>
        /// Video
        /// </summary>
        public static Guid Video { get { return new Guid("F0669B8B-8DF5-4623-886E-C3490E5E0221"); } }
        /// <summary>
        /// Glacier
        /// </summary>
        public static Guid Glacier { get { return new Guid("2F93AD5C-85B2-4E1F-A622-83366FF1E15F");}}
    }
}
