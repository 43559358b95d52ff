/*
 * Exposes two fixed perspective type ids; each read builds a fresh Guid from its constant string.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public static class PerspectiveTypes 
    {
        public static Guid Review { get { return new Guid("3AD4474F-6229-4C91-8813-A8AB2C87E666"); } }
        public static Guid Acquire { get { return new Guid("B13F2505-C4A3-41BD-957E-D991145F73CD"); } }
   
    }
}
