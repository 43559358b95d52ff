/*
 * Defines two shared string constants, a name and its namespace, as one fixed pair.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace ralvaTra.Patient.Data
{
    public static class ClientIdMessageHeader
    {
        public const string Name = "ClientId";
        public const string NameSpace = "http://messages.example";
    }

}
