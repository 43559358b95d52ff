using IntelliVue;
using System;
using System.Collections.Generic;

namespace MDS_Data
{
    /// <summary>
    /// Values read from an association message (the accept carries the connection-setup values).
    /// </summary>
    public class AssociationMsg
    {
        public SessionHeaderType Type;
        public ushort MsgLength;
        public uint ProtocolVersion;
        public uint NomenclatureVersion;
        public uint FunctionalUnits;
        public uint SystemType;
        public uint StartupMode;
        public uint PollProfileRevision;
        public uint Min_poll_period;
        public uint Max_mtu_rx;
        public uint Max_mtu_tx;
        public uint Max_bw_tx;
        public uint PollProfileOptions;
        public uint PollProfileExtOptions;

        public string ToLogString()
        {
            return string.Format("ProtocolVersion=0x{0:X8} NomenclatureVersion=0x{1:X8} FunctionalUnits=0x{2:X8} SystemType=0x{3:X8} StartupMode=0x{4:X8}\n" +
                                 "PollProfileRevision=0x{5:X8} Min_poll_period={6} Max_mtu_rx={7} Max_mtu_tx={8} Max_bw_tx={9} PollProfileOptions=0x{10:X8} PollProfileExtOptions=0x{11:X8}",
                                 ProtocolVersion, NomenclatureVersion, FunctionalUnits, SystemType, StartupMode,
                                 PollProfileRevision, Min_poll_period, Max_mtu_rx, Max_mtu_tx, Max_bw_tx, PollProfileOptions, PollProfileExtOptions);
        }
    }

    public class GlbHndl
    {
        public ushort ContextId;
        public ushort Handle;
    }

    public class ManObjectId
    {
        public ObjectClasses ObjClass;
        public GlbHndl ObjInst;
    }

    /// <summary>
    /// The MDS Create Event Report the monitor sends after the association: the managed object,
    /// its event time and the attribute ids it listed.
    /// </summary>
    public class CreateEventReport
    {
        public ushort InvokeId;
        public ManObjectId ManagedObject;
        public uint EventTime;
        public ObjectClasses EventType;
        public List<AttributeIDs> Attributes = new List<AttributeIDs>();
    }

    /// <summary>
    /// Production specification (NOM_ATTR_ID_PROD_SPECN): component id and text per spec type.
    /// </summary>
    public class ProductionSpecs
    {
        public List<Tuple<MDS_ProdSpecType, MDS_ComponentId, string>> Entries = new List<Tuple<MDS_ProdSpecType, MDS_ComponentId, string>>();
    }

    /// <summary>
    /// Sample array specification of one wave, kept by label so later wave data can be scaled.
    /// </summary>
    public class WaveSpec
    {
        public NuLabelId LabelId;
        public ushort ArraySize;
        public byte SampleSize;
        public byte SignificantBits;
        public uint SamplePeriod;       // 1/8 ms units
        public double LowerAbsolute, UpperAbsolute;
        public ushort LowerScaled, UpperScaled;

        public WaveSpec() { }

        public WaveSpec(WaveSpec other)
        {
            LabelId = other.LabelId;
            Update(other);
        }

        public void Update(WaveSpec other)
        {
            ArraySize = other.ArraySize;
            SampleSize = other.SampleSize;
            SignificantBits = other.SignificantBits;
            SamplePeriod = other.SamplePeriod;
            LowerAbsolute = other.LowerAbsolute;
            UpperAbsolute = other.UpperAbsolute;
            LowerScaled = other.LowerScaled;
            UpperScaled = other.UpperScaled;
        }
    }

    /// <summary>
    /// Result of setting a priority list: which list and the label ids the monitor accepted.
    /// </summary>
    public class PriorityListResult
    {
        public AttributeIDs Attribute;
        public List<uint> TextIdList = new List<uint>();
    }

    /// <summary>
    /// Frame check sequence of the RS232 frames: 16-bit CRC-CCITT as in RFC 1662 (PPP), sent
    /// least significant byte first.
    /// </summary>
    public static class MDS_CRC
    {
        private const ushort InitFcs = 0xFFFF;
        private const ushort GoodFcs = 0xF0B8;
        private static readonly ushort[] _fcsTable = _MakeTable();

        private static ushort[] _MakeTable()
        {
            ushort[] table = new ushort[256];
            for (int b = 0; b < 256; b++)
            {
                int v = b;
                for (int i = 0; i < 8; i++)
                {
                    v = (v & 1) != 0 ? (v >> 1) ^ 0x8408 : v >> 1;
                }
                table[b] = (ushort)v;
            }
            return table;
        }

        private static ushort _Fcs(byte[] data, int offset, int length)
        {
            ushort fcs = InitFcs;
            for (int i = offset; i < offset + length; i++)
            {
                fcs = (ushort)((fcs >> 8) ^ _fcsTable[(fcs ^ data[i]) & 0xFF]);
            }
            return fcs;
        }

        /// <summary>
        /// True when the first length bytes (header, payload and the 2 FCS bytes) check out.
        /// </summary>
        public static bool VerifyCRC(byte[] data, int length)
        {
            return length >= 2 && _Fcs(data, 0, length) == GoodFcs;
        }

        /// <summary>
        /// The FCS to append after the given bytes (low byte first).
        /// </summary>
        public static ushort CalculateCRC(byte[] data, int offset, int length)
        {
            return (ushort)~_Fcs(data, offset, length);
        }
    }
}
