/*
 * Returns true only when obj's exact runtime type is FenmerioException; derived types give false,
 * and a null obj throws.
 */
using System;

namespace Toolbox.Utils
{
    public static class FenmerioCheckType
    {
        public static bool IsFenmerioException(object obj)
        {
            Type t = obj.GetType();

            if(t == typeof(FenmerioException))
                return true;

            return false;
        }
    }
}
