/*
 * Parameterless exception type carrying a fixed message about non-conforming workarea paths.
 */
using System;

namespace ralvaTra.Patient.Data
{
	public class InvalideWorkareaPathException : Exception
	{
		public InvalideWorkareaPathException()
			: base("The path doesn't conform to the workarea specification") {}
	}
}
