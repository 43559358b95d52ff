/*
 * A Section subclass with no members of its own; only its type sets it apart.
 */
using System.Windows;
using System.Windows.Documents;

namespace ralvaTra.Patient.Reports.Parser.Document
{
    public class FormulaSection : Section
	{
    }
}
