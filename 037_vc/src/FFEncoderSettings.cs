/*
 * Reserves 48 bytes for a native C++ object; its int field names four bytes and the other 44 are
 * padding.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.VisualC;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=48)]
internal struct FFEncoderSettings
{
	// Fields
	private int status;
}
