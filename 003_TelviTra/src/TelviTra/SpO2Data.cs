/*
 * Packs SpO2, pulse and a status byte into five bytes with no padding.
 */
using System;
using System.Runtime.InteropServices;

namespace TelviTra
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SpO2Data
    {
        public Int16 SpO2;            //SpO2 Value
        public Int16 Pulse;           //Pulse Value
        public byte Status;           //Noninstatus
    }
}
