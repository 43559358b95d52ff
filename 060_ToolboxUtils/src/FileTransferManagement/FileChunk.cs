namespace Toolbox.Utils.FileTransferManagement
{
    /// <summary>
    /// One numbered piece of a file as it goes over IFileStream.UploadFileChunk.
    /// </summary>
    public class FileChunk
    {
        public int ChunkNumber { get; set; }
        public byte[] Data { get; set; }
    }
}
