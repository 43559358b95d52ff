namespace ralvaTra.Signum.Server.Data
{
	/// <summary>
	/// The values start at 1, so a default value of 0 matches neither action.
	/// </summary>
	public enum DatabaseAction
	{
		Create = 1,
		Update = 2,
		// The names the Signum controls' config views use.
		None = 0,
		CreateDatabase = Create
	}

	public enum DatabaseAuthentication
	{
		Windows = 0,
		SQLServer = 1,
		WindowsAuthentication = Windows
	}
}
