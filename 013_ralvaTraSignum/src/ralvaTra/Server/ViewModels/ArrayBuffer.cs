/*
 * Fixed-size ring buffer of the most recent items: appends overwrite the oldest slot once it is
 * full, and ToString lists the items from oldest to newest, one per line, skipping empty slots.
 */
using System.Linq;
using System.Text;

namespace ralvaTra.Server.ViewModels
{
    public class ArrayBuffer<T> where T : class
    {
        private StringBuilder _builder;
        private readonly int _maxLines;
        private int _writePosition;
        private readonly T[] _buffer;

        public int MaxLines { get { return _maxLines; } }

        public ArrayBuffer(int maxLines = 999)
        {
            _builder = new StringBuilder();
            _maxLines = maxLines;
            // maxLines must be positive: with 0, the array is empty and Append throws.
            _buffer = new T[_maxLines];
        }

        public void Append(T value)
        {
            _buffer[_writePosition++] = value;
            // With maxLines 3, four appends leave the position at 1, and the fourth item has
            // overwritten slot 0.
            _writePosition %= _maxLines;
        }

        public void Clear()
        {
            for (int i = 0; i < _maxLines; i++)
            {
                _buffer[i] = default(T);
            }
        }

        public override string ToString()
        {
            _builder.Clear();
            // Reading starts at the write position, which is the oldest slot once the buffer has
            // wrapped; null slots from an unfilled or cleared buffer are skipped.
            foreach (var line in _buffer.Skip(_writePosition).Concat(_buffer.Take(_writePosition)).Where(line => line != null))
            {
                _builder.AppendLine(line.ToString());
            }
            return _builder.ToString();
        }
    }
}
