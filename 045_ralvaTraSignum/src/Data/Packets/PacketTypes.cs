/*
 * Fixed Guids that identify packet kinds. Each packet passes one of them to its base constructor,
 * and StoragePacket.Split copies PacketType so that the pieces keep their kind. The fields are
 * static readonly because a Guid cannot be a C# constant, so they cannot be used as switch case
 * labels; compare them with == or Equals.
 */
using System;

namespace ralvaTra.Signum.Data.Packets
{
    public static class PacketTypes
    {
        /// <summary>
        /// Default type of StoragePacket, so its Clone, CloneInfo and FromDataPacket all produce
        /// packets of this type.
        /// </summary>
        public static readonly Guid StoragePacket = new Guid("944C8B4D-3EE0-481f-ADCF-37EC012DA836");
        /// <summary>
        /// Used by StoragePacketSkipLive, whose Clone keeps this type.
        /// </summary>
        public static readonly Guid StoragePacketSkipLive = new Guid("558CDD25-0CDC-4B61-B139-2F0CA6672360");
        /// <summary>
        /// Used by StoragePacketSkipFile, whose Clone keeps this type.
        /// </summary>
        public static readonly Guid StoragePacketSkipFile = new Guid("27661554-3E47-438D-A09F-DD052E7E02BD");
        public static readonly Guid StoragePacketInt = new Guid("D8BE7D29-9A05-40A7-8262-F34B3F1E9445");
        public static readonly Guid DataPacket = new Guid("B58CFA2F-98C3-45da-9B99-53C4344B5054");
        public static readonly Guid DisplayPacket = new Guid("91D8F251-B1B9-4d72-B992-4A170ACF335D");
        public static readonly Guid SerializedPacket = new Guid("1D18BFD4-1369-4bca-A74E-4C875A8FDA39");
        public static readonly Guid FloatPacket = new Guid("52540527-8001-4723-8AD5-53740C8716F7");
        public static readonly Guid HalfwavePacket = new Guid("D79E2732-AA14-4950-8448-FCB2174C48A7");
        public static readonly Guid SpectrumPacket = new Guid("ED343C21-09B7-432D-B3DE-DB405AE679C9");
        public static readonly Guid MatrixPacket = new Guid("016677C7-A8B3-4247-B9EF-BC97D26DECC3");
        public static readonly Guid MatrixDataPacket = new Guid("671C4885-622F-45B5-B2DB-6089531CDE95");
        public static readonly Guid VideoPacket = new Guid("A9C1226B-DCE2-4AF5-9D33-EF1F64C2DAC1");
        public static readonly Guid RecordingCommand = new Guid("46E0206C-9FC0-4086-9B5F-A5EE2527CD86");
        public static readonly Guid RecordingStatus = new Guid("5AE9A796-A6D0-4373-8CB9-14D53FDFF791");
        public static readonly Guid AmplifierStatusPacket = new Guid("012C6423-47D4-4E08-A276-A47490A384B5");
        public static readonly Guid ImpedancePacket = new Guid("BBD0716C-4853-48F8-82A6-959C942412D8");
        public static readonly Guid VideoSyncPacket = new Guid("B8B9690E-17B1-4B3E-B4A4-824A41C06F2A");
        public static readonly Guid NotifyPacket = new Guid("F9D1CC11-613A-4024-B231-96D3880021A4");
        public static readonly Guid DiskStatusPacket = new Guid("E007A245-295E-4B4B-BFBC-0640DD1F0BA9");
        public static readonly Guid IssuePacket = new Guid("4ABBC54D-518E-488C-9102-69294E2CC37E");
        public static readonly Guid TimingInfoPacket = new Guid("C75202B5-0505-4D81-8859-659592ED7EA2");
        public static readonly Guid AmplifierConnectionPacket = new Guid("666657D2-ABB5-4FE4-A2C2-74B21C01CC39");
        /// <summary>
        /// Used by ContinuousImpedancePacket and kept by its Clone.
        /// </summary>
        public static readonly Guid ContinuousImpedancePacket = new Guid("19B2ACE4-186C-464B-B273-6308EDD01A8E");
        public static readonly Guid OverviewSetupPacket = new Guid("5AADA611-C877-4A57-A199-C64CAF4C7C8D");
        public static readonly Guid TrendPacket = new Guid("3F0B8C52-7E4D-4C1B-9A7E-52D3A1E6C0B4");

    }
}
