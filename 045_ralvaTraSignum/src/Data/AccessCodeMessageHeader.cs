/*
 * Holds the element name and XML namespace of the access-code message header.
 */
namespace ralvaTra.Signum.Data
{
    public static class AccessCodeMessageHeader
    {
        public const string Name = "AccessCode";
        public const string NameSpace = "http://ieeg.fenmerio.com";
    }
}
