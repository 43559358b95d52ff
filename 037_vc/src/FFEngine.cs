/*
 * Public 1216-byte native C++ object; the remote wrapper holds it as an FFEngine pointer and casts
 * that pointer to FFRemoteEngine.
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
[StructLayout(LayoutKind.Sequential, Size=1216)]
public struct FFEngine
{
	// Fields
	private long data;
}
