namespace SelraLor
{
    /// <summary>
    /// A message body sent inside a StratusPacket; the type code picks the serializer case.
    /// </summary>
    public interface IPayload
    {
        ushort GetPacketType();
    }
}
