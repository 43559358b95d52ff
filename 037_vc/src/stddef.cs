/*
 * Declares a set of fixed-size native value blocks whose only managed meaning is their byte count.
 * Sizes run from 12 to 79 bytes. Blocks with an 8-byte field carry UnsafeValueType, and blocks
 * with a 4-byte field do not.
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

/// <summary>
/// Thirty bytes in all: the long names eight of them, and the other 22 are padding from Size.
/// </summary>
[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=30)]
internal struct NativeBlock30 {
	private long garbage;
}

/// <summary>
/// Thirty-one bytes; odd totals like this come straight from Size, not from the fields.
/// </summary>
[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=31)]
internal struct NativeBlock31 {
	private long garbage;
}

[StructLayout(LayoutKind.Sequential, Size=32), NativeCppClass, UnsafeValueType]
internal struct NativeBlock32
{
	private long garbage;
}

[StructLayout(LayoutKind.Sequential, Size=35), NativeCppClass, UnsafeValueType]
internal struct NativeBlock35
{
	private long garbage;
}

/// <summary>
/// A 36-byte block with an eight-byte field; NativeBlock36B and 36C share the size but use an int
/// and omit UnsafeValueType.
/// </summary>
[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=36)]
internal struct NativeBlock36A {
	private long garbage;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size=37)]
internal struct NativeBlock37 {
	private long garbage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=38), UnsafeValueType]
internal struct NativeBlock38
{
	private long garbage;
}

[StructLayout(LayoutKind.Sequential, Size=39), UnsafeValueType, NativeCppClass]
internal struct NativeBlock39
{
	private long garbage;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size=40)]
internal struct NativeBlock40 {
	private long garbage;
}

/// <summary>
/// 41 bytes: eight are named and 33 are unnamed.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=41), NativeCppClass, UnsafeValueType]
internal struct NativeBlock41
{
	private long garbage;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=42)]
internal struct NativeBlock42 {
	private long garbage;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=43)]
internal struct NativeBlock43 {
	private long garbage;
}

/// <summary>
/// 44 bytes over a long; NativeBlock44B and 44C have the same size but an int field.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=44), UnsafeValueType]
internal struct NativeBlock44A
{
	private long garbage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=45), UnsafeValueType]
internal struct NativeBlock45
{
	private long garbage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=46), UnsafeValueType]
internal struct NativeBlock46
{
	private long garbage;
}

[StructLayout(LayoutKind.Sequential, Size=47), NativeCppClass, UnsafeValueType]
internal struct NativeBlock47
{
	private long garbage;
}

/// <summary>
/// 49 bytes: one long plus 41 unnamed bytes.
/// </summary>
[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size=49)]
internal struct NativeBlock49 {
	private long garbage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=50), UnsafeValueType]
internal struct NativeBlock50
{
	private long garbage;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=51)]
internal struct NativeBlock51 {
	private long garbage;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size=52)]
internal struct NativeBlock52 {
	private long garbage;
}

/// <summary>
/// 55 bytes: eight are named by the long and 47 are unnamed.
/// </summary>
[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size=55)]
internal struct NativeBlock55 {
	private long garbage;
}

[StructLayout(LayoutKind.Sequential, Size=57), UnsafeValueType, NativeCppClass]
internal struct NativeBlock57
{
	private long garbage;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size=58)]
internal struct NativeBlock58 {
	private long garbage;
}

/// <summary>
/// 60 bytes, 52 of them past the named long.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=60), UnsafeValueType, NativeCppClass]
internal struct NativeBlock60
{
	private long garbage;
}

/// <summary>
/// The same 64 bytes as NativeBlock64B and 64C, yet a separate type, so pointers to them do not
/// convert implicitly.
/// </summary>
[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size=64)]
internal struct NativeBlock64A {
	private long garbage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=65), UnsafeValueType]
internal struct NativeBlock65
{
	private long garbage;
}

/// <summary>
/// The largest block in this set at 79 bytes, 71 of them unnamed.
/// </summary>
[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=79)]
internal struct NativeBlock79 {
	private long garbage;
}

/// <summary>
/// From here on the blocks use a four-byte int and drop UnsafeValueType; this one is 20 bytes in
/// total, 16 of them unnamed.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=20), NativeCppClass]
internal struct NativeBlock20A
{
	private int garbage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=28)]
internal struct NativeBlock28A {
	private int garbage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=36)]
internal struct NativeBlock36B {
	private int garbage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=44)]
internal struct NativeBlock44B {
	private int garbage;
}

/// <summary>
/// Same size and field as NativeBlock20A, but a distinct type.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=20), NativeCppClass]
internal struct NativeBlock20B
{
	private int garbage;
}

/// <summary>
/// 28 bytes, laid out like NativeBlock28A.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=28)]
internal struct NativeBlock28B {
	private int garbage;
}

/// <summary>
/// 36 bytes over an int, matching NativeBlock36B in layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=36), NativeCppClass]
internal struct NativeBlock36C
{
	private int garbage;
}

/// <summary>
/// 44 bytes over an int, matching NativeBlock44B.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=44), NativeCppClass]
internal struct NativeBlock44C
{
	private int garbage;
}

/// <summary>
/// The smallest block at 12 bytes: the int names four of them and the other eight are padding.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass]
internal struct NativeBlock12
{
	private int garbage;
}
