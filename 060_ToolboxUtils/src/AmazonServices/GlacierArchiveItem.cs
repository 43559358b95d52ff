/*
 * Holds the name and size in bytes of one Glacier archive.
 */
namespace Toolbox.Utils.AmazonServices {
    public class GlacierArchiveItem {
        public string ArchiveName { get; set; }

        public long SizeInBytes { get; set; }
    }
}
