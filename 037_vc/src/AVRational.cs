/*
 * Reserves an 8-byte native C++ value; the single int names only its first four bytes, and Size
 * covers the rest.
 */
#pragma warning disable 1591
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
internal struct AVRational
{
	private int garbage;
}
