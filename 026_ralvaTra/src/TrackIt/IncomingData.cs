using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using log4net;
using ralvaTra.Signum.Amplifiers.Tools;
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using Toolbox.Utils;

namespace TrackIt
{
    /// <summary>
    /// Reads the device's byte stream and cuts it into packets: SOP (0x1C) starts one, EOP (0x0D) ends it, and
    /// _buffer holds the bytes between them, the packet type first. Each packet becomes a response object for
    /// Received: heartbeat ('h'), headbox samples ('q'), ACK/NACK ('a'/'n') with the status bytes, and read
    /// replies ('r', group, selector, payload): group 0x31 gives version, date-time and front panel heartbeat
    /// replies, other groups (the EDF reads) come as the raw packet. Status bytes travel as double characters.
    /// The incoming byte rate is measured over averageIncomingDataRateMeasurementIntervalMs (not when 0 or less).
    /// </summary>
    public class IncomingData
    {
        public delegate void HeartbeatCallback(HeartbeatResponse hbr);
        public delegate void FrontPanelHeartbeatCallback(FrontPanelHeartbeatResponse hbr);

        private const byte STATUS_GROUP = 0x31;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(IncomingData));
        protected byte[] _buffer;
        private readonly IDeviceCommunication _device;
        private readonly byte[] _readBuffer = new byte[4096];
        private readonly List<byte> _packet = new List<byte>();
        private bool _inPacket;
        private readonly int _rateIntervalMs;
        private readonly Stopwatch _rateWatch = Stopwatch.StartNew();
        private long _rateBytes;

        public event Action<object> Received;

        public IncomingData(IDeviceCommunication device, int averageIncomingDataRateMeasurementIntervalMs)
        {
            _device = device;
            _rateIntervalMs = averageIncomingDataRateMeasurementIntervalMs;
        }

        /// <summary>
        /// Bytes per second over the last whole measurement interval; -1 until one has ended.
        /// </summary>
        public double AverageDataRate { get; private set; } = -1;

        public void Reset()
        {
            _packet.Clear();
            _inPacket = false;
            _rateBytes = 0;
            _rateWatch.Restart();
            AverageDataRate = -1;
        }

        /// <summary>
        /// Waits briefly for data, reads what is there and handles every completed packet. Returns the bytes read.
        /// </summary>
        public uint ReadAvailable()
        {
            uint count = 0;
            if (_device.WaitForRX())
            {
                uint waiting = _device.ReadDataWaiting();
                count = _device.Read(_readBuffer, waiting > 0 ? Math.Min(waiting, (uint)_readBuffer.Length) : (uint)_readBuffer.Length);
                for (int i = 0; i < count; i++)
                {
                    byte b = _readBuffer[i];
                    if (b == Constants.SOP)
                    {
                        _packet.Clear();
                        _inPacket = true;
                    }
                    else if (_inPacket && b == Constants.EOP)
                    {
                        _inPacket = false;
                        _buffer = _packet.ToArray();
                        _Dispatch();
                    }
                    else if (_inPacket)
                    {
                        _packet.Add(b);
                    }
                }
            }
            _MeasureRate(count);
            return count;
        }

        private void _MeasureRate(uint count)
        {
            if (_rateIntervalMs <= 0)
                return;
            _rateBytes += count;
            long elapsed = _rateWatch.ElapsedMilliseconds;
            if (elapsed >= _rateIntervalMs)
            {
                AverageDataRate = _rateBytes * 1000.0 / elapsed;
                _rateBytes = 0;
                _rateWatch.Restart();
            }
        }

        private void _Dispatch()
        {
            object response = null;
            try
            {
                switch (_buffer.Length > 0 ? _buffer[0] : 0)
                {
                    case Constants.HB:
                        response = _PrepareHeartbeat();
                        break;
                    case Constants.HD:
                        response = new HeadboxData(_buffer, TimeTools.Now);
                        break;
                    case Constants.ACK:
                    case Constants.NACK:
                        response = new ACKResponse(_DecodeStatus(1)) { NACK = _buffer[0] == Constants.NACK };
                        break;
                    case Constants.RD:
                        response = _PrepareRead();
                        break;
                }
            }
            catch (Exception e)
            {
                // A malformed packet is dropped; the stream goes on with the next one.
                _logger.Warn("Dropping malformed packet: " + BitConverter.ToString(_buffer), e);
            }
            if (response != null && Received != null)
                Received(response);
        }

        protected virtual HeartbeatResponse _PrepareHeartbeat()
        {
            return new AmplifierHeartbeatResponse(_DecodeStatus(1));
        }

        private byte[] _DecodeStatus(int offset)
        {
            return TrackitHelper.DecodeFromDoubleCharacter(_buffer.Skip(offset).Take(Math.Min(8, (_buffer.Length - offset) & ~1)).ToArray());
        }

        private object _PrepareRead()
        {
            if (_buffer.Length < 3)
                return null;
            if (_buffer[1] != STATUS_GROUP)
                return _buffer;

            byte[] payload = _buffer.Skip(3).ToArray();
            switch (_buffer[2] - 0x20)
            {
                case Constants.VERSION:
                    return new VersionResponse { Version = Encoding.ASCII.GetString(payload).Trim() };
                case Constants.DATETIME_REQUEST:
                    var p = payload.Select(b => b - 0x20).ToArray();
                    return new DateTimeResponse { TrackitTime = _ToTime(p, 0), PCTime = TimeTools.Now };
                case Constants.FRONT_PANEL_HEARTBEAT:
                case Constants.FRONT_PANEL_HEARTBEAT_B:
                    return _PrepareFrontPanelHeartbeat(payload);
            }
            return null;
        }

        /// <summary>
        /// Payload bytes (double characters): 4 status bytes, battery %, disk size MB (4 bytes, high byte first),
        /// disk remaining MB (4), recording seconds (4), year - 2000, month, day, hour, minute, second, Nonin status.
        /// A payload holding only the status leaves the rest unset.
        /// </summary>
        private FrontPanelHeartbeatResponse _PrepareFrontPanelHeartbeat(byte[] payload)
        {
            byte[] b = TrackitHelper.DecodeFromDoubleCharacter(payload.Take(payload.Length & ~1).ToArray());
            var response = new FrontPanelHeartbeatResponse { Status = new TrackitStatus(b, 0), PCTime = TimeTools.Now, TrackitTime = DateTime.MinValue };
            if (b.Length >= 24)
            {
                response.BatteryLevelPercentage = b[4];
                response.DiskSizeMB = _ToInt(b, 5);
                response.DiskSizeRemainingMB = _ToInt(b, 9);
                response.RecordElapsedTime = TimeSpan.FromSeconds(_ToInt(b, 13));
                response.TrackitTime = _ToTime(b.Select(x => (int)x).ToArray(), 17);
                response.NoninStatus = new NoninStatus((NoninStatuses)b[23]);
            }
            return response;
        }

        private static int _ToInt(byte[] b, int offset)
        {
            return (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
        }

        /// <summary>
        /// DateTime.MinValue when the fields are missing or do not form a date.
        /// </summary>
        private static DateTime _ToTime(int[] f, int offset)
        {
            try
            {
                return new DateTime(2000 + f[offset], f[offset + 1], f[offset + 2], f[offset + 3], f[offset + 4], f[offset + 5]);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
    }
}
