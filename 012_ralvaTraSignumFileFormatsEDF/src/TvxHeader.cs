using System.Collections.Generic;
using static ralvaTra.Signum.FileFormats.EDF.TvxConstants;

namespace ralvaTra.Signum.FileFormats.EDF
{
    /// <summary>
    /// Extends the event header with three more blocks of event type names: 32 + 32 names of 32
    /// bytes each and 64 names of 64 bytes each.
    /// </summary>
    class TvxHeader : TevHeader
    {
        Dictionary<TvxEventListKey, string> _tvxEventListKey;
        public Dictionary<TvxEventListKey, string> TvxEventListKey
        {
            get { return _tvxEventListKey; }
        }

        /// size of .tvx header
        public static int TotalTvxHeaderSize
        {
            get
            {
                // The total has to match what _GetEventListKeySize adds, or the event data would
                // be read from the wrong offset.
                return
                    TevHeader.TotalTevHeaderSize +
                    NumberOfEventTypesInKey2 * 32 +   // 1024 = 32 * 32
                    NumberOfEventTypesInKey3 * 32 +   // 1024 = 32 * 32
                    NumberOfEventTypesInKey4 * 64;    // 4096 = 64 * 64
            }
        }

        /// <summary>
        /// constructor using a byte[] array
        /// </summary>
        /// <param name="buffer">byte[] array of header info</param>
        public TvxHeader(byte[] buffer)
            : base(buffer)
        {
        }

        /// <summary>
        /// additional size for .tvx header
        /// </summary>
        /// <returns>additional size for .tvx header</returns>
        protected override int _GetEventListKeySize()
        {
            // Adds 1024 + 1024 + 4096 = 6144 bytes of name blocks to the base key area.
            return
                base._GetEventListKeySize() +
                NumberOfEventTypesInKey2 * 32 +
                NumberOfEventTypesInKey3 * 32 +
                NumberOfEventTypesInKey4 * 64;
        }

        /// <summary>
        /// additional event list size for .tvx header
        /// </summary>
        /// <returns>additional size for .tvx event list</returns>
        protected override int _GetEventListSize()
        {
            // Adds 32 + 32 + 64 = 128 extra name slots to the base slot count.
            return
                base._GetEventListSize() +
                NumberOfEventTypesInKey2 +
                NumberOfEventTypesInKey3 +
                NumberOfEventTypesInKey4;
        }

        /// <summary>
        /// get the size in byte of an event
        /// </summary>
        /// <param name="eventNumber">the index of the event</param>
        /// <returns>size in byte of an event</returns>
        protected override int _GetEventTypeSize(int eventNumber)
        {
            // Returns the size of a name slot in bits: 16, 32 or 64. These conditions compare
            // eventNumber against the block counts as written.
            if (eventNumber < NumberOfEventTypesInKey2)
                return 2 * 8;
            else if (eventNumber < NumberOfEventTypesInKey3 + NumberOfEventTypesInKey4)
                return 4 * 8;
            else
                return 8 * 8;
        }
    }
}
