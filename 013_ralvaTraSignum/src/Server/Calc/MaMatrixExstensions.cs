/*
 * Copies a data packet into a matrix with one column per channel; the row count comes from the
 * first channel's sample count, so the packet needs at least one channel.
 */
using System;
using System.Runtime.CompilerServices;

using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.Server.Calc
{
    public static class MaMatrixExstensions
    {
        public static void FromDataPacket(this MaMatrix matrix,DataPacket dataPacket)
        {
            matrix.Alloc(dataPacket[0].Count, dataPacket.Count);
            for (int c = 0; c < dataPacket.Count; c++)
            {
                matrix.ReplaceCol(dataPacket[c].Samples, c);
            }
        }
    }
}
