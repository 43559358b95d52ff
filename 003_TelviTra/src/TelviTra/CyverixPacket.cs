// The TELLERA bridge queues its replies as Stratus packets: CyverixPacket is the bridge's name for them.
global using CyverixPacket = SelraLor.Packets.StratusPacket;
