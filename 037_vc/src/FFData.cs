/*
 * A 16-byte native C++ object for managed use; one long names eight bytes and Size reserves eight
 * more.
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
[StructLayout(LayoutKind.Sequential, Size=16)]
internal struct FFData
{
	// Fields
	private long _weak;
}
