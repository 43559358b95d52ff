/*
 * Two exception types: one carries the WorkType of work that is not ready yet, and the other has a
 * fixed message for operations refused in standalone mode.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public class NotReadyException : Exception
    {
        public WorkType WorkType
        {
            get;
            private set;
        }

        public NotReadyException(string msg, WorkType type)
            : base(msg)
        {
            WorkType = type;
        }
    }

    public class NotSupportedInStandaloneException : Exception
    {
        public NotSupportedInStandaloneException()
            : base("This operation cannot be performed in Standalone mode!")
        {
            
        }
    }
}
