/*
 * Data-contract shapes for a Glacier vault inventory: a vault ARN, the inventory date and a list
 * of archives, each with ID, description, creation date, size and SHA-256 tree hash. Every member
 * except the list is a string, so dates and sizes are kept as text and never parsed here.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Toolbox.Utils.AmazonServices
{
    [DataContract()]
    public class GlacierArchiveDescription
    {
        [DataMember()]
        public string ArchiveId { get; set; }
        [DataMember()]
        public string ArchiveDescription { get; set; }
        [DataMember()]
        public string CreationDate { get; set; }
        [DataMember()]
        public string Size { get; set; }
        [DataMember()]
        public string SHA256TreeHash { get; set; }
    }

    [DataContract()]
    public class VaultDescription
    {
        [DataMember()]
        public string VaultARN { get; set; }
        [DataMember()]
        public string InventoryDate { get; set; }
        [DataMember()]
        public List<GlacierArchiveDescription> ArchiveList { get; set; }
    }
}
