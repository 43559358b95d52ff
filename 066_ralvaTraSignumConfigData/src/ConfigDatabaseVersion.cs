namespace ralvaTra.Signum.Config.Data
{
	/// <summary>
	/// This is the database (config) version. Keep in mind when changing constants. That this will force all logedIn users to change database.
	/// This should only be modified if the database is updated. 
	/// </summary>
	public static class ConfigDatabaseVersion
	{
		/// <summary>
		/// Major part of the expected config schema version, currently 2.0.5; any change here is
		/// treated as a database change for logged-in users.
		/// </summary>
		public static int CurrenMajorVersion
		{
			get { return 2; }
		}

		public static int CurrentMinorVersion
		{
			get { return 0; }
		}

		public static int CurrentHotfix
		{
			get { return 5; }
		}
	}
}
