/*
 * Holds the fixed identifier of the default event palette.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public static class EventPalettes
    {
        public static readonly Guid DefaultPaletteId = new Guid("89f11fb5-fb58-4d3a-879d-faf2ad72f358");
    }
}
