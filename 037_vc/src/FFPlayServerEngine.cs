/*
 * Internal 1232-byte native C++ object flagged UnsafeValueType, kept as an opaque block whose only
 * declared member is a long.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.VisualC;

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=1232)]
internal struct FFPlayServerEngine
{
	// Fields
	private long nil;
}
