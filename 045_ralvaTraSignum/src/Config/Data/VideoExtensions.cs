/*
 * Names the two video file extensions and a label for converting one to the other.
 */
namespace ralvaTra.Signum.Config.Data
{
    public static class VideoExtensions
    {
        public const string AVI = ".avi";
        public const string MP4 = ".mp4";
        public const string AVI2MP4 = AVI + " to " + MP4;

        public static string GetOtherVideoExtension(string old)
        {
            if (old == AVI)
            {
                return MP4;
            }

            if (old == MP4)
            {
                return AVI;
            }

            // The comparison is exact and case-sensitive, so ".AVI" or null comes back unchanged.
            return old;
        }

    }
}
