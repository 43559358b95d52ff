/*
 * An 8-byte native C++ value; the int field names four bytes and Size pads the block to eight.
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
internal struct FFMessageArgs
{
	// Fields
	private int data;
}
