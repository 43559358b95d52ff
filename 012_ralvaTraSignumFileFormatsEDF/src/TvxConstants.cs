using System;

namespace ralvaTra.Signum.FileFormats.EDF
{
    /// <summary>
    /// Holds the fixed layout of the .tvx event store: event type codes, block sizes, and the bit
    /// masks used to pack each 6-byte event record.
    /// </summary>
    class TvxConstants
    {

        /// <summary>
        /// enum of event types
        /// </summary>
        internal enum TvxEventListKey : ushort
        {
            /// no event in slot
            NoEvent = 0x0000,
            /// FENVEZA Stop
            StopRecording = 0x0001,
            /// FENVEZA Start
            StartRecording = 0x0002,
            /// Closed Door Open
            DoorOpen = 0x0003,
            /// Closed Door Close
            DoorClosed = 0x0004,
            /// HOST ON
            HostOn = 0x0005,
            /// HOST OFF
            HostOff = 0x0006,
            /// Low battery
            LowBattery = 0x0007,
            /// OK battery
            OKBattery = 0x0008,
            /// Impedance check mode
            ImpCheckMode = 0x0009,
            /// Calibration mode
            CalibrateMode = 0x000A,
            /// normal mode
            NormalMode = 0x000B,
            /// electrodes on
            ElectrodesOn = 0x000C,
            /// electrodes off
            ElectrodesOff = 0x000D,
            /// patient event (button)
            PatientEvent = 0x000E,
            /// external event
            ExternalEvent = 0x000F,
            /// Custom event 1
            CustomEvent1 = 0x0010,
            /// Custom event 2
            CustomEvent2 = 0x0011,
            /// Custom event 3
            CustomEvent3 = 0x0012,
            /// Custom event 4
            CustomEvent4 = 0x0013,
            /// Custom event 5
            CustomEvent5 = 0x0014,
            /// Custom event 6
            CustomEvent6 = 0x0015,
            /// Custom event 7
            CustomEvent7 = 0x0016,
            /// Custom event 8
            CustomEvent8 = 0x0017,
            /// Photic Start
            PhoticStart = 0x0018,
            /// Photic Stop
            PhoticStop = 0x0019,
            /// HV starts
            HVStart = 0x001A,
            /// HV event
            HV = 0x001B,
            /// HV ends
            HVStop = 0x001C,
            /// post-HV starts
            PostHVStart = 0x001D,
            /// Post HV event
            PostHV = 0x001E,
            /// Post-HV ends
            PostHVStop = 0x001F,
            /// Video starts
            VideoStart = 0x0020,
            /// Video ends
            VideoStop = 0x0021,
            /// video movement event
            VideoMovement = 0x0022,
            /// Connect the Universal Sync Device
            TrackitConnect = 0x0023,
            /// Disconnect the Trackit
            TrackitDisconnect = 0x0024,
            /// Reserved for future use
            Reserved1 = 0x0025,
            /// Reserved for future use
            Reserved2 = 0x0026,
            /// Reserved for future use
            Reserved3 = 0x0027,
            /// Reserved for future use
            Reserved4 = 0x0028,
            /// Reserved for future use
            Reserved5 = 0x0029,
            /// Reserved for future use
            Reserved6 = 0x002A,
            /// Reserved for future use
            Reserved7 = 0x002B,
            /// Reserved for future use
            Reserved8 = 0x002C,
            /// Reserved for future use
            Reserved9 = 0x002D,
            /// Reserved for future use
            Reserved10 = 0x002E,
            /// Reserved for future use
            Reserved11 = 0x002F,
            /// Reserved for future use
            Reserved12 = 0x0030,
            /// Reserved for future use
            Reserved13 = 0x0031,
            /// Reserved for future use
            Reserved14 = 0x0032,
            /// Reserved for future use
            Reserved15 = 0x0033,
            /// Reserved for future use
            Reserved16 = 0x0034,
            /// Reserved for future use
            Reserved17 = 0x0035,
            /// Reserved for future use
            Reserved18 = 0x0036,
            /// Reserved for future use
            Reserved19 = 0x0037,
            /// Reserved for future use
            Reserved20 = 0x0038,
            /// Reserved for future use
            Reserved21 = 0x0039,
            /// Reserved for future use
            Reserved22 = 0x003A,
            /// Reserved for future use
            Reserved23 = 0x003B,
            /// Reserved for future use
            Reserved24 = 0x003C,
            /// Reserved for future use
            Reserved25 = 0x003D,
            /// Reserved for future use
            Reserved26 = 0x003E,
            /// Reserved for future use
            Reserved27 = 0x003F,
            /// Custom event 9
            CustomEvent9 = 0x0040,
            /// Custom event 10
            CustomEvent10 = 0x0041,
            /// Custom event 11
            CustomEvent11 = 0x0042,
            /// Custom event 12
            CustomEvent12 = 0x0043,
            /// Custom event 13
            CustomEvent13 = 0x0044,
            /// Custom event 14
            CustomEvent14 = 0x0045,
            /// Custom event 15
            CustomEvent15 = 0x0046,
            /// Custom event 16
            CustomEvent16 = 0x0047,
            /// Custom event 17
            CustomEvent17 = 0x0048,
            /// Custom event 18
            CustomEvent18 = 0x0049,
            /// Custom event 19
            CustomEvent19 = 0x004A,
            /// Custom event 20
            CustomEvent20 = 0x004B,
            /// Custom event 21
            CustomEvent21 = 0x004C,
            /// Custom event 22
            CustomEvent22 = 0x004D,
            /// Custom event 23
            CustomEvent23 = 0x004E,
            /// Custom event 24
            CustomEvent24 = 0x004F,
            /// Custom event 25
            CustomEvent25 = 0x0050,
            /// Custom event 26
            CustomEvent26 = 0x0051,
            /// Custom event 27
            CustomEvent27 = 0x0052,
            /// Custom event 28
            CustomEvent28 = 0x0053,
            /// Custom event 29
            CustomEvent29 = 0x0054,
            /// Custom event 30
            CustomEvent30 = 0x0055,
            /// Custom event 31
            CustomEvent31 = 0x0056,
            /// Custom event 32
            CustomEvent32 = 0x0057,
            /// Custom event 33
            CustomEvent33 = 0x0058,
            /// Custom event 34
            CustomEvent34 = 0x0059,
            /// Custom event 35
            CustomEvent35 = 0x005A,
            /// Custom event 36
            CustomEvent36 = 0x005B,
            /// Custom event 37
            CustomEvent37 = 0x005C,
            /// Custom event 38
            CustomEvent38 = 0x005D,
            /// Custom event 39
            CustomEvent39 = 0x005E,
            /// Custom event 40
            CustomEvent40 = 0x005F,
            /// Custom event 41
            CustomEvent41 = 0x0060,
            /// Custom event 42
            CustomEvent42 = 0x0061,
            /// Custom event 43
            CustomEvent43 = 0x0062,
            /// Custom event 44
            CustomEvent44 = 0x0063,
            /// Custom event 45
            CustomEvent45 = 0x0064,
            /// Custom event 46
            CustomEvent46 = 0x0065,
            /// Custom event 47
            CustomEvent47 = 0x0066,
            /// Custom event 48
            CustomEvent48 = 0x0067,
            /// Custom event 49
            CustomEvent49 = 0x0068,
            /// Custom event 50
            CustomEvent50 = 0x0069,
            /// Custom event 51
            CustomEvent51 = 0x006A,
            /// Custom event 52
            CustomEvent52 = 0x006B,
            /// Custom event 53
            CustomEvent53 = 0x006C,
            /// Custom event 54
            CustomEvent54 = 0x006D,
            /// Custom event 55
            CustomEvent55 = 0x006E,
            /// Custom event 56
            CustomEvent56 = 0x006F,
            /// Custom event 57
            CustomEvent57 = 0x0070,
            /// Custom event 58
            CustomEvent58 = 0x0071,
            /// Custom event 59
            CustomEvent59 = 0x0072,
            /// Custom event 60
            CustomEvent60 = 0x0073,
            /// Custom event 61
            CustomEvent61 = 0x0074,
            /// Custom event 62
            CustomEvent62 = 0x0075,
            /// Custom event 63
            CustomEvent63 = 0x0076,
            /// Custom event 64
            CustomEvent64 = 0x0077,
            /// Custom event 65
            CustomEvent65 = 0x0078,
            /// Custom event 66
            CustomEvent66 = 0x0079,
            /// Custom event 67
            CustomEvent67 = 0x007A,
            /// Custom event 68
            CustomEvent68 = 0x007B,
            /// Custom event 69
            CustomEvent69 = 0x007C,
            /// Custom event 70
            CustomEvent70 = 0x007D,
            /// Custom event 71
            CustomEvent71 = 0x007E,
            /// Custom event 72
            CustomEvent72 = 0x007F,
            /// Custom event 73
            CustomEvent73 = 0x0080,
            /// Custom event 74
            CustomEvent74 = 0x0081,
            /// Custom event 75
            CustomEvent75 = 0x0082,
            /// Custom event 76
            CustomEvent76 = 0x0083,
            /// Custom event 77
            CustomEvent77 = 0x0084,
            /// Custom event 78
            CustomEvent78 = 0x0085,
            /// Custom event 79
            CustomEvent79 = 0x0086,
            /// Custom event 80
            CustomEvent80 = 0x0087,
            /// Custom event 81
            CustomEvent81 = 0x0088,
            /// Custom event 82
            CustomEvent82 = 0x0089,
            /// Custom event 83
            CustomEvent83 = 0x008A,
            /// Custom event 84
            CustomEvent84 = 0x008B,
            /// Custom event 85
            CustomEvent85 = 0x008C,
            /// Custom event 86
            CustomEvent86 = 0x008D,
            /// Custom event 87
            CustomEvent87 = 0x008E,
            /// Custom event 88
            CustomEvent88 = 0x008F,
            /// Custom event 89
            CustomEvent89 = 0x0090,
            /// Custom event 90
            CustomEvent90 = 0x0091,
            /// Custom event 91
            CustomEvent91 = 0x0092,
            /// Custom event 92
            CustomEvent92 = 0x0093,
            /// Custom event 93
            CustomEvent93 = 0x0094,
            /// Custom event 94
            CustomEvent94 = 0x0095,
            /// Custom event 95
            CustomEvent95 = 0x0096,
            /// Custom event 96
            CustomEvent96 = 0x0097,
            /// Custom event 97
            CustomEvent97 = 0x0098,
            /// Custom event 98
            CustomEvent98 = 0x0099,
            /// Custom event 99
            CustomEvent99 = 0x009A,
            /// Custom event 100
            CustomEvent100 = 0x009B,
            /// Custom event 101
            CustomEvent101 = 0x009C,
            /// Custom event 102
            CustomEvent102 = 0x009D,
            /// Custom event 103
            CustomEvent103 = 0x009E,
            /// Custom event 104
            CustomEvent104 = 0x009F,

        }

        /// <summary>
        /// Number of event type names in each key block of the header; the three blocks together
        /// cover 32 + 32 + 64 = 128 names.
        /// </summary>
        public const int NumberOfEventTypesInKey2 = 0x20;	// 32
        public const int NumberOfEventTypesInKey3 = 0x20;   // 32
        public const int NumberOfEventTypesInKey4 = 0x40;   // 64

        /// <summary>
        /// Byte size of each key block, as slot count times bytes per name: 32 * 32 = 1024, 32 * 32
        /// = 1024, and 64 * 64 = 4096, for 6144 bytes in all.
        /// </summary>
        public const int EventListKey2Size = NumberOfEventTypesInKey2 * 32;  // 1024
        public const int EventListKey3Size = NumberOfEventTypesInKey3 * 32; // 1024
        /// <summary>
        /// Key block 4 uses 64-byte names, not 32, so its block is four times the size of blocks 2
        /// and 3.
        /// </summary>
        public const int EventListKey4Size = NumberOfEventTypesInKey4 * 64; // 4096

        /// Size of event in bytes as stored in the .tvx file
        internal const int EventSize = 6;

        /// Amount of event storage capacity in bytes
        internal const int TotalEventListSize = 12288;
        
        /// Number of available slots for recorded events
        internal const int TotalNumberOfEvents = 2048;

        /// mask for event type
        internal const UInt16 EventTypeMask = 0b1111_1111_0000_0000;
        /// shift for event type
        internal const UInt16 EventTypeShiftAmount = 8;
        /// mask for numerical value
        internal const UInt16 NumericalValueMask = 0b0000_0000_1111_1111;
        /// shift for numerical value
        internal const UInt16 NumericalValueShiftAmount = 0;

        /// mask for month
        internal const UInt16 MonthMask = 0b1111_0000_0000_0000;
        /// shift for month
        internal const UInt16 MonthShiftAmount = 12;

        /// mask for day
        internal const UInt16 DayMask = 0b0000_1111_1000_0000;
        /// shift for day
        internal const UInt16 DayShiftAmount = 7;

        /// mask for hour
        internal const UInt16 HourMask = 0b0000_0000_0111_1100;
        /// shift for hour
        internal const UInt16 HourShiftAmount = 2;

        /// mask for minute
        internal const UInt16 MinuteMask = 0b1111_1100_0000_0000;
        /// shift for minute
        internal const UInt16 MinuteShiftAmount = 10;

        /// mask for second
        internal const UInt16 SecondMask = 0b0000_0011_1111_0000;
        /// shift for second
        internal const UInt16 SecondShiftAmount = 4;

        /// mask for second mantissa
        internal const UInt16 SecondMantissaMask = 0b0000_0000_0000_1111;
        /// shift for second mantissa
        internal const UInt16 SecondMantissaShiftAmount = 0;
    }
}
