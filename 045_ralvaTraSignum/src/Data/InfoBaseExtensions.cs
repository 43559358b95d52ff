using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    public static class InfoBaseExtensions
    {
        /// <summary>
        /// The info as the given info class, or null when it is another kind.
        /// </summary>
        public static T As<T>(this IInfoBase info) where T : class, IInfoBase
        {
            return info as T;
        }
    }
}
