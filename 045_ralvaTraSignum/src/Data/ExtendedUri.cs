/*
 * Pairs a Uri with a Guid in a data-contract type so both are serialized together; the
 * ToExtendedUri extension builds one from an existing Uri and an id.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class ExtendedUri
    {
        public ExtendedUri(Uri uri)
        {
            Uri = uri;
        }

        [DataMember]
        public Guid UniqueId { get; set; }

        [DataMember]
        public Uri Uri { get; set; }
    }

    public static class UriExtension
    {
        public static ExtendedUri ToExtendedUri(this Uri uri, Guid uniqueId)
        {
            var extendedUri = new ExtendedUri(uri)
            {
                UniqueId = uniqueId
            };
            return extendedUri;
        }
    }
}
