/*
 * Public 64-byte native C++ value marked UnsafeValueType; one long is declared and Size supplies
 * the other 56 bytes.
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
[StructLayout(LayoutKind.Sequential, Size=64)]
public struct FFSyncPointArgs
{
	// Fields
	private long data;
}
