using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Fault detail of IReader.Open: the reader lost its connection to the recording server.
    /// The fault type alone carries the meaning.
    /// </summary>
    [DataContract]
    public class ReaderConnectionLostFaultFormat
    {
    }
}
