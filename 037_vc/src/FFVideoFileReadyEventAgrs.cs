/*
 * Public 40-byte native C++ value, the same size as the connection status arguments, with only one
 * long declared.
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
[StructLayout(LayoutKind.Sequential, Size=40)]
public struct FFVideoFileReadyEventAgrs
{
	// Fields
	private long file;
}
