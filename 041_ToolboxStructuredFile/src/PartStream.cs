/*
 * Presents one stream of a structured file as a seekable Stream over a linked chain of fixed-size
 * partitions. _partitions caches the chain's header offsets and _length the stored length, and
 * _Refresh reloads both from the file at construction, in RefreshRead and when the outermost lock
 * is taken. Reads and writes map a position to a partition index and an offset inside it. Growing
 * the stream appends and links new partitions through the FileAccessor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Toolbox.StructuredFile
{
    /// <summary>
    /// One named stream of a structured file: a chain of partitions of DefaultPartitionSize bytes,
    /// its length kept in the first partition's header. Writes go straight to the FileAccessor, so
    /// closing the stream after its accessor loses nothing.
    /// </summary>
    public class PartStream : Stream, ILockObject
    {
        private FileAccessor _accessor;
        private int _id;
        private long _partitionSize;
        /// <summary>
        /// File offsets of this stream's partition headers, in chain order. Entry i covers stream
        /// bytes from i*_partitionSize up to the next partition.
        /// </summary>
        private List<long> _partitions = new List<long>();
        private long _length;
        private long _position;
        private object _lockSync = new object();
        /// <summary>
        /// Nesting depth of LockObject calls by the thread holding _lockSync. Only the outermost
        /// call takes and releases the file range lock.
        /// </summary>
        private int _lockCount;

        public PartStream(FileAccessor accessor, string name, int id, long defaultPartitionSize)
        {
            _accessor = accessor;
            Name = name;
            _id = id;
            _partitionSize = defaultPartitionSize;
            _Refresh();
        }

        public string Name { get; private set; }

        /// <summary>
        /// Re-read the partition chain and length from the file (another process may have written)
        /// and return the whole content
        /// </summary>
        public byte[] RefreshRead()
        {
            _Refresh();
            byte[] buffer = new byte[_length];
            _ReadAt(0, buffer, 0, buffer.Length);
            return buffer;
        }

        public void Flush(bool toDisk)
        {
            _accessor.Flush(toDisk);
        }

        public override void Flush()
        {
            _accessor.Flush(false);
        }

        private void _Refresh()
        {
            _partitions.Clear();
            // Each partition header holds the next-partition offset at +0, and the first one also
            // holds the stream length at +8. The chain ends at an offset of 0.
            long p = _accessor.GetFirstPartition(_id);
            _length = _accessor.ReadLong(p + 8);
            while (p != 0)
            {
                _partitions.Add(p);
                p = _accessor.ReadLong(p);
            }
        }

        private void _EnsureCapacity(long size)
        {
            // Appends partitions until they hold size bytes, linking each one by writing its
            // offset into the current last header. With 4096-byte partitions, one partition and a
            // size of 5000, one partition is added, giving 8192.
            while (_partitions.Count * _partitionSize < size)
            {
                long p = _accessor.AllocatePartition(_partitionSize);
                _accessor.WriteLong(_partitions[_partitions.Count - 1], p);
                _partitions.Add(p);
            }
        }

        private int _ReadAt(long position, byte[] buffer, int offset, int count)
        {
            int done = 0;
            while (done < count)
            {
                // Splits the range at partition ends. With 4096-byte partitions, position 4000 and
                // count 200, the first 96 bytes come from partition 0 at its 16-byte header plus
                // 4000, then 104 come from the start of partition 1's data.
                long inPart = position % _partitionSize;
                int n = (int)Math.Min(count - done, _partitionSize - inPart);
                _accessor.ReadAt(_partitions[(int)(position / _partitionSize)] + FileAccessor.PartitionHeaderSize + inPart,
                    buffer, offset + done, n);
                done += n;
                position += n;
            }
            return done;
        }

        #region Stream

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => !_accessor.ReadOnly;
        public override long Length => _length;

        public override long Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The count is clamped to the bytes left before the length, so a position at or past
            // the end reads 0.
            int n = (int)Math.Max(0, Math.Min(count, _length - _position));
            _ReadAt(_position, buffer, offset, n);
            _position += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Grows the chain first, so every partition index computed in the loop below exists.
            _EnsureCapacity(_position + count);

            int done = 0;
            while (done < count)
            {
                long inPart = _position % _partitionSize;
                int n = (int)Math.Min(count - done, _partitionSize - inPart);
                _accessor.WriteAt(_partitions[(int)(_position / _partitionSize)] + FileAccessor.PartitionHeaderSize + inPart,
                    buffer, offset + done, n);
                done += n;
                _position += n;
            }

            if (_position > _length)
                SetLength(_position);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin: _position = offset; break;
                case SeekOrigin.Current: _position += offset; break;
                case SeekOrigin.End: _position = _length + offset; break;
            }
            return _position;
        }

        /// <summary>
        /// Partitions are kept when the stream shrinks and are reused when it grows again
        /// </summary>
        public override void SetLength(long value)
        {
            _EnsureCapacity(value);
            // Stores the new length in the first partition's header, so other openers see it after
            // a refresh.
            _accessor.WriteLong(_partitions[0] + 8, value);
            _length = value;
        }

        #endregion

        #region Locking

        /// <summary>
        /// Lock the stream against other threads and processes until the returned object is disposed;
        /// the stream is refreshed from the file once the lock is held
        /// </summary>
        public IDisposable GetStreamLock(FileAccessor.lockType locktype)
        {
            LockObject(locktype);
            return new StreamLock(this);
        }

        public void LockObject(FileAccessor.lockType locktype)
        {
            // Monitor is reentrant, so the same thread can nest locks; each Enter is matched by
            // the Exit in UnlockObject.
            Monitor.Enter(_lockSync);
            if (++_lockCount == 1)
            {
                _accessor.LockRegion(_id);
                // The refresh runs only after the range lock is held, so it sees what other
                // processes wrote before releasing that lock.
                _Refresh();
            }
        }

        public void UnlockObject()
        {
            // The range lock is released only when the outermost lock ends, before the monitor is
            // left.
            if (--_lockCount == 0)
                _accessor.UnlockRegion(_id);
            Monitor.Exit(_lockSync);
        }

        public bool IsLocked => _lockCount > 0;

        private class StreamLock : IDisposable
        {
            private PartStream _stream;

            public StreamLock(PartStream stream)
            {
                _stream = stream;
            }

            public void Dispose()
            {
                _stream.UnlockObject();
            }
        }

        #endregion
    }
}
