/*
 * Reserves 168 bytes for a native C++ object flagged UnsafeValueType and declares only one
 * eight-byte field.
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
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size=168)]
internal struct FFSourceSettings
{
	// Fields
	private long ExitSource;
}
