/*
 * Public 1320-byte native C++ object; FFRemoteWrapper obtains it by casting its engine pointer, so
 * the memory pointed to must really hold this type.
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
[StructLayout(LayoutKind.Sequential, Size=1320)]
public struct FFRemoteEngine
{
	// Fields
	private long data;
}
