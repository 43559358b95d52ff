/*
 * Writes timestamped text lines to a log file that is created on the first write and kept open for
 * the life of the process. EnsureOpen creates the folder and a file named from the current date
 * and time. If that fails, the error is swallowed, the line is dropped, and each later call tries
 * to open the file again. Writes are serialized on mLock, and the stream is flushed either on
 * request or when a write arrives after the 10-second flush deadline has passed.
 */
using System;
using System.IO;

namespace WiBNAccess
{
    /// <summary>
    /// EventTime is taken from the local clock at construction. NotifyUser defaults to false, and
    /// Ex stays null unless set afterwards.
    /// </summary>
    public class SoltezaErrorEventArgs : EventArgs
    {
        public DateTime EventTime;
        public uint SecsElapsed;
        public string Message;
        public string Location;
        public bool NotifyUser;
        public Exception Ex;

        public SoltezaErrorEventArgs(uint secsElapsed, string message)
        {
            SecsElapsed = secsElapsed;
            Message = message;
            EventTime = DateTime.Now;
            Location = "";
        }

        public SoltezaErrorEventArgs(uint secsElapsed, string message, bool notifyUser)
        {
            SecsElapsed = secsElapsed;
            Message = message;
            EventTime = DateTime.Now;
            Location = "";
            NotifyUser = notifyUser;
        }

        public SoltezaErrorEventArgs(uint secsElapsed, string message, string location, bool notifyUser)
        {
            SecsElapsed = secsElapsed;
            Message = message;
            EventTime = DateTime.Now;
            Location = location;
            NotifyUser = notifyUser;
        }
    }

    public class SoltezaLogger
    {
        const string kPath = @"C:\WiBN_Logs";
        static StreamWriter mStrm = null;
        static string mFileName = null;
        static DateTime mDtNextFlush = DateTime.MinValue;
        static readonly object mLock = new object();

        /// <summary>
        /// Event lines are always flushed at once.
        /// </summary>
        public static void AddEventLine(WiBNReadEventArgs args)
        {
            AddLine(args.Description, true);
        }

        public static void AddLine(string str)
        {
            AddLine(str, false);
        }

        public static void AddLineFlush(string str)
        {
            AddLine(str, true);
        }

        public static void AddLine(string str, bool flush)
        {
            string tstamp;
            tstamp = DateTime.Now.ToString("HH:mm:ss.fff ");
            EnsureOpen();
            lock (mLock)
            {
                if (mStrm != null)
                {
                    mStrm.WriteLine(tstamp + str);
                }
                if (flush)
                {
                    Flush();
                }
                else
                {
                    FlushCheck();
                }
            }
        }

        static void EnsureOpen()
        {
            DateTime now = DateTime.Now;
            if (mStrm == null)
            {
                try
                {
                    if (!Directory.Exists(kPath))
                    {
                        Directory.CreateDirectory(kPath);
                    }
                    // The file name has one-second resolution, and the StreamWriter is opened with
                    // append set to false. A second start within the same second therefore
                    // overwrites the earlier file.
                    mFileName = string.Format("{0}\\WiBN {1} {2}.txt",
                                               kPath,
                                               now.ToString("ddMMMyy"),
                                               now.ToString("HH-mm-ss"));
                    mStrm = new StreamWriter(mFileName, false);
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                }
            }
        }

        /// <summary>
        /// Lines written before the deadline stay buffered until a later write passes it or Flush
        /// is called, because nothing flushes on a timer.
        /// </summary>
        static void FlushCheck()
        {
            if (mStrm == null) return;
            if (DateTime.Now > mDtNextFlush)
            {
                Flush();
            }
        }

        public static void Flush()
        {
            if (mStrm == null) return;
            mStrm.Flush();
            // Starts a new 10-second window from this flush. mDtNextFlush begins at MinValue, so
            // the first unforced write flushes immediately.
            mDtNextFlush = DateTime.Now.AddSeconds(10.0);
        }
    }
}
