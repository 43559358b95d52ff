// Stand-in for the native SDL2 audio output (SDLAudio) and video renderer (SDLVideo) that the
// C++/CLI wrapper in 010 drives. No SDL2 here: no audio device opens (Initialize answers false),
// and a video surface only checks that a frame fits the size it was created for; nothing is shown.
// Pointers are GCHandles to the objects below.
using System;
using System.Runtime.InteropServices;

public static unsafe class NativeModule
{
    class Audio { public double Volume = 1.0; }
    class Video { public int Width, Height; }

    static T Get<T>(void* p) where T : class { return GCHandle.FromIntPtr((IntPtr)p).Target as T; }
    static void* Alloc(object o) { return (void*)GCHandle.ToIntPtr(GCHandle.Alloc(o)); }

    // Audio
    public static void* CreateAudio(string name) { return Alloc(new Audio()); }
    public static void DestroyAudio(void* audio) { }
    public static void delete(void* p, ulong size) { GCHandle.FromIntPtr((IntPtr)p).Free(); }
    public static void CloseAudio(void* audio) { }
    public static bool InitializeAudio(void* audio, int rate, int bits, int channels) { return false; }
    public static void SetAudioVolume(void* audio, double volume) { Get<Audio>(audio).Volume = volume; }
    public static double GetAudioVolume(void* audio) { return Get<Audio>(audio).Volume; }
    public static double GetAudioBufferedSeconds(void* audio) { return 0; }
    public static void PauseAudio(void* audio, int on) { }
    public static double PopAudioFront(void* audio) { return 0; }
    public static void FlushAudio(void* audio) { }
    public static void DeleteArray(sbyte* p) { if (p != null) Marshal.FreeHGlobal((IntPtr)p); }

    // Video
    public static void* CreateVideo(IntPtr window, int width, int height, int renderWidth, int renderHeight, int format)
    {
        return Alloc(new Video { Width = width, Height = height });
    }
    public static void DestroyVideo(void* video) { GCHandle.FromIntPtr((IntPtr)video).Free(); }
    public static bool WriteVideo(void* video, int width, int height, byte[] buffer)
    {
        var v = Get<Video>(video);
        return v.Width == width && v.Height == height && buffer != null;
    }
    public static void ZoomVideo(void* video, int x, int y, int width, int height) { }
}
