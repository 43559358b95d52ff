/*
 * An 8-byte native C++ object exposed to managed code; its one long field fills the whole block,
 * leaving no padding.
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
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct AudioInterface
{
	// Fields
	private long data;
}
