using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data.Packets
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InfoPacketHeader : IPacketHeader
    {
        public Guid InfoTypeId;
        public InfoUpdateType UpdateType;
        public int InfoPacketType;
        public PacketCompression Compression;
        private int _dataSize;

        public short GetPacketItemCount() { return 0; }
        public int GetDataSize() { return _dataSize; }
        public void SetDataSize(int size) { _dataSize = size; }
    }

    /// <summary>
    /// Carries one info object; the header names its kind (InfoTypes id) and the data is the
    /// object written by the DataContract serializer, compressed when asked.
    /// </summary>
    [Serializable]
    public class InfoPacket : APacket<InfoPacketHeader>
    {
        private IInfoBase _info;

        public InfoPacket() : base(PacketTypes.SerializedPacket) { }

        public InfoPacket(Guid infoTypeId) : this(PacketTypes.SerializedPacket, infoTypeId) { }

        protected InfoPacket(Guid packetType, Guid infoTypeId) : base(packetType)
        {
            _header.InfoTypeId = infoTypeId;
        }

        public InfoPacket(IInfoBase info) : this(info, PacketCompression.NoCompression) { }

        /// <summary>
        /// An info sent as a change of the given kind (e.g. an event added, updated or deleted).
        /// </summary>
        public InfoPacket(IInfoBase info, InfoUpdateType updateType, int infoPacketType) : this(info)
        {
            _header.UpdateType = updateType;
            _header.InfoPacketType = infoPacketType;
        }

        public InfoPacket(IInfoBase info, PacketCompression compression) : base(PacketTypes.SerializedPacket)
        {
            _info = info;
            _header.InfoTypeId = info.InfoType;
            _header.Compression = compression;
        }

        public Guid InfoTypeId
        {
            get { return _header.InfoTypeId; }
        }

        public InfoUpdateType UpdateType
        {
            get { return _header.UpdateType; }
            set { _header.UpdateType = value; }
        }

        public IInfoBase Info
        {
            get { return _info; }
            set
            {
                _info = value;
                _header.InfoTypeId = value.InfoType;
            }
        }

        /// <summary>
        /// When the packet was made (PC time); not sent with the packet.
        /// </summary>
        public DateTime Timestamp { get; set; } = Toolbox.Utils.TimeTools.Now;

        protected override byte[] Data
        {
            get
            {
                if (_info == null)
                    return new byte[0];
                using (MemoryStream stream = new MemoryStream())
                {
                    new DataContractSerializer(_info.GetType()).WriteObject(stream, _info);
                    return PacketCompressor.Compress(stream.ToArray(), _header.Compression);
                }
            }
            set
            {
                Type type;
                _info = null;
                if (value.Length == 0 || !InfoTypes.TryGetCacheTypeFromInfoType(_header.InfoTypeId, out type))
                    return;
                using (var reader = System.Xml.XmlDictionaryReader.CreateTextReader(PacketCompressor.Decompress(value, _header.Compression), System.Xml.XmlDictionaryReaderQuotas.Max))
                {
                    // The getter writes the info's own type, which an info type id may not name
                    // (a LabelCollection reports LabelInfo): then the root element names it.
                    var serializer = new DataContractSerializer(type);
                    if (!serializer.IsStartObject(reader))
                        serializer = new DataContractSerializer(type.Assembly.GetType(type.Namespace + "." + reader.LocalName, true));
                    _info = (IInfoBase)serializer.ReadObject(reader);
                }
            }
        }
    }

    /// <summary>
    /// A notification without content: the info type id alone says what happened.
    /// </summary>
    [Serializable]
    public class NotifyInfoPacket : InfoPacket
    {
        public NotifyInfoPacket() : base(PacketTypes.NotifyPacket, Guid.Empty) { }

        public NotifyInfoPacket(Guid infoTypeId) : base(PacketTypes.NotifyPacket, infoTypeId) { }
    }

    /// <summary>
    /// An error or warning: status, a string code (a Strings resource name) and extra text.
    /// </summary>
    [Serializable]
    [DataContract]
    public class IssuePacketHeader
    {
        public IssuePacketHeader() { }

        public IssuePacketHeader(Exception ex) : this(IssueStatus.Error, "ErrorString", ex.Message) { }

        public IssuePacketHeader(IssueStatus status, string stringCode, string extraMessage)
        {
            Status = status;
            StringCode = stringCode;
            ExtraMessage = extraMessage;
        }

        [DataMember] public IssueStatus Status { get; set; }
        [DataMember] public string StringCode { get; set; }
        [DataMember] public string ExtraMessage { get; set; }

        /// <summary>
        /// The localized text of StringCode (the code itself when there is no such resource).
        /// </summary>
        public string LocalizedMessage
        {
            get { return ralvaTra.Localization.Strings.ResourceManager.GetString(StringCode ?? string.Empty) ?? StringCode; }
        }
    }

    [Serializable]
    public class IssuePacket : AObjectPacket<IssuePacketHeader>
    {
        public IssuePacket() : base(PacketTypes.IssuePacket) { }

        public IssuePacket(IssuePacketHeader header) : base(PacketTypes.IssuePacket, header) { }

        public IssuePacket(Exception ex) : this(new IssuePacketHeader(ex)) { }

        public new IssuePacketHeader Header
        {
            get { return Payload; }
        }
    }
}
