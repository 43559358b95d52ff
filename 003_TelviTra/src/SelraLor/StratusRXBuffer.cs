/*
 * Collects received bytes in a fixed-size array and reports complete packets. Bytes arrive through
 * ReadFromNetworkStream or PutBytes and are appended at _offset, which counts the valid bytes.
 * GetPackets scans from the front and returns the lengths of whole packets lying back to back,
 * without consuming them. The caller removes them with PopBytes, which moves any partial packet to
 * the front. The time of the last read supports a read-timeout check.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using SelraLor.Packets;
using log4net;

namespace SelraLor
{
    /// <summary>
    /// This class stores incoming data until it has a valid packet.
    /// </summary>
    public class StratusRXBuffer
    {
        private static ILog _logger = LogManager.GetLogger(typeof(StratusRXBuffer));

        protected int _bufferSize;
        protected byte[] _buffer = null;
        /// <summary>
        /// _buffer is allocated on the first read or put and then reused; Clear only resets
        /// _offset.
        /// </summary>
        protected int _offset = 0;

        public StratusRXBuffer(int bufferSize)
        {
            _bufferSize = bufferSize;
        }

        public byte[] RxBuffer
        {
            get
            {
                return _buffer;
            }
        }

        public int RxLength
        {
            get
            {
                return _offset;
            }
        }

        public DateTime? LastSuccessfulNetworkStreamRead { get; set; }   // we use a nullable type to initialize it as not a valid time

        /// <summary>
        /// Clear the buffer so that it can be filled again.
        /// </summary>
        public void Clear()
        {
            _offset = 0;
        }

        public void ResetReadTimeoutTimer()
        {
            LastSuccessfulNetworkStreamRead = DateTime.Now;
        }

        public int ReadFromNetworkStream(NetworkStream stream)
        {
            if (stream.DataAvailable)
            {
                if (_buffer == null)
                {
                    _buffer = new byte[_bufferSize];
                }

                // Reads at most the free space. With the buffer full this is 0, so the data stays
                // in the stream until PopBytes frees room.
                int length = _bufferSize - _offset;
                int bytesReceived = stream.Read(_buffer, _offset, length);
                _offset += bytesReceived;

                LastSuccessfulNetworkStreamRead = DateTime.Now;
                return bytesReceived;
            }
            return 0;
        }

        public TimeSpan TimeSinceLastSuccessfulNetworkStreamRead()
        {
            if (LastSuccessfulNetworkStreamRead.HasValue)
            {
                return DateTime.Now - LastSuccessfulNetworkStreamRead.Value;
            }
            // If no read has been recorded yet, a fixed 100 seconds is reported rather than zero.
            return TimeSpan.FromSeconds(100);
        }

        public void PutBytes(byte[] data)
        {
            PutBytes(data, 0, data.Length);
        }

        public void PutBytes(byte[] data, int data_offset, int length)
        {
            // The size check comes before the copy, so an oversized put throws and leaves the
            // buffer untouched.
            if (length > _bufferSize - _offset)
            {
                throw new ArgumentException(string.Format("data length ({0}) exceeds buffer size.", length));
            }

            try
            {
                if (_buffer == null)
                {
                    _buffer = new byte[_bufferSize];
                }
                // Copy failures are logged and rethrown, and leave the offset unchanged.
                Buffer.BlockCopy(data, data_offset, _buffer, _offset, length);
                _offset += length;
            }
            catch (Exception ex)
            {
                _logger.Error("PutBytes failed. Error: ", ex);
                throw;
            }
        }

        public void PopBytes(int numBytes)
        {
            try
            {
                int remaining = _offset - numBytes;
                // Example: with 10 bytes held, PopBytes(4) moves the last 6 bytes to the front and
                // leaves _offset at 6. Popping 10 or more empties the buffer.
                if (remaining > 0)
                {
                    Buffer.BlockCopy(_buffer, numBytes, _buffer, 0, remaining);
                    _offset -= numBytes;
                }
                else
                {
                    _offset = 0;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in PopBytes.",ex);
            }
        }

        public List<int> GetPackets()
        {
            List<int> packets = new List<int>();
            try
            {
                int index = 0;
                // Each round needs a whole header before the length can be read. Packets are
                // expected to follow each other with no gap from offset 0.
                while (RxLength - index >= StratusPacketHelper.SizeOfHeader)
                {
                    if (!StratusPacketHelper.IsStartOfPacket(_buffer, index))
                    {
                        //corrupt data - log it and throw the whole buffer away
                        int lengthToEnd = RxLength - index;                        

                        _logger.Error($"DATA STREAM IS CORRUPT! :: {StratusPacketHelper.GetHexString(_buffer, index, Math.Min(lengthToEnd, 1000))}");

                        Clear();
                        // A bad start marker discards everything held, and null tells the caller
                        // there is nothing to pop.
                        return null; 
                    }
                    int totPacketLength = StratusPacketHelper.GetTotalPacketLength(_buffer, index);

                    if (RxLength - index < totPacketLength)
                    {//somehow we dont have the full packet - will be combined on next data received.
                        break;
                    }
                    // Example: 30 bytes holding a 12-byte packet and the first 18 bytes of a
                    // 20-byte packet give [12]. After PopBytes(12), the 18 bytes wait for the
                    // rest.
                    packets.Add(totPacketLength);
                    index += totPacketLength;
                }
                return packets;
            }
            catch (Exception ex)
            {
                _logger.Error("HasPacket failed. Error: ", ex);
            }
            return null;
        }
    }
}
