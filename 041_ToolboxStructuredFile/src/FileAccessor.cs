using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Toolbox.StructuredFile
{
    /// <summary>
    /// Owns the file of a StructuredFileStream. Layout: the 16-byte file-type guid, then partitions.
    /// A partition is a header (long offset of the next partition of the same stream, 0 for none;
    /// long stream length, used in the first partition only) followed by the stream's partition size
    /// of data. Stream 0 is the directory, its first partition right after the guid; it holds one
    /// record per stream (name, id, partition size, offset of the first partition). Stream locks are
    /// byte-range locks far beyond the data, one byte per stream id, so they block no reads or writes.
    /// </summary>
    public class FileAccessor
    {
        public enum lockType
        {
            Exclusive
        }

        public class StreamParams
        {
            public string Name { get; set; }
            public int StreamID { get; set; }
            public long DefaultPartitionSize { get; set; }
            internal long FirstPartition { get; set; }
        }

        internal const long PartitionHeaderSize = 16;
        private const long _fileHeaderSize = 16;
        private const long _directoryPartitionSize = 4096;
        private const long _lockRegionBase = 0x7FFF000000000000;

        private Guid _fileTypeGuid;
        private FileOptions _fileOptions;
        private FileStream _file;
        private PartStream _directory;
        private List<StreamParams> _streams = new List<StreamParams>();

        public FileAccessor(Guid fileTypeGuid, FileOptions options)
        {
            _fileTypeGuid = fileTypeGuid;
            _fileOptions = options;
        }

        public bool ReadOnly { get; private set; }

        public IEnumerable<StreamParams> Streams => _streams;

        /// <summary>
        /// Create the file with its guid and an empty directory
        /// </summary>
        public void New(string filename, bool overwrite)
        {
            _file = new FileStream(filename, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.ReadWrite,
                FileShare.ReadWrite, 4096, _fileOptions);
            _file.Write(_fileTypeGuid.ToByteArray(), 0, 16);
            _file.SetLength(_fileHeaderSize + PartitionHeaderSize + _directoryPartitionSize);
            _directory = new PartStream(this, "", 0, _directoryPartitionSize);
        }

        /// <summary>
        /// Open an existing file; a file of another type is refused
        /// </summary>
        public void Open(string filename, bool readOnly, bool allowOthersToWrite)
        {
            ReadOnly = readOnly;
            _file = new FileStream(filename, FileMode.Open, readOnly ? FileAccess.Read : FileAccess.ReadWrite,
                allowOthersToWrite ? FileShare.ReadWrite : FileShare.Read, 4096, _fileOptions);

            byte[] guid = new byte[16];
            if (_file.Read(guid, 0, 16) != 16 || new Guid(guid) != _fileTypeGuid)
            {
                _file.Close();
                throw new InvalidDataException("File " + filename + " is not a structured file of type " + _fileTypeGuid);
            }

            _directory = new PartStream(this, "", 0, _directoryPartitionSize);
            _ReadDirectory();
        }

        /// <summary>
        /// Add a stream to the directory and give it its first partition; returns its id
        /// </summary>
        public int RegisterStream(string name, long defaultPartitionSize)
        {
            using (_directory.GetStreamLock(lockType.Exclusive))
            {
                _ReadDirectory();

                var p = new StreamParams
                {
                    Name = name,
                    StreamID = _streams.Count + 1,
                    DefaultPartitionSize = defaultPartitionSize,
                    FirstPartition = AllocatePartition(defaultPartitionSize)
                };

                var ms = new MemoryStream();
                var w = new BinaryWriter(ms, Encoding.UTF8);
                w.Write(p.Name);
                w.Write(p.StreamID);
                w.Write(p.DefaultPartitionSize);
                w.Write(p.FirstPartition);
                w.Flush();

                _directory.Position = _directory.Length;
                _directory.Write(ms.GetBuffer(), 0, (int)ms.Length);
                _streams.Add(p);

                return p.StreamID;
            }
        }

        public void Flush(bool toDisk)
        {
            _file.Flush(toDisk);
        }

        public void Close()
        {
            _file.Close();
        }

        private void _ReadDirectory()
        {
            var r = new BinaryReader(new MemoryStream(_directory.RefreshRead()), Encoding.UTF8);
            _streams = new List<StreamParams>();

            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                _streams.Add(new StreamParams
                {
                    Name = r.ReadString(),
                    StreamID = r.ReadInt32(),
                    DefaultPartitionSize = r.ReadInt64(),
                    FirstPartition = r.ReadInt64()
                });
            }
        }

        internal long GetFirstPartition(int streamId)
        {
            return streamId == 0 ? _fileHeaderSize : _streams.Find(s => s.StreamID == streamId).FirstPartition;
        }

        /// <summary>
        /// Append an empty partition at the end of the file; returns the offset of its header
        /// </summary>
        internal long AllocatePartition(long size)
        {
            using (_directory.GetStreamLock(lockType.Exclusive))
            {
                lock (_file)
                {
                    long offset = _file.Length;
                    _file.SetLength(offset + PartitionHeaderSize + size);
                    return offset;
                }
            }
        }

        internal int ReadAt(long position, byte[] buffer, int offset, int count)
        {
            lock (_file)
            {
                _file.Position = position;
                return _file.Read(buffer, offset, count);
            }
        }

        internal void WriteAt(long position, byte[] buffer, int offset, int count)
        {
            lock (_file)
            {
                _file.Position = position;
                _file.Write(buffer, offset, count);
            }
        }

        internal long ReadLong(long position)
        {
            byte[] b = new byte[8];
            ReadAt(position, b, 0, 8);
            return BitConverter.ToInt64(b, 0);
        }

        internal void WriteLong(long position, long value)
        {
            WriteAt(position, BitConverter.GetBytes(value), 0, 8);
        }

        /// <summary>
        /// Take the stream's byte-range lock, waiting while another process holds it. A read-only
        /// file writes nothing and takes no range lock.
        /// </summary>
        internal void LockRegion(int streamId)
        {
            while (!ReadOnly)
            {
                try
                {
                    _file.Lock(_lockRegionBase + streamId, 1);
                    return;
                }
                catch (IOException)
                {
                    Thread.Sleep(1);
                }
            }
        }

        internal void UnlockRegion(int streamId)
        {
            if (!ReadOnly)
                _file.Unlock(_lockRegionBase + streamId, 1);
        }
    }
}
