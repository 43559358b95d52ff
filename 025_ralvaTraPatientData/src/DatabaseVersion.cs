/*
 * Fixed database version numbers, major 3, minor 0 and hotfix 0, returned as constants from
 * read-only properties.
 */
namespace ralvaTra.Patient.Data
{
    public static class DatabaseVersion
    {
        public static int CurrenMajorVersion {
            get {
                return 3;
            }
        }

        public static int CurrentMinorVersions {
            get {
                return 0;
            }
        }

        public static int CurrentHotfix {
            get {
                return 0;
            }
        }
    }
}
