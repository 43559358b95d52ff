using System;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Kinds of clients attached to a recorder's remote control; commands are sent to every client
	/// whose type is contained in the target flags, so All reaches every kind.
	/// </summary>
	[Flags]
	public enum RemoteClientType
	{
		None = 0,
		SignumClient = 1 << 0,
		RemoteControl = 1 << 1,
		RemoteControlOut = 1 << 2,
		ThumbnailRecordingDisplay = 1 << 3,
		All = SignumClient | RemoteControl | RemoteControlOut | ThumbnailRecordingDisplay,
	}
}
