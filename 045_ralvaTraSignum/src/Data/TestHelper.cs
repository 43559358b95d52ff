/*
 * Sets the shared current database settings for the patient store and the configuration store to
 * fixed unit-test server and database names, overwriting the values held before.
 */
namespace ralvaTra.Signum.Data
{
    public class TestHelper
    {
        public static void ConfigureConnectionStrings()
        {
            ralvaTra.Patient.Server.Data.DatabaseSettings.Current.ServerName = @"sqlserver.example\TEST";
            ralvaTra.Patient.Server.Data.DatabaseSettings.Current.DatabaseName = @"patman_unit_tests_6_0";

            ralvaTra.Signum.Server.Data.DatabaseSettings.Current.ConfigServerName = @"sqlserver.example\TEST";
            ralvaTra.Signum.Server.Data.DatabaseSettings.Current.ConfigDatabaseName = @"cfg_unit_tests_6_0";
        }
    }
}
