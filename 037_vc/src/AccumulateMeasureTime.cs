/*
 * Fixes a 32-byte native C++ object for managed code; the named long spans eight bytes and the
 * remaining 24 are unnamed.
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
[StructLayout(LayoutKind.Sequential, Size=32)]
internal struct AccumulateMeasureTime
{
	// Fields
	private long data;
}
