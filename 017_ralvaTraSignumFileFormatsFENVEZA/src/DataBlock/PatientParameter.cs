/*
 * Holds one descriptor from a patient block header: name length, data length, data type and unit,
 * each read from a single byte.
 */
namespace ralvaTra.Signum.FileFormats.FENVEZA.DataBlock
{
    internal class PatientParameter
    {
        public int NameLengthOfParam { get; set; }
        public int DataLengthOfParam { get; set; }
        public int DataTypeOfParam { get; set; }
        public int UnitOfParam { get; set; }
    }
}
