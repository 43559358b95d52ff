using System;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Rights a user holds on a visit or an exam. Levels travel as int (service calls, granted
	/// access), so every value stays below 2^31. Bits 0, 2 and 3 are the legacy levels; bits 1, 4, 5
	/// and 6 (mask 114) are the basic read/write/delete/create rights; the 2.0 levels and detailed
	/// rights follow. Names that mean the same right share its bit.
	/// </summary>
	[Flags]
	public enum AccessLevel
	{
		None = 0,
		NoAccess = 0,

		// Legacy levels, same values as LegacyAccessLevel.
		Anonymous = 1 << 0,
		FullReadOnlyAccess = 1 << 2,
		FullAccess = 1 << 3,

		// Basic rights (mask 114).
		Read = 1 << 1,
		Write = 1 << 4,
		Delete = 1 << 5,
		Create = 1 << 6,

		// 2.0 levels.
		FullReadOnlyAccess20 = 1 << 7,
		FullAccess20 = 1 << 8,
		Analysis = 1 << 9,
		Blinded = 1 << 10,

		// Detailed rights.
		ExportAnonymizedDataFiles = 1 << 11,
		ExportDataFiles = 1 << 12,
		EditReport = 1 << 13,
		EditDiagnosis = 1 << 14,
		EditSeizureClassification = 1 << 15,
		ExportForPublication = 1 << 16,
		UseOperationalMode = 1 << 17,
		EditPatientInformation = 1 << 18,
		DisplayPatientInformation = 1 << 19,
		DisplayRawData = 1 << 20,
		ExportRawData = 1 << 21,
		See4ADNotifications = 1 << 22,
		Review4ADNotifications = 1 << 23,
		Execute = 1 << 24,
		StateChange = 1 << 25,
		ConfigurationChange = 1 << 26,
		RemoteHardwareControl = 1 << 27,
		ModifyAccess = 1 << 28,
		CanLockExams = 1 << 29,
		IsEmployee = 1 << 30,

		// Other names of the same rights.
		View = Read,
		ReadEarlierVersion = Read,
		ReadVisit = Read,
		ReadExam = Read,
		ReadPatient = Read,
		ReadPatientName = Read,
		ReadPatientCodesex = Read,
		ReadPatientBirthdate = Read,
		CanSeeExams = Read,
		ExameCanBeViewed = Read,
		CanViewUnlockedExam = Read,
		ReadNonAnonomized = DisplayPatientInformation,
		Review = DisplayRawData,
		Modify = Write,
		WriteVisit = Write,
		WriteExam = Write,
		CanEditExams = Write,
		CanModifyExam = Write,
		CanChangeContentOfExam = Write,
		WritePatient = EditPatientInformation,
		EditLayout = ConfigurationChange,
		Interpretation = EditReport,
		Recording = UseOperationalMode,
		Transfer = ExportDataFiles,
		Anonymize = ExportAnonymizedDataFiles,
		DeleteExam = Delete,
		CanDeleteExams = Delete,
		CanDeleteExam = Delete,
		CanCreateNewDatabaseRecords = Create,

		// Combinations.
		Medium = Read | Write,
		ImportAccess = Read | Write | Create,
		VisitCreator = Read | Write | Delete | Create | DisplayPatientInformation | EditPatientInformation,
		All = int.MaxValue,
		AllOwnerRights = All,
		Full = All,
		Unrestricted = All,
	}

	/// <summary>
	/// Access levels stored before the flag based <see cref="AccessLevel"/>; see
	/// <see cref="AccessLevels"/> for the conversions.
	/// </summary>
	public enum LegacyAccessLevel
	{
		Anonymous = 1 << 0,
		FullReadOnlyAccess = 1 << 2,
		FullAccess = 1 << 3,
	}
}
