/*
 * Opaque fixed-size value types whose StructLayout Size sets their total byte size, while the
 * single declared field only fixes alignment; code elsewhere holds them through pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 112)]
[NativeCppClass]
internal struct SDLAudio
{
	/// <summary>
	/// Size 112 matches the byte count SDLAudioWrapper.CleanUp passes to NativeModule.delete.
	/// </summary>
	private long _data;
}

[StructLayout(LayoutKind.Sequential, Size = 72)]
[NativeCppClass]
internal struct SDLVideo
{
	private long _data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct SDL_Point
{
	private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[UnsafeValueType]
[NativeCppClass]
internal struct SDL_Rect
{
	private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NativeHandleDC
{
	private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NativeHandleWindow
{
	private int _data;
}
