/*
 * Enumerations for report field value types, notch filter frequency in hertz and task priority.
 */
using System;

namespace ralvaTra.Patient.Extensions
{
	[Serializable]
	public enum ReportFieldType
	{
		TypeBinary,
		TypeString,
		TypeBool,
		TypeDouble
	}

	public enum NotchFrequency : ushort
	{
		NotSpecified = 0,
		/// <summary>
		/// These aliases all equal zero, so a zero value prints under only one of the names.
		/// </summary>
		UseDefault = NotSpecified,
		None = NotSpecified,
		DONT_CARE = NotSpecified,
		FiftyHz = 50,
		SixtyHz = 60,
		// The names the Acquire config wizard uses.
		Unknown = NotSpecified, Hz50 = FiftyHz, Hz60 = SixtyHz
	}

	public enum TaskPriority
	{
		Lowest = -2,
		BelowNormal = -1,
		Normal = 0,
		AboveNormal = 1,
		Highest = 2
	}
}
