/*
 * A calculator that takes an exam Guid and returns string values for formulas.
 */
using System;
namespace ralvaTra.Patient.Reports.Parser.Interfaces
{
	public interface IReportFieldCalculator
	{
		void Initialize(Guid examId);
		string GetValue(string formula);
	}
}
