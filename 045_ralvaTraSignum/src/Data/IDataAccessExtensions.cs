using System;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    public static class IDataAccessExtensions
    {
        /// <summary>
        /// Reads the info of a kind that an exam holds once (segments, events, ...): no unique id.
        /// </summary>
        public static IInfoBase ReadInfo(this IDataAccess dataAccess, Guid infoType)
        {
            return dataAccess.ReadInfo(infoType, Guid.Empty);
        }
    }
}
