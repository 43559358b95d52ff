/*
 * Builds an exception whose message is the text loaded for a resource key, formatted with the
 * given arguments, and keeps the key and arguments so LocalizedMessage can load and format them
 * again.
 */
using System;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data.Exceptions
{
    public class LocalizedException : Exception
    {
        public object[] Params { get; private set; }
        public string ResourceKey { get; private set; }
        public string LocalizedMessage
        {
            get
            {
                return string.Format(StringLoader.LoadString(ResourceKey), Params);
            }
        }

        public LocalizedException(string resourceKey, params object[] parameters)
            : base(string.Format(StringLoader.LoadString(resourceKey), parameters))
        {
            ResourceKey = resourceKey;
            Params = parameters;
        }

    }
}
