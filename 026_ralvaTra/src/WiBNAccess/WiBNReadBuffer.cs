/*
 * Collects raw bytes from a stream, finds fixed-length framed packets in them, and decodes each
 * packet into a WiBNRecord that holds four time points of eight channel values. Callers append
 * bytes with AddToBuffer and then call GetNextRecord repeatedly; each call returns the number of
 * data points decoded, or 0 when no complete valid packet is available yet. Before decoding,
 * SkipTrashAtStart drops any bytes ahead of the first valid header and VerifyChecksum checks the
 * packet. Block numbers are tracked across calls to detect lost blocks and counter resets and to
 * turn them into timestamps. Once the module has been silent too long after a reset, the reader
 * aborts for good and later calls return 0.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace WiBNAccess
{
    /// <summary>
    /// Holds an unparsed byte backlog in mBuffer, where the first mNumBytes bytes are valid and a
    /// packet, once aligned, always starts at index 0.
    /// </summary>
    class WiBNReadBuffer
    {
        public event SoltezaErrorEventHandler OnReadBufferError;
        public event WiBNReadBufferAbortDelegate OnAbort;

        /// <summary>
        /// Milliseconds per data point, 5 by default. Together with kDataPointsPerBlock it gives 20
        /// ms per block, which drives both the timestamps and the lost-block estimate.
        /// </summary>
        private uint mMilliSecsPerDataPoint = 5;// full-speed
        /// <summary>
        /// Chosen when the object is created and read later by the parse and framing switches.
        /// mMsgLen is set only in the constructor, so changing this field afterwards leaves the
        /// packet length unchanged.
        /// </summary>
        public int RecordFormatVersion = 3;
        private const uint kDataPointsPerBlock = 4;
        private byte[] mBuffer = new byte[10000];
        private int mMsgLen = 27;
        public const uint kSilentSecondsAllowed = 5;
        private int mNumBytes = 0;
        /// <summary>
        /// The last block number after offset correction, or 0 when no packet has been decoded yet.
        /// Continuity checks are skipped while it is 0.
        /// </summary>
        private uint mLastBlockNum = 0;
        /// <summary>
        /// Added to every raw block number so that timestamps keep increasing after the module's
        /// counter restarts.
        /// </summary>
        private uint mBlockNumOffset = 0;
        private double mMilliSecsBase = 0;
        private double mMsLast = 0;
        private StringBuilder mSb = new StringBuilder();
        private DateTime mDtLastBlockReceived = DateTime.MinValue;

        private short[] mMinVal = new short[8];
        private short[] mMaxVal = new short[8];

        /// <summary>
        /// Set once by the long-silence path and never cleared, so every later GetNextRecord call
        /// returns 0.
        /// </summary>
        bool mAborted = false;

        #region Public Methods
        //=========================================================================================
        public WiBNReadBuffer()
        {
            // Field initializers run before this body, so with RecordFormatVersion at 3 the packet
            // length becomes 75 bytes.
            switch( RecordFormatVersion)
            {
                case 1:
                    mMsgLen = 27;
                    break;
                case 2:
                case 3:
                    mMsgLen = 75;
                    break;
            }
        }
        //=========================================================================================
        public void AddToBuffer(byte[] buffIn, int numBytes )
        {
            if( numBytes == 0 )
            {
                return;
            }
            SoltezaLogger.AddLine(string.Format( "WiBNReader.AddToBuffer    had {0} + {1} -> {2}", mNumBytes, numBytes, mNumBytes + numBytes));

            // The buffer grows to the needed size plus 10000 spare bytes. For example, holding
            // 9990 bytes and adding 20 yields a new array of 20010 bytes, with the existing bytes
            // copied over first.
            if ( mBuffer.Length < mNumBytes + numBytes)
            {
                SoltezaLogger.AddLine(string.Format( "WiBNReader.AddToBuffer Expand buffer from {0}->{1}", mBuffer.Length, mNumBytes + numBytes + 10000));
                byte[] bufferNew = new byte[mNumBytes + numBytes + 10000];
                Buffer.BlockCopy(mBuffer, 0, bufferNew, 0, mNumBytes);
                mBuffer = bufferNew;
            }
            Buffer.BlockCopy(buffIn, 0, mBuffer, mNumBytes, numBytes);
            mNumBytes += numBytes;
        }
        //=========================================================================================
        private byte ComputeChecksum(byte[] buffer, int ixStart, int numBytes)
        {
            // The checksum is the byte sum modulo 256. For example, bytes 200 and 100 sum to 300,
            // and 300 & 0xff gives 44.
            uint sum = 0;

            for (int ix = ixStart; ix < ixStart + numBytes; ++ix)
            {
                sum += buffer[ix];
            }
            return (byte)(sum & 0xff);
        }
        //=========================================================================================
        public int GetNextRecord(WiBNRecord rec)
        {
            // Only format 3 is dispatched, so any other RecordFormatVersion always yields 0
            // records.
            if (mAborted)
            {
                return 0;
            }

            switch (RecordFormatVersion)
            {
                case 3:
                    return (GetNextRecordV3(rec));
            }
            return 0;
        }
        
        //=========================================================================================
        public int GetNextRecordV3(WiBNRecord rec)
        {
            short            dataValue;
            int              ms;
            uint             rawBlockNum, blockNum, expectedBlockNum, lostDataPts;
            bool             isBreakInDataFlow=false, isBreakDueToLongGap=false;
            string            sb = "", msg = null;
            uint             exit_point = 0;
            uint             secs_elapsed = 0;

            try
            {
                // After this call any valid packet starts at index 0. A false result means no
                // complete valid packet is ready, though leading junk may already have been
                // removed.
                if (!SkipTrashAtStart())
                {
                    return 0;
                }
                if (mNumBytes < mMsgLen)
                {
                    return 0;
                }

                // parse the data packet
                rec.PacketType = mBuffer[1];
                // Layout at offset 0: byte 1 is the packet type, bytes 2–3 the transmitter ID,
                // byte 4 the voltage, bytes 5–8 a big-endian block number, bytes 9–72 the samples,
                // byte 73 the checksum and byte 74 the closing framing byte.
                rawBlockNum = (uint)mBuffer[5] << 24 | (uint)mBuffer[6] << 16 | (uint)mBuffer[7] << 8 | (uint)mBuffer[8];
                blockNum = rawBlockNum + mBlockNumOffset;

                lostDataPts = 0;
                isBreakInDataFlow = isBreakDueToLongGap = false;
                if (mLastBlockNum != 0)
                {
                    expectedBlockNum = mLastBlockNum + 1;
                    if (blockNum < expectedBlockNum)
                    {
                        // This means our count has started over because the module was restarted, or the block # is 
                        // wrapped around at UInt32.MaxValue because we've been recording for a while, 
                        // or it just "starts over" after communication breaks down
        
                        // If the module has not been silent for too long, simply add the number of blocks that fit
                        // into the time since the last block was received to the mBlockNumOffset to push it
                        // appropriately far into the future.
                        //
                        var timePeriodElapsed = DateTime.Now - mDtLastBlockReceived;
                        // The lost blocks are estimated from wall-clock time at 20 ms per block.
                        // For example, after 1000 ms lostBlocks is 50, so with mLastBlockNum 1000
                        // and raw block 3 the offset becomes 1050 and blockNum 1053.
                        if (timePeriodElapsed.TotalSeconds <= kSilentSecondsAllowed)
                        {
                            isBreakDueToLongGap = true;
                            uint lostBlocks = (uint)timePeriodElapsed.TotalMilliseconds / (mMilliSecsPerDataPoint * kDataPointsPerBlock);
                            mBlockNumOffset = mLastBlockNum + lostBlocks;
                            blockNum = rawBlockNum + mBlockNumOffset;
                            lostDataPts = lostBlocks;
                        }
                        else
                        {
                            // The module has been silent for longer than allowed, so the recording
                            // can't be resumed from this state.
                            mAborted = true;
                            // The packet is not dropped on this path. mAborted keeps GetNextRecord
                            // from ever parsing it again.
                            SignalReadBufferError(exit_point,
                                String.Format("WiBNReadBuffer.GetNextRecordV3 Block # reset, long time duration"),
                                true);

                            if (OnAbort != null)
                            {
                                OnAbort(String.Format("The data flow block number from the WiFENVEZA Module has been reset, and the WiFENVEZA Module has been silent for over {0} seconds. This FENVEZA recording session will be terminated.", kSilentSecondsAllowed));
                            }

                            return 0;
                        }
                    }
                    else if (blockNum > expectedBlockNum)
                    {
                        // The gap in block numbers counts as lost blocks. For example, expecting
                        // 101 but receiving 104 gives 3.
                        lostDataPts = blockNum - expectedBlockNum;
                        isBreakInDataFlow = true;
                    }
                }
                // 32-bit ms -- might be confused if experiment goes more than ~7 weeks 
                ms = (int)(blockNum * mMilliSecsPerDataPoint) * 4;
                mMsLast = ms;

                // The transmitter ID is read big-endian from bytes 2 and 3.
                rec.TransmitterID = (uint)mBuffer[2] << 8 | mBuffer[3]; 
                // 16-bit voltage -- div 10 later
                rec.VoltsTimes10 = mBuffer[4];
                rec.BlockNum = blockNum;
                uint numSets = 4;
                rec.NumSets = numSets;

                int ixBuff = 9;

                // The per-record extremes are reset so that the first sample of each channel
                // replaces them.
                for (int i = 0; i < rec.MinDataValue.Length; ++i) 
                {
                    rec.MinDataValue[i] = Int16.MaxValue;
                    rec.MaxDataValue[i] = Int16.MinValue;
                }
                for (int iTime = 0; iTime < kDataPointsPerBlock; ++iTime)
                {
                    // 32-bits for ms
                    rec.MilliSecs[iTime] = ms;
                    // After the loop, ms lies one block past the block start, for example 2020 for
                    // a block that starts at 2000. Later elapsed-time figures use this end value.
                    ms += (int)mMilliSecsPerDataPoint;

                    for (int ixChan = 0; ixChan < 8; ++ixChan)
                    {
                        // Alternating MSB-LSB signed integers
                        dataValue = (short)(((mBuffer[ixBuff++] << 8) + mBuffer[ixBuff++]) - 32768);
                        switch (rec.PacketType)// Note this handles including impedance into the set of values stored if acquired.
                        {
                            case 2:
                            case 3:
                            case 4:
                                // Other packet types skip storing samples but still update the min
                                // and max below.
                                rec.DataValues[iTime, ixChan] = dataValue; 
                                break;
                        }
                        mMinVal[ixChan] = Math.Min(mMinVal[ixChan], dataValue);
                        mMaxVal[ixChan] = Math.Max(mMaxVal[ixChan], dataValue);
                        rec.MinDataValue[ixChan] = Math.Min(rec.MinDataValue[ixChan], dataValue);
                        rec.MaxDataValue[ixChan] = Math.Max(rec.MaxDataValue[ixChan], dataValue);
                    }
                }
                switch (rec.PacketType)
                {
                    case 3:
                    case 4:
                        for (int i = 0; i < rec.MinDataValue.Length; ++i)
                        {
                            // The range is computed only for packet types 3 and 4, which are also
                            // the only types marked as having impedance.
                            rec.RangeDataValue[i] = Math.Abs(rec.MaxDataValue[i] - rec.MinDataValue[i]);
                        }
                        rec.HasImpedance = true;
                        break;
                    default:
                        for (int i = 0; i < rec.RangeDataValue.Length; ++i)
                        {
                            rec.RangeDataValue[i] = 0;
                        }
                        rec.HasImpedance = false;
                        break;
                }


                mSb.Length = 0;
                // Elapsed seconds are measured from MilliSecsBase, which the caller sets, and
                // truncated by the uint cast.
                secs_elapsed = (uint)((ms - mMilliSecsBase) / 1000.0);
                sb = null;
                msg = null;

                if ( isBreakDueToLongGap)
                {
                   msg = String.Format("GetNextRecordV3 nb={0} | bnThis={1} X bnLast={2} secs={3}"
                           + "\n    ",
                                       mNumBytes.ToString("d5"),
                                       blockNum,
                                       mLastBlockNum,
                                       (ms - mMilliSecsBase) / 1000.0);
                   // The lost time is lostDataPts × 4 × ms per point. For example, 50 lost blocks
                   // at 5 ms gives 1.0 second.
                   sb = string.Format("Break in data flow from WiFENVEZA Module. Lost {0} seconds of data. Probable restart of TM. Data flow has resumed at elapsed time {1}",
                       lostDataPts * numSets * mMilliSecsPerDataPoint / 1000.0, MilliSecUtils.FormatMsToSecs(ms - mMilliSecsBase));
                }
                else if (isBreakInDataFlow)
                {
                   msg = String.Format("GetNextRecordV3 nb={0} | bnThis={1} X bnLast={2} secs={3}"
                           + "\n    ",
                                       mNumBytes.ToString("d5"),
                                       blockNum,
                                       mLastBlockNum,
                                       (ms - mMilliSecsBase) / 1000.0);
                   sb = string.Format("Break in data flow from WiFENVEZA Module. Lost {0} seconds of data. Data flow has resumed at elapsed time {1}",
                       lostDataPts * numSets * mMilliSecsPerDataPoint / 1000.0, MilliSecUtils.FormatMsToSecs(ms - mMilliSecsBase));
                }
                else
                {
                    msg = String.Format("GetNextRecordV3 nb={0} | bnThis={1} secs={2}"
                            + "\n    ",
                                        mNumBytes.ToString("d5"),
                                        blockNum,
                                        (ms - mMilliSecsBase) / 1000.0);
                }

                // Breaks are reported with notifyUser true, unlike the framing and checksum
                // notices, which pass false.
                if( (isBreakInDataFlow | isBreakDueToLongGap) && !String.IsNullOrEmpty(sb))
                {
                   SignalReadBufferError(secs_elapsed, sb, true);
                }

                // The per-channel min, max and range dump is logged only for forward gaps, not
                // after a counter reset.
                if (isBreakInDataFlow)
                {
                   mSb.AppendFormat(msg);
                    mSb.Append("MinVal:");
                    for (int i = 0; i < rec.MinDataValue.Length; ++i )
                    {
                        mSb.Append(String.Format(" {0}", rec.MinDataValue[i]));
                    }
                    mSb.AppendLine();
                    mSb.Append("MaxVal:");
                    for (int i = 0; i < rec.MaxDataValue.Length; ++i )
                    {
                        mSb.Append(String.Format(" {0}", rec.MaxDataValue[i]));
                    }
                    mSb.AppendLine();
                    mSb.Append("Range:");
                    for (int i = 0; i < rec.RangeDataValue.Length; ++i )
                    {
                        mSb.Append(String.Format(" {0}", rec.RangeDataValue[i]));
                    }
                    mSb.AppendLine();
                    SoltezaLogger.AddLine(mSb.ToString());
                }

                // The block number and receipt time are updated only on success. The reset branch
                // compares against this timestamp on the next call.
                mLastBlockNum = blockNum;
                mDtLastBlockReceived = DateTime.Now;

                // The decoded packet is removed so the next call sees the following packet at
                // index 0.
                DropPacket();
            }
            catch (Exception ex)
            {
                // The bad packet is dropped before the error is signalled, so a throwing handler
                // can't make the same packet fail again on every call.
                if (mNumBytes >= mMsgLen)
                {
                    DropPacket();
                }
                // Exceptions are turned into an error event and a return of 0, so the caller's
                // read loop does not throw.
                SignalReadBufferError(secs_elapsed, String.Format("WiBNReadBuffer.GetNextRecordV3 Exception: {0}", ex.Message), true);
                return 0;
            }

            // Every path that reaches this line returns kDataPointsPerBlock.
            return (int)kDataPointsPerBlock;
        }

        //=========================================================================================
        private void DropPacket()
        {
            // shift buffer
            for (int i = mMsgLen; i < mNumBytes; ++i)
            {
                // The remaining bytes shift down by one packet length. The callers here only
                // invoke this when at least mMsgLen bytes are buffered, which keeps mNumBytes from
                // going negative.
                mBuffer[i - mMsgLen] = mBuffer[i];
                mBuffer[i] = 0;  // for hex dump only
            }
            mNumBytes -= mMsgLen;
        }
        //=========================================================================================
        private void SignalReadBufferError(uint secsElapsed, string errMsg, bool notifyUser)
        {
            if (OnReadBufferError != null)
            {
                OnReadBufferError(this,new SoltezaErrorEventArgs(secsElapsed, errMsg, "WiBNReadBuffer", notifyUser));
            }
        }
        //=========================================================================================
        private bool SkipTrashAtStart()
        {
            int                 ixStart = 0;
            int                 numBytesDumped = 0;
            bool                found = false;
            string              sErr = "";

            // Scanning is pointless with less than one full packet, and returning early leaves
            // partial data untouched until more bytes arrive.
            if( mNumBytes < mMsgLen)
            {
                return false;
            }

            switch( RecordFormatVersion)
            {
                case 1:
                    for (int i = 0; i < mNumBytes - 1; ++i)
                    {
                        if (mBuffer[i] == 1 && mBuffer[i + 1] == 28)
                        {
                            if (mNumBytes - i >= mMsgLen   // just wait if we have a partial buffer
                             && VerifyChecksum( mBuffer, i)
                                && mBuffer[i + 26] == 23) // final framing
                            {
                                found = true;
                                break;
                            }
                            else if (i > 0)
                            {
                                break;
                            }
                        }
                        ixStart = i + 1;
                    }
                    break;
                case 2:
                    for (int i = 0; i < mNumBytes - 1; ++i)
                    {
                        if (mBuffer[i] == 1 && mBuffer[i + 1] == 2)
                        {
                            if (mNumBytes - i >= mMsgLen   // just wait if we have a partial buffer
                             && VerifyChecksum(mBuffer, i)
                                && mBuffer[i + 74] == 23) // final framing
                            {
                                found = true;
                                break;
                            }
                            else if (i > 0)
                            {
                                break;
                            }
                        }
                        ixStart = i + 1;
                    }
                    break;
                case 3:
                    for (int i = 0; i < mNumBytes - 1; ++i)
                    {
                        // A format 3 header is byte 1 followed by packet type 2 or 3.
                        if (mBuffer[i] == 1 )
                        {
                            if (mBuffer[i+1] == 2 || mBuffer[i+1] == 3)
                            {
                                // Short-circuit evaluation means the checksum and the byte-74
                                // check run only when a whole packet is buffered, so indexing
                                // stays in bounds.
                                if (mNumBytes - i >= mMsgLen   // just wait if we have a partial buffer
                                 && VerifyChecksum(mBuffer, i)
                                    && mBuffer[i + 74] == 23) // final framing
                                {
                                    found = true;
                                    break;
                                }
                                else if (i > 0)
                                {
                                    // A candidate found after index 0 ends the scan even if it is
                                    // incomplete or invalid. The bytes before it are trashed and
                                    // the candidate is checked again at index 0 on a later call,
                                    // while a failing candidate at index 0 is itself skipped.
                                    break;
                                }
                            }
                        }
                        // When a packet is found at i, the loop breaks before this line, so
                        // ixStart equals i. When no header is found, ixStart ends at mNumBytes −
                        // 1, keeping the last byte because it could start a header.
                        ixStart = i + 1;
                    }
                    break;
            }
            if (ixStart > 0)
            {
                // The timestamp uses the start of the last decoded block, since no new packet has
                // been parsed yet.
                uint secs_elapsed = (uint)(mMsLast / 1000.0);
                sErr = string.Format("SkipTrashAtStart Trashing First {0} bytes, had {1} - {2} -> {3}", ixStart, mNumBytes, ixStart, mNumBytes - ixStart);
                SoltezaLogger.AddLine(sErr);
                SignalReadBufferError(secs_elapsed, sErr, false);
                numBytesDumped = mNumBytes;
                // The hex dump is capped at two packet lengths (150 bytes in format 3) and taken
                // before the shift, so it shows the discarded bytes.
                if (numBytesDumped > mMsgLen * 2)
                {
                    numBytesDumped = mMsgLen * 2;
                }
                sErr = HexDump.DumpBytes(mBuffer, 0, numBytesDumped);
                SoltezaLogger.AddLine(string.Format("Showing first {0} bytes of buffer before trashing" + sErr, numBytesDumped));
                SignalReadBufferError(secs_elapsed, sErr, false);
                // The buffer is compacted so the candidate header, or the remaining bytes, begin
                // at index 0.
                for (int i = ixStart; i < mNumBytes; ++i)
                {
                    mBuffer[i - ixStart] = mBuffer[i];
                }
                mNumBytes -= ixStart;
            }
            return found;
        }
        //=========================================================================================
        private bool VerifyChecksum(byte[] buffer, int ixMsgStart)
        {
            byte                checksumComputed;
            bool                ret = false;
            string               msg = "";
            uint                secs_elapsed = (uint)(mMsLast / 1000.0);

            switch( RecordFormatVersion)
            {
                case 1:
                    checksumComputed = ComputeChecksum(buffer, ixMsgStart + 1, 24);  // <-- arg3 is initial buff to skip
                    ret = buffer[ixMsgStart + 25] == checksumComputed;
                    if (!ret)
                    {
                        msg = String.Format("VerifyChecksum FAIL msg={0} calc={1}",
                                                                                    buffer[ixMsgStart + 25].ToString("X2"),
                                                                                    checksumComputed.ToString("X2"));
                    }
                    break;
                case 2:
                case 3:
                    // The checksum covers the 72 bytes from offset 1 through 72, the type byte
                    // through the last sample, and is compared with byte 73. The leading byte at
                    // offset 0 is excluded.
                    checksumComputed = ComputeChecksum(buffer, ixMsgStart + 1, 72);  // <-- arg3 is initial buff to skip
                    ret = buffer[ixMsgStart + 73] == checksumComputed;
                    if (!ret)
                    {
                        msg = string.Format("VerifyChecksum FAIL msg={0} calc={1}",
                                                                                    buffer[ixMsgStart + 73].ToString("X2"), 
                                                                                    checksumComputed.ToString("X2"));
                    }
                    break;
            }
            // Checksum failures are logged and reported with notifyUser false, and the caller
            // treats them like an incomplete packet.
            if (msg != "")
            {
                SoltezaLogger.AddLine(msg);
                SignalReadBufferError(secs_elapsed, msg, false);
            }
            return ret;
        }
        #endregion Public Methods
        #region Public Properties
        /// <summary>
        /// The reference point that timestamps are reported against. Elapsed seconds in messages
        /// and events are ms minus this value.
        /// </summary>
        public double MilliSecsBase
        {
            get { return mMilliSecsBase;}
            set { mMilliSecsBase = value;}
        }
        /// <summary>
        /// Changing this value alters both the timestamp scale and the lost-block estimate after a
        /// counter reset.
        /// </summary>
        public uint MilliSecsPerDataPoint
        {
            get { return mMilliSecsPerDataPoint; }
            set { mMilliSecsPerDataPoint = value; }
        }
        /// <summary>
        /// Stays at DateTime.MinValue until the first record is decoded.
        /// </summary>
        public DateTime DtLastBlockReceived
        {
            get { return mDtLastBlockReceived; }
        }
        #endregion Public Properties

    }

    //==============================================================================================
    public class ChangedModeEventArgs : EventArgs
    {
        /// <summary>
        /// The mode carried by a mode-change event.
        /// </summary>
        public WiBNReaderMode NewMode { get; set; }
        public ChangedModeEventArgs()
        {
            
        }
    }

}
