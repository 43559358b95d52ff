/*
 * Holds two file-name suffix constants, ".ready" and ".mp4ready"; the class declares nothing else.
 */
using System.Security.Policy;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    public static class ReadyToTransferExtensions
    {
        public const string Ready = ".ready";
        public const string Mp4Ready = ".mp4ready";
    }
}
