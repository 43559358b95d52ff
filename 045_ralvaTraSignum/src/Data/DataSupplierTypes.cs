/*
 * Fixed identifiers for the data supplier kinds, each exposed as a static read-only property.
 * Every getter parses its literal into a new Guid on each call. Guid is a value type with value
 * equality, so callers compare results with == or Equals and don't depend on a shared instance.
 * Nothing here ties an identifier to a type or behaviour, so these values only serve as keys that
 * other code matches against.
 */
using System;

namespace ralvaTra.Signum.Data
{

    public static class DataSupplierTypes
    {
        public static Guid PrintSupplier { get { return new Guid("C77ACA2C-7523-444C-90B5-BD36CA66B98F"); } }

        public static Guid ReviewTracesSupplier { get { return new Guid("D818186F-43FF-47A7-9398-9882094D63A1"); } }

        public static Guid OverviewSupplier { get { return new Guid("8D5FEFC1-4357-42C4-9F77-677E10369760"); } }

        public static Guid RawDataSupplier { get { return new Guid("B5FCBA62-E3FA-4B34-B957-0CCA96695989"); } }

        public static Guid RawDataSupplier2 { get { return new Guid("D02031DF-6E0C-40F7-9538-1964632BEF6F"); } }

        public static Guid ContiniousFilteredDataSupplier { get { return new Guid("AA783C99-A15E-428A-B8C8-E13AF38E6D21"); } }

        public static Guid StorageDataSupplier { get { return new Guid("3E85E662-8008-4963-B859-11EC9A5A84B2"); } }

        public static Guid RealRawDataSupplier { get { return new Guid("0293228C-E18B-47AC-971D-12C69D8F3A5D"); } }

        public static Guid SleepStagingDataSupplier { get { return new Guid("42416C31-D2C2-42C6-9AC0-B66FBEDE2805"); } }

        public static Guid ICADataSupplier { get { return new Guid("2DF248B6-8300-4DCA-B63C-35283A46F12E"); } }

        public static Guid ICARawDataSupplier { get { return new Guid("525EB0E1-3B82-4691-BF3D-487E49EE8ECD"); } }

        public static Guid GenerateSourceMatricesDataSupplier { get { return new Guid("48275D0B-484C-4A4C-B355-168C8378A3F4"); } }

        public static Guid HalfwaveDecompositionDataSupplier { get { return new Guid("B06F6A3A-D5B1-466C-932A-A695CDE45980"); } }

        /// <summary>
        /// The braced literal is a format that Guid's string constructor accepts, so the braces
        /// don't change the parsed value.
        /// </summary>
        public static Guid SpectrumDataSupplier { get { return new Guid("{6227E8FD-CC9C-4184-B11D-3FD5DA86E285}"); } }

        public static Guid BSSDataSupplier { get { return new Guid("A1160FEA-4177-42E1-B86C-AFC9222045AA"); } }

        public static Guid SpikeAndSeizureSupplier { get { return new Guid("1fa75d9a-c265-4610-a12b-4589475b8d42"); } }
    }
}
