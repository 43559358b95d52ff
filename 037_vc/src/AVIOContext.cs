/*
 * Gives managed code a 256-byte native C++ object it can hold or address by pointer; only its
 * first eight bytes carry a name.
 */
#pragma warning disable 1591
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.VisualC;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=256)]
internal struct AVIOContext {
	private long garbage;
}
