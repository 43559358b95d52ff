using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.FileFormats.EDF
{
    /// <summary>
    /// The .tvx version of the event file. It supplies the header type, the 6-byte event size and
    /// the event store capacity, and the base class does the reading.
    /// </summary>
    class TvxFile : TevFile
    {
        #region constructor and property override and method override

        /// <summary>
        /// get header size of size of a .tvx file
        /// </summary>
        /// <value>header size</value>
        internal override int HeaderSize
        {
            get
            {
                // The header size covers the base header plus the three extra name blocks (6144
                // bytes), so events begin after all of them.
                return  TvxHeader.TotalTvxHeaderSize;
            }
        }

        internal override int EventListSize
        {
            get
            {
                // 12288 bytes of storage divided into 6-byte records gives exactly 2048 slots.
                return TvxConstants.TotalEventListSize;
            }
        }

        internal override int TotalNumberOfEvents
        {
            get
            {
                return TvxConstants.TotalNumberOfEvents;
            }
        }

        /// <summary>
        /// Initialize a TvxFile
        /// </summary>
        /// <param name="path">the complete path to file to read</param>
        internal TvxFile(String path)
            : base(path)
        {
        }

        /// <summary>
        /// get the TvxHeader from a byte[] buffer
        /// </summary>
        /// <param name="buffer">a byte[] buffer with header info</param>
        protected override void _SetHeader(byte[] buffer)
        {
            // Every .tvx file uses a TvxHeader, so Header.EventListKey also includes the extra
            // name blocks.
            _header = new TvxHeader(buffer);
        }

        /// <summary>
        /// get the TvxEvent size
        /// </summary>
        /// <returns>event size of 6 bytes</returns>
        protected override int _GetEventSize()
        {
            return TvxConstants.EventSize;  // 6 bytes
        }

        /// <summary>
        /// Get a new event corresponding to a .tvx file
        /// </summary>
        /// <param name="position">at this position</param>
        /// <param name="eventBytes">the byte[] buffer with event info</param>
        /// <returns>new TvxEvent</returns>
        protected override TevEvent _GetNewEvent(int position, List<byte> eventBytes)
        {
            // The position argument is not used. Each event depends only on its own bytes, the
            // recording start and the name table.
            return new TvxEvent(Header.RecordingStart, Header.EventListKey, eventBytes);
        }

        #endregion constructor
    }
}
