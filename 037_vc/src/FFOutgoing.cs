/*
 * Public 120-byte native C++ object that managed code can embed or point to, with no members
 * declared beyond one long.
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
[StructLayout(LayoutKind.Sequential, Size=120)]
public struct FFOutgoing
{
	// Fields
	private long start;
}
