/*
 * File helpers for state kept between runs: each joins its file name onto one fixed client
 * directory and retries a failing operation up to five times, sleeping 10 ms after each failure
 * and logging it at Debug. They cover single text values, raw bytes, structs and packets through
 * Serialization, and a sample counter stored with a timestamp. When every attempt fails they log
 * an error and return a default, null or false instead of throwing.
 */
using System;
using SelraLor.Packets;
using System.IO;
using log4net;

namespace SelraLor
{
    internal static class ReadWriteToFile
    {
        /// <summary>
        /// Every helper below joins its file name onto this directory.
        /// </summary>
        public const string ClientDirectoryPath = @"C:\ProgramData\Fenmerio\Config\Client";
        private static ILog _logger = log4net.LogManager.GetLogger(typeof(ReadWriteToFile));

        /// <summary>
        /// Each failed attempt sleeps _msBetweenReadWriteAttempts ms, so at most about 50 ms of
        /// waiting passes before a helper gives up.
        /// </summary>
        private static int _fileAccessAttempts = 5;
        private static int _msBetweenReadWriteAttempts = 10;

        /// <summary>
        /// Reads the first line and converts it to T; any exception, from opening or converting,
        /// counts as a failed attempt, and after five defaultValue is returned. An empty file gives
        /// a null line, which converts to null for a reference type and throws for a value type,
        /// ending in defaultValue.
        /// </summary>
        internal static T ReadFromFile<T>(string fileName, T defaultValue)
        {
            string filename = Path.Combine(ClientDirectoryPath, fileName);
            int attemptCount = 0;
            while (attemptCount < _fileAccessAttempts)
            {
                try
                {
                    // OpenOrCreate creates a missing file, and FileShare.Read lets other readers
                    // open it at the same time.
                    using (FileStream f = File.Open(filename, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(f))
                        {
                            return (T)Convert.ChangeType(streamReader.ReadLine(), typeof(T));
                        }
                    }
                }
                catch (Exception e)
                {
                    attemptCount++;
                    string message = "Unable to open file: " + filename + " for reading";
                    _logger.Debug(message, e);
                    System.Threading.Thread.Sleep(_msBetweenReadWriteAttempts);
                }
            }
            string errorMessage = "Unable to open file: " + filename + " for reading";
            _logger.Error(errorMessage);
            return defaultValue;
        }

        /// <summary>
        /// Writes value and a newline from the start of the file; FileShare.None keeps other
        /// openers out during the write, and their opens fail into their own retries.
        /// </summary>
        internal static void WriteToFile(string fileName, string value)
        {
            string filename = Path.Combine(ClientDirectoryPath, fileName);
            int attemptCount = 0;
            while (attemptCount < _fileAccessAttempts)
            {
                try
                {
                    using (FileStream f = File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        using (StreamWriter streamwriter = new StreamWriter(f))
                        {
                            streamwriter.WriteLine(value);
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    attemptCount++;
                    string message = "Unable to open file: " + filename + " for writing";
                    _logger.Debug(message, e);
                    System.Threading.Thread.Sleep(_msBetweenReadWriteAttempts);
                }
            }
            string errorMessage = "Unable to open file: " + filename + " for writing.";
            _logger.Error(errorMessage);
        }

        /// <summary>
        /// Parses the bytes with Serialization.Parse and casts to T through object; null bytes,
        /// from a missing or unreadable file, give defaultValue.
        /// </summary>
        internal static T ReadPacket<T>(string fileName, T defaultValue)
        {
            byte[] data = ReadByteArrayFromFile(fileName);
            if (data != null)
            {
                return (T)(object)Serialization.Parse(data);
            }
            return defaultValue;
        }

        /// <summary>
        /// Same as ReadPacket but for a struct, through Serialization.Deserialize.
        /// </summary>
        internal static T ReadStructFromFile<T>(string filename, T defaultValue) where T : struct
        {
            byte[] data = ReadByteArrayFromFile(filename);
            if (data != null)
            {
                return Serialization.Deserialize<T>(data);
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns false when every write attempt failed.
        /// </summary>
        internal static bool WriteStructToFile<T>(T data_struct, string filename) where T : struct
        {
            return WriteByteArrayToFile(Serialization.Serialize<T>(data_struct), filename);
        }

        /// <summary>
        /// Serializes through PacketToArray with type T; the write result is not returned.
        /// </summary>
        internal static void WritePacket<T>(IPayload packet, string fileName)
        {
            WriteByteArrayToFile(Serialization.PacketToArray<T>(packet), fileName);
        }

        internal static bool WriteByteArrayToFile(byte[] data_array, string fileName)
        {
            string filename = Path.Combine(ClientDirectoryPath, fileName);
            int attemptCount = 0;
            while (attemptCount < _fileAccessAttempts)
            {
                try
                {
                    // Writes from offset 0, then sets the file length to the array length so no
                    // tail of the previous contents remains.
                    using (FileStream f = File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        // Writes from offset 0, then trims the file to the array length.
                        f.Write(data_array, 0, data_array.Length);
                        f.SetLength(data_array.Length);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    attemptCount++;
                    string message = "Unable to open file: " + filename + " for writing";
                    _logger.Debug(message, e);
                    System.Threading.Thread.Sleep(_msBetweenReadWriteAttempts);
                }
            }
            string errorMessage = "Unable to open file: " + filename + " for writing.";
            _logger.Error(errorMessage);
            return false;
        }

        /// <summary>
        /// A missing file returns null at once, with a warning and no retries; otherwise the whole
        /// file is read in one Read call, with up to five attempts.
        /// </summary>
        internal static byte[] ReadByteArrayFromFile(string fileName)
        {
            string filename = Path.Combine(ClientDirectoryPath, fileName);
            if (!File.Exists(filename))
            {
                _logger.Warn("File does not exists: " + fileName);
                return null;
            }
            int attemptCount = 0;
            while (attemptCount < _fileAccessAttempts)
            {
                try
                {
                    using (FileStream f = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        byte[] data = new byte[f.Length];
                        f.Read(data, 0, (int)f.Length);
                        return data;
                    }
                }
                catch (Exception e)
                {
                    attemptCount++;
                    string message = "Unable to open file: " + filename + " for reading";
                    _logger.Debug(message, e);
                    System.Threading.Thread.Sleep(_msBetweenReadWriteAttempts);
                }
            }
            string errorMessage = "Unable to open file: " + filename + " for reading";
            _logger.Error(errorMessage);
            return null;
        }

        /// <summary>
        /// Reads the counter from the first line and the timestamp, as DateTime ticks, from the
        /// second, the format WriteLatestSampleCounterToFile writes. If every open fails or the
        /// second line does not parse, it returns (0, DateTime.MinValue); an unparsable first line
        /// leaves the counter at 0.
        /// </summary>
        internal static Tuple<ulong, DateTime> GetSampleCounterFromFile(int latestSamplingRate, string filename, bool isCalculateOnFailNeeded = true)
        {
            ulong sampleCounter = 0;
            DateTime timestamp = DateTime.MinValue;
            long readTimestamp = -1;
            bool failedRead = false;

            filename = Path.Combine(ClientDirectoryPath, filename);

            int attemptCount = 0;
            while (attemptCount < _fileAccessAttempts)
            {
                try
                {
                    using (FileStream f = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(f))
                        {
                            UInt64.TryParse(streamReader.ReadLine(), out sampleCounter);

                            if (Int64.TryParse(streamReader.ReadLine(), out readTimestamp))
                            {
                                timestamp = new DateTime(readTimestamp);
                            }
                            failedRead = false;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    failedRead = true;
                    attemptCount++;
                    string message = "Unable to open file: " + filename + " for reading";
                    _logger.Debug(message, e);
                    System.Threading.Thread.Sleep(_msBetweenReadWriteAttempts);
                }
            }

            if (failedRead || readTimestamp == -1)
            {
                _logger.Error("Unable to read LatestSampleCounter from programdata.");
                return Tuple.Create((ulong)0, DateTime.MinValue);
            }

            // Extrapolates: adds the samples the given rate would have produced since the stored
            // time, and the timestamp becomes the current local time. Example: counter 10000
            // stored 2.5 s ago at rate 500 gives 10000 + round(2500 * 500 / 1000) = 11250.
            if (isCalculateOnFailNeeded)
            {
                DateTime prevStampTime = new DateTime(readTimestamp);
                TimeSpan howLongSinceLastTick = DateTime.Now - prevStampTime;

                timestamp = prevStampTime + howLongSinceLastTick;

                return Tuple.Create((ulong)(sampleCounter + (ulong)Math.Round(howLongSinceLastTick.TotalMilliseconds * latestSamplingRate / 1000.0)), timestamp);
            }

            return Tuple.Create(sampleCounter, timestamp);
        }

        /// <summary>
        /// Writes the counter and the timestamp ticks on two lines; File.Open with only a mode
        /// opens for read and write with no sharing.
        /// </summary>
        internal static void WriteLatestSampleCounterToFile(ulong counter, string filename, DateTime timestamp)
        {

            filename = Path.Combine(ClientDirectoryPath, filename);
            int attemptCount = 0;
            while (attemptCount < _fileAccessAttempts)
            {
                try
                {
                    using (FileStream f = File.Open(filename, FileMode.OpenOrCreate))
                    {
                        using (StreamWriter streamwriter = new StreamWriter(f))
                        {
                            string counterStr = counter.ToString();
                            streamwriter.WriteLine(counterStr);
                            string timestampStr = timestamp.Ticks.ToString();
                            streamwriter.WriteLine(timestampStr);
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    attemptCount++;
                    string message = "Unable to write Latest sample counter file: " + filename;
                    _logger.Debug(message, e);
                    System.Threading.Thread.Sleep(_msBetweenReadWriteAttempts);
                }
            }
            _logger.Error("Unable to write sample counter to file:" + filename);
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so that case is logged as deleted too;
        /// other failures are retried.
        /// </summary>
        public static void Remove(string name)
        {
            string filename = Path.Combine(ClientDirectoryPath, name);
            int attemptCount = 0;
            while (attemptCount < _fileAccessAttempts)
            {
                try
                {
                    File.Delete(filename);
                    _logger.Info("Deleted file: " + filename);
                    return;
                }
                catch (Exception e)
                {
                    attemptCount++;
                    string message = "Unable to to delete file: " + filename;
                    _logger.Debug(message, e);
                    System.Threading.Thread.Sleep(_msBetweenReadWriteAttempts);
                }
            }
            _logger.Error("Unable to delete file: " + name);
        }

        /// <summary>
        /// Exceptions from the check are logged and reported as false.
        /// </summary>
        public static bool FileExists(string filename)
        {
            try
            {
                return File.Exists(Path.Combine(ClientDirectoryPath, filename));
            }
            catch (Exception e)
            {
                _logger.Error("FileExists failed. Error: ", e);
            }
            return false;
        }

    }
}
