/*
 * Presents a 96-byte native C++ object to managed code; beyond its first eight bytes the layout is
 * left unnamed.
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
[StructLayout(LayoutKind.Sequential, Size=96)]
internal struct FFBufferFrame
{
	// Fields
	private long frame;
}
