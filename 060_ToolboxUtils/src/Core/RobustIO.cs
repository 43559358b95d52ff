using System;
using System.IO;
using System.Threading;
using log4net;

namespace Toolbox.Utils
{
    /// <summary>
    /// File operations that ride out short-lived locks (virus scanners, a closing writer): each
    /// failed try is logged and repeated after a second, up to the given number of retries; the
    /// last error is thrown.
    /// </summary>
    public static class RobustIO
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RobustIO));
        private static readonly TimeSpan _retryInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Flags of the Win32 MoveFileEx call; Delayed (MOVEFILE_DELAY_UNTIL_REBOOT) deletes or
        /// moves the file at the next start of Windows.
        /// </summary>
        [Flags]
        public enum MoveFileFlags : uint
        {
            ReplaceExisting = 0x1,
            CopyAllowed = 0x2,
            Delayed = 0x4,
            WriteThrough = 0x8,
        }

        public static void CopyFile(string source, string destination, int retries, bool overwrite)
        {
            _Retry(() => File.Copy(source, destination, overwrite), retries, "Copy " + source + " to " + destination);
        }

        public static void CreateDirectory(string path, int retries)
        {
            _Retry(() => Directory.CreateDirectory(path), retries, "Create directory " + path);
        }

        private static void _Retry(Action action, int retries, string what)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception e) when ((e is IOException || e is UnauthorizedAccessException) && attempt < retries)
                {
                    _logger.Warn(what + " failed (try " + (attempt + 1) + "), retrying", e);
                    Thread.Sleep(_retryInterval);
                }
            }
        }
    }

    public static class ByteExtensions
    {
        /// <summary>
        /// Reads DataContract XML made by Tools.DataContractSerialize back into a T.
        /// </summary>
        public static T To<T>(this byte[] data)
        {
            return Tools.DataContractDeserialize<T>(data);
        }

        /// <summary>
        /// The inverse of To: the DataContract XML of value (the array it is called on is not read).
        /// </summary>
        public static byte[] From<T>(this byte[] data, T value)
        {
            return Tools.DataContractSerialize(value);
        }
    }
}
