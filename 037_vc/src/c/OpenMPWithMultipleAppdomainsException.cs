/*
 * Internal exception with no message of its own; it has only a default constructor and a
 * serialization constructor, and both delegate straight to System.Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.VisualC;

namespace c
{
	#region OpenMPWithMultipleAppdomainsException
	[Serializable()]
	internal class OpenMPWithMultipleAppdomainsException : System.Exception
	{
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			return;
		}
		/// <summary>
		/// No message is passed, so Message returns the base class's default text.
		/// </summary>
		public OpenMPWithMultipleAppdomainsException()
		{
			return;
		}
	}
	#endregion
}
