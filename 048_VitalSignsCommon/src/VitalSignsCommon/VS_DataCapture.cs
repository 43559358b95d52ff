/*
 * Records transmitted and received byte chunks into binary files. Each WriteDataChunk call takes
 * one lock and gets the current writer. A new file is opened on first use and again once the
 * current file is more than five minutes old. The call then writes a header followed by the
 * payload. Close releases the writer and file, and any write after it returns at once.
 */
using System;
using System.Text;
using System.IO;

namespace VitalSignsCommon
{
    public class VS_DataCapture
    {
        public VS_DataCapture(string filenameBase)
        {
            _filenameBase = filenameBase;
        }

        /// <summary>
        /// Serializes writes, file rotation and Close across threads.
        /// </summary>
        protected object _lockThis = new object();
        protected string _filenameBase;
        protected bool _isClosed;

        protected DateTime _currentFileStartTime = DateTime.MinValue;
        protected FileStream _currentFile;
        protected BinaryWriter _binaryWriter;
        protected VS_DataCaptureHeader _header;
        /// <summary>
        /// This class must be shut down normally to cleanup files properly.
        /// </summary>
        public void Close()
        {
            lock (_lockThis)
            {
                if (_binaryWriter != null)
                {
                    _binaryWriter.Dispose();
                    _binaryWriter = null;
                }
                if (_currentFile != null)
                {
                    _currentFile.Close();
                    _currentFile = null;
                }
                _isClosed = true;
            }
        }


        public enum ChunkType { TX = 0, RX = 1 };
        /// <summary>
        /// Empty chunks and calls after Close are ignored; if no file can be opened the header
        /// fields are still filled but nothing is written, and other exceptions are logged, not
        /// thrown.
        /// </summary>
        public void WriteDataChunk(ChunkType type, DateTime timeStamp, byte[] buffer, int offset, int count)
        {
            if (count == 0 || _isClosed)
                return;

            lock (_lockThis)
            {
                try
                {
                    BinaryWriter writer = _GetBinaryWriter();
                    _WriteHeader(writer, type, timeStamp, count);
                    if (writer != null)
                    {
                        writer.Write(buffer, offset, count);
                    }
                }
                catch(Exception ex)
                {
                    _logger.Error("WriteDataChunk failed.", ex);
                }
            }
        }

        private BinaryWriter _GetBinaryWriter()
        {
            try
            {
                // _currentFileStartTime starts at DateTime.MinValue, so the first call always
                // takes this branch; with nothing open yet it just falls through to open a file.
                if (DateTime.Now - _currentFileStartTime > TimeSpan.FromMinutes(5))
                {
                    if (_binaryWriter != null)
                    {
                        // The writer is created with leaveOpen set, so disposing it does not close
                        // the stream; the stream needs its own Close below.
                        _binaryWriter.Dispose();
                        _binaryWriter = null;
                    }
                    if (_currentFile != null)
                    {
                        _currentFile.Close();
                        _currentFile = null;
                    }
                }

                if (_currentFile == null)
                {
                    var filename = _GetNewFilename();
                    // CreateNew throws if a file of that name already exists; the catch then
                    // returns null and _currentFile stays null, so the next chunk tries again.
                    // FileShare.Read lets other readers open the file while it is being written.
                    _currentFile = new FileStream(filename, FileMode.CreateNew,
                    FileAccess.Write, FileShare.Read);

                    _binaryWriter = new BinaryWriter(_currentFile, System.Text.Encoding.UTF8, true);

                    _currentFileStartTime = DateTime.Now;
                }

                return _binaryWriter;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds &lt;CommonApplicationData&gt;\VS_DataCapture\&lt;base&gt;_yyyy_MM_dd_HH_mm_ss.bin
        /// from local time, creating the folder if it does not exist.
        /// </summary>
        private string _GetNewFilename()
        {
            string logEventFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VS_DataCapture");
            if (!Directory.Exists(logEventFolder))
            {
                Directory.CreateDirectory(logEventFolder);
            }

            string dateStr = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
            string fullpath = logEventFolder + @"\" + _filenameBase + "_" + dateStr + ".bin";
            return fullpath;
        }

        /// <summary>
        /// Writes the header fields in this order: the chunk letter 'T' or 'R', then 'X', the byte
        /// count as Int16 and the timestamp's tick count; BinaryWriter stores multi-byte numbers
        /// little-endian.
        /// </summary>
        private void _WriteHeader(BinaryWriter writer, ChunkType type, DateTime timeStamp, int byteCount)
        {
            _header.H1 = (byte)((type == ChunkType.TX) ? 'T' : 'R');
            _header.H2 = (byte)'X';
            _header.DataLen = (Int16)byteCount;
            _header.TimeStampTicks = timeStamp.Ticks;

            if (writer != null)
            {
                writer.Write(_header.H1);
                writer.Write(_header.H2);
                writer.Write(_header.DataLen);
                writer.Write(_header.TimeStampTicks);
            }
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(VS_DataCapture));
    }
}
