/*
 * Another 80-byte native C++ object, laid out like NativeBlock80A but a separate type.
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
[StructLayout(LayoutKind.Sequential, Size=80)]
internal struct NativeBlock80B
{
	// Fields
	private long _destroy;
}
