/*
 * A 24-byte native C++ object; only its first eight bytes have a managed name, and the other 16
 * are padding.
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
[StructLayout(LayoutKind.Sequential, Size=24)]
internal struct FFSeekCommand
{
	// Fields
	private long frames;
}
