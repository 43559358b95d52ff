/*
 * Pairs a host id and name with an authenticated host id and name for DataContract serialization;
 * either id may be null.
 */
using System;
using System.Runtime.Serialization;

namespace Toolbox.Utils.SelraLor
{
    [DataContract]
    public struct AmpHostInfo
    {
        [DataMember]
        public Guid? host_id;

        [DataMember]
        public string host_name;

        [DataMember]
        public Guid? authenticated_host_id;

        [DataMember]
        public string authenticated_host_name;
    }
}
