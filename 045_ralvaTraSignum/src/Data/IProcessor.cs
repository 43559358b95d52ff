/*
 * Declares a disposable packet processor. It transforms packets in Process, accepts them through
 * Push, returns time ranges through Pull and chains to another IProcessor through PreProcessor.
 */
using System;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Data;

public interface IProcessor : IDisposable
{
    IInfoManager InfoManager { set; }
    bool Process(IPacket packetIn, out IPacket[] packetsOut);
    IPacket[] Pull(DateTime start, TimeSpan duration, TimeSpan leftMargin, TimeSpan delay);
    void Push(IPacket packet);
    void Reset();
    string PreProcessDefault { get; }
    /// <summary>
    /// Returns its adjusted start time and duration through out parameters instead of a return
    /// value.
    /// </summary>
    void AddMargin(DateTime timeIn, TimeSpan durIn, out DateTime timeOut, out TimeSpan durOut);
    TimeSpan Delay { get; set; }
    TimeSpan LeftMargin { get; set; }
    bool UpdatePacketSize { get; set; }
    IProcessor PreProcessor { get; set; }

    byte[] GetData(int dataType, out int originalsize);
}
