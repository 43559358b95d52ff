/*
 * Plain data holder with five string properties describing an exam space; it has no behavior.
 */
namespace ralvaTra.Monitoring.CentralMonitor.ViewModels.Settings
{
	public class ExamSpace
	{
		public string ExamSpaceName { get; set; }
		public string ComputerName { get; set; }
		public string DefaultExamType { get; set; }
		public string DefaultPerspective { get; set; }
		public string Licenses { get; set; }
	}
}
