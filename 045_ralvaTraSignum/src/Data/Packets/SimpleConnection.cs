using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// A connection in an imported connection file (XML, ArrayOfSimpleConnection).
    /// </summary>
    public class SimpleConnection
    {
        public string Name { get; set; }
        public ConnectionType ConnectionType { get; set; }
        public string Identity { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
    }
}
