/*
 * Models a 64-byte native exception record as an unlabelled block, plus a nested 32-byte block for
 * its parameters.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.VisualC;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=64)]
internal struct EHExceptionRecord
{
	#region EHParameters
	/// <summary>
	/// Public nested type marked as not CLS-compliant; only its 32-byte size is visible to managed
	/// code.
	/// </summary>
	[NativeCppClass()]
	[CLSCompliant(false)]
	[StructLayout(LayoutKind.Sequential, Size=32)]
	public struct EHParameters
	{
		private long data;
	}
	#endregion

	// Fields
	private long data;
}
