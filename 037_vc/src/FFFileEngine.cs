/*
 * Public 1576-byte native C++ object handled by pointer from managed code; only its size and first
 * eight bytes are declared.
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
[StructLayout(LayoutKind.Sequential, Size=1576)]
public struct FFFileEngine
{
	// Fields
	private long game;
}
