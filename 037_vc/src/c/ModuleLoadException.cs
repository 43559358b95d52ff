/*
 * Internal exception for a C++ module that fails to load; it adds only a constant message and
 * forwards every constructor argument, including serialized state, to System.Exception.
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
	#region ModuleLoadException
	[Serializable()]
	internal class ModuleLoadException : System.Exception
	{
		/// <summary>
		/// The text ends in a newline, so anything appended after it starts on its own line.
		/// </summary>
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			return;
		}
		public ModuleLoadException(String message, System.Exception innerException) : base(message, innerException)
		{
			return;
		}
		public ModuleLoadException(String message) : base(message)
		{
			return;
		}
	}
	#endregion
}
