/*
 * Immutable data contract bundling what is passed on to open an exam: user, exam, visit and
 * patient records, exam and workarea paths, a granted access level, and assembly and class names
 * for a data-access type, an exam-info provider type and a target-file-format data-access type.
 * Every value is set once by the constructor.
 */
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	[DataContract]
	public class ServiceAccessInfo
	{
		/// <summary>
		/// Parameter order differs from the assignment order: examInfoAssemblyName and
		/// examInfoClassName fill the IExamInfoProvider properties, and accessLevelGranted sits
		/// between the data-access names and those.
		/// </summary>
		public ServiceAccessInfo(UserInfo user, ExamInfo exam, VisitInfo visit, PatientInfo patient, string path, string examWorkareaPath,
			string dataAccessAssemblyName, string dataAccessClassName, int accessLevelGranted, string examInfoAssemblyName, string examInfoClassName,
			string targetFileFormatDataAccessAssemblyName, string targetFileFormatDataAccessClassName)
		{
			UserInfo = user;
			ExamInfo = exam;
			VisitInfo = visit;
			PatientInfo = patient;
			Path = path;
			ExamWorkareaPath = examWorkareaPath;
			AccessLevelGranted = accessLevelGranted;
			IDataAccessAssemblyName = dataAccessAssemblyName;
			IDataAccessClassName = dataAccessClassName;
			IExamInfoProviderAssemblyName = examInfoAssemblyName;
			IExamInfoProviderClassName = examInfoClassName;
			TargetFileFormatDataAccessAssemblyName = targetFileFormatDataAccessAssemblyName; 
			TargetFileFormatDataAccessClassName = targetFileFormatDataAccessClassName;
		}

		[DataMember]
		public string Path { get; private set; }

		[DataMember]
		public string ExamWorkareaPath { get; private set; }

		/// <summary>
		/// Plain int with no range check here.
		/// </summary>
		[DataMember]
		public int AccessLevelGranted { get; private set; }

		#region Encapsulation

		[DataMember]
		public UserInfo UserInfo { get; private set; }

		[DataMember]
		public ExamInfo ExamInfo { get; private set; }

		[DataMember]
		public VisitInfo VisitInfo { get; private set; }

		[DataMember]
		public PatientInfo PatientInfo { get; private set; }

		#endregion

		/// <summary>
		/// Types are named by assembly and class strings so they serialize; nothing here loads or
		/// verifies them.
		/// </summary>
		[DataMember]
		public string IDataAccessAssemblyName { get; private set; }

		[DataMember]
		public string IDataAccessClassName { get; private set; }

		[DataMember]
		public string IExamInfoProviderAssemblyName { get; private set; }

		[DataMember]
		public string IExamInfoProviderClassName { get; private set; }

		/// <summary>
		/// Separate pair naming a data-access type for a target file format, alongside the
		/// IDataAccess pair.
		/// </summary>
		[DataMember]
		public string TargetFileFormatDataAccessAssemblyName { get; private set; }

		[DataMember]
		public string TargetFileFormatDataAccessClassName { get; private set; }
	}
}
