/*
 * Passes every call through to the wrapped stream and raises BytesTransferred after each Read or
 * Write. The event carries one running total, not the change: read and written bytes are added
 * together, and seeking or setting Position never resets it. Disposing this stream disposes the
 * wrapped one.
 */
using System;
using System.IO;

namespace Toolbox.Utils.FileTransferManagement
{
    /// <summary>
    /// Wraps a stream and reports the running count of bytes read or written through it.
    /// </summary>
    public class ProgressNotifyingStream : Stream
    {
        private readonly Stream _inner;
        private long _transferred;

        public event EventHandler<long> BytesTransferred;

        public ProgressNotifyingStream(Stream inner)
        {
            _inner = inner;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = _inner.Read(buffer, offset, count);
            // Adds what the inner stream actually returned, so a read at end of stream (0) still
            // raises the event with the total unchanged.
            _Report(read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
            // Write returns no count, so the requested count is added once the inner write has
            // returned without throwing.
            _Report(count);
        }

        private void _Report(int bytes)
        {
            _transferred += bytes;
            BytesTransferred?.Invoke(this, _transferred);
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => _inner.CanSeek;
        public override bool CanWrite => _inner.CanWrite;
        public override long Length => _inner.Length;
        public override long Position { get => _inner.Position; set => _inner.Position = value; }
        public override void Flush() => _inner.Flush();
        public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);
        public override void SetLength(long value) => _inner.SetLength(value);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
