/*
 * Reserves a 536-byte block laid out like a native C++ class, letting managed code embed or point
 * to it without knowing its members.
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

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=536)]
internal struct AVFrame {
	private long garbage;
}
