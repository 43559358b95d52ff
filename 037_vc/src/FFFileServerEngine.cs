/*
 * Public native C++ object of 1592 bytes, sixteen more than the file engine, kept opaque to
 * managed code.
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
[StructLayout(LayoutKind.Sequential, Size=1592)]
public struct FFFileServerEngine
{
	// Fields
	private long data;
}
