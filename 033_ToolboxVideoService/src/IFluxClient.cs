/*
 * Contract for a receiver that is handed byte-array packets one at a time.
 */
using System;

namespace Toolbox.VideoService
{
    public interface IFluxClient
    {
        void PushPacket(Byte[] packet);
    }
}
