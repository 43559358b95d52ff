/*
 * Reserves 64 bytes for a native C++ object; one long names eight of them and the other 56 are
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
[StructLayout(LayoutKind.Sequential, Size=64)]
internal struct NativeBlock64B
{
	// Fields
	private long pre;
}
