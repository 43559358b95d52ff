using ralvaTra.Patient.Extensions;
using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Change presented by change report
    /// </summary>
    public class InfoChangeItem
    {

        /// <summary>
        /// The new info, is null in case of removal
        /// </summary>
        public IInfoBase NewInfo
        {
            get;
            set;
        }

        /// <summary>
        /// The old info, is null in case of addition
        /// </summary>
        public IInfoBase OldInfo
        {
            get;
            set;
        }

        /// <summary>
        /// The time of the change
        /// </summary>
        public DateTime TimeStamp
        {
            get;
            set;
        }

        /// <summary>
        /// Added, Changed or Removed
        /// </summary>
        public InfoChangeType ChangeType
        {
            // Nothing here ties ChangeType to which of NewInfo and OldInfo is set. Callers keep
            // them consistent.
            get;
            set;
        }
    }
}
