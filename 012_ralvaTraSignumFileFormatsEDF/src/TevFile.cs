using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ralvaTra.Signum.FileFormats.EDF
{
    /// <summary>
    /// Trackit event file (.tev) next to an EDF: a header with the recording start and the event
    /// type names, then fixed-size event slots. Empty slots (key 0) are skipped. The whole file is
    /// read by Open, so the events stay usable after Dispose.
    /// </summary>
    internal class TevFile : IDisposable
    {
        private const int _tevEventSize = 6;
        private const int _tevNumberOfEvents = 1024;
        private readonly string _path;
        protected TevHeader _header;

        internal TevFile(string path)
        {
            _path = path;
        }

        internal virtual int HeaderSize => TevHeader.TotalTevHeaderSize;
        internal virtual int EventListSize => _tevEventSize * _tevNumberOfEvents;
        internal virtual int TotalNumberOfEvents => _tevNumberOfEvents;

        internal TevHeader Header => _header;
        internal List<TevEvent> Events { get; } = new List<TevEvent>();

        internal bool Open()
        {
            if (!File.Exists(_path))
            {
                return false;
            }

            var bytes = File.ReadAllBytes(_path);
            if (bytes.Length < HeaderSize)
            {
                return false;
            }

            _SetHeader(bytes.Take(HeaderSize).ToArray());
            var size = _GetEventSize();
            var count = Math.Min(TotalNumberOfEvents, Math.Min(EventListSize, bytes.Length - HeaderSize) / size);
            Events.Clear();
            for (int i = 0; i < count; i++)
            {
                var evt = _GetNewEvent(i, bytes.Skip(HeaderSize + i * size).Take(size).ToList());
                if (evt.EventTypeKey != (ushort)TvxConstants.TvxEventListKey.NoEvent)
                {
                    Events.Add(evt);
                }
            }
            return true;
        }

        protected virtual void _SetHeader(byte[] buffer)
        {
            _header = new TevHeader(buffer);
        }

        protected virtual int _GetEventSize()
        {
            return _tevEventSize;
        }

        protected virtual TevEvent _GetNewEvent(int position, List<byte> eventBytes)
        {
            return new TevEvent(Header.RecordingStart, Header.EventListKey, eventBytes);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// 16 bytes of recording start (year as ushort, month, day, hour, minute, second, 9 reserved),
    /// then the event type names: name i takes _GetEventTypeSize(i) bytes of ASCII, NUL padded.
    /// </summary>
    internal class TevHeader
    {
        private const int _startSize = 16;
        private const int _numberOfEventTypesInKey1 = 32;
        private const int _eventTypeSize = 16;

        public static int TotalTevHeaderSize => _startSize + _numberOfEventTypesInKey1 * _eventTypeSize;

        public DateTime RecordingStart { get; }
        public Dictionary<int, string> EventListKey { get; } = new Dictionary<int, string>();

        public TevHeader(byte[] buffer)
        {
            RecordingStart = new DateTime(BitConverter.ToUInt16(buffer, 0), buffer[2], buffer[3], buffer[4], buffer[5], buffer[6]);
            int offset = _startSize;
            int count = _GetEventListSize();
            for (int i = 0; i < count && offset < buffer.Length; i++)
            {
                int size = Math.Min(_GetEventTypeSize(i), buffer.Length - offset);
                var name = Encoding.ASCII.GetString(buffer, offset, size).TrimEnd('\0', ' ');
                if (name.Length > 0)
                {
                    EventListKey[i] = name;
                }
                offset += size;
            }
        }

        /// <summary>Bytes of the event type names.</summary>
        protected virtual int _GetEventListKeySize()
        {
            return _numberOfEventTypesInKey1 * _eventTypeSize;
        }

        /// <summary>Number of event type names.</summary>
        protected virtual int _GetEventListSize()
        {
            return _numberOfEventTypesInKey1;
        }

        /// <summary>Bytes of event type name eventNumber.</summary>
        protected virtual int _GetEventTypeSize(int eventNumber)
        {
            return _eventTypeSize;
        }
    }

    /// <summary>
    /// A .tev event: the type key (ushort) and the seconds from the recording start (uint).
    /// Predefined types are named by the key; the others by the header's names.
    /// </summary>
    internal class TevEvent
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TevEvent));

        internal ushort EventTypeKey { get; set; }
        internal string EventTypeText { get; set; }
        internal DateTime EventTime { get; set; }
        private readonly DateTime _recordingStart;

        internal TevEvent(DateTime recordingStart, Dictionary<int, string> eventListKey, List<byte> eventBuffer)
        {
            _recordingStart = recordingStart;
            _InitEvent(recordingStart, eventListKey, eventBuffer);
            if (EventTypeText == null && EventTypeKey != 0)
            {
                EventTypeText = eventListKey.TryGetValue(EventTypeKey, out var name) ? name : ((TvxConstants.TvxEventListKey)EventTypeKey).ToString();
            }
        }

        protected virtual void _InitEvent(DateTime recordingStart, Dictionary<int, string> eventListKey, List<byte> eventBuffer)
        {
            var bytes = eventBuffer.ToArray();
            EventTypeKey = BitConverter.ToUInt16(bytes, 0);
            EventTime = recordingStart.AddSeconds(BitConverter.ToUInt32(bytes, 2));
        }

        /// <summary>
        /// Keys 0-15 and 32-63 are the device's own events; custom, photic and HV events take
        /// their names from the header.
        /// </summary>
        protected bool _IsBuiltInType()
        {
            return EventTypeKey < (ushort)TvxConstants.TvxEventListKey.CustomEvent1
                || (EventTypeKey >= (ushort)TvxConstants.TvxEventListKey.VideoStart && EventTypeKey < (ushort)TvxConstants.TvxEventListKey.CustomEvent9);
        }

        /// <summary>
        /// An event whose time can't be decoded is put at the recording start.
        /// </summary>
        protected void _HandleInvalidEventTime(DateTime recordingStart, Exception ex)
        {
            _logger.Warn("Invalid event time for event type " + EventTypeKey + ", using recording start", ex);
            EventTime = recordingStart;
        }

        internal virtual byte[] ToByteArray()
        {
            var seconds = (uint)Math.Max(0, (EventTime - _recordingStart).TotalSeconds);
            return BitConverter.GetBytes(EventTypeKey).Concat(BitConverter.GetBytes(seconds)).ToArray();
        }
    }
}
