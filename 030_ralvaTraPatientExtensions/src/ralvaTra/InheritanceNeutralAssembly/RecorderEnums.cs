namespace ralvaTra.InheritanceNeutralAssembly
{
	/// <summary>
	/// Gender as an external recorder sends it; the values match ralvaTra.Patient.Data.GenderEnum,
	/// which the recorder logic compares them with.
	/// </summary>
	public enum GenderType
	{
		UNKNOWN = 2
	}

	/// <summary>
	/// Hand dominance as an external recorder sends it; the values match
	/// ralvaTra.Patient.Data.HandDominanceEnum.
	/// </summary>
	public enum HandDominanceType
	{
		UNKNOWN = 2
	}
}
