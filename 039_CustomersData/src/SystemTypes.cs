/*
 * Fixed Guid identifiers for system kinds. Each getter parses its string into a new Guid value on
 * every read, so there is no shared instance to modify.
 */
namespace Customers.Data
{
    public static class SystemTypes
    {
        public static global::System.Guid DesktopCentrum
        {
            get { return new global::System.Guid("ded3650c-7326-4fac-b49c-901540b94d30"); }
        }

        public static global::System.Guid DesktopReview
        {
            get { return new global::System.Guid("397774ed-8ae0-4129-8730-3659c42b0bac"); }
        }

        public static global::System.Guid DesktopAcquisition
        {
            get { return new global::System.Guid("41b0a18b-f313-416c-bb07-e1501762e871"); }
        }

        public static global::System.Guid Server
        {
            // Written in upper case, but Guid parsing ignores case, so it equals the same Guid
            // written in lower case.
            get { return new global::System.Guid("ED4C307A-E1C7-4847-92FF-0D912BB41C32"); }
        }
    }
}
