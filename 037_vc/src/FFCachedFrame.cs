/*
 * Sizes a native C++ object at 104 bytes so managed code can allocate or address it, while its
 * members stay unnamed.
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
[StructLayout(LayoutKind.Sequential, Size=104)]
internal struct FFCachedFrame
{
	// Fields
	private long copy;
}
