// Stand-in for the native entry points of the FFmpeg-based engine (FFEngine, FFFileEngine,
// FFFileServerEngine, FFPlayServerEngine, FFRemoteEngine) that the C++/CLI wrapper in 037 calls.
// No FFmpeg here: an engine opens a source by asking the file system, serves the file's bytes as
// packets to its outgoing clients, reports no decoded picture and no audio, and raises its
// messages through the callback the wrapper registers. Pointers are GCHandles to StubEngine.
using System;
using System.Runtime.InteropServices;

public static unsafe class Module1
{
    internal static T Get<T>(void* p) where T : class
    {
        return p == null ? null : GCHandle.FromIntPtr((IntPtr)p).Target as T;
    }

    internal static void* Alloc(object o)
    {
        return (void*)GCHandle.ToIntPtr(GCHandle.Alloc(o));
    }

    // Engine life time
    public static void* CreateEngine(string name) { return Alloc(new StubEngine(name)); }
    public static void DeleteEngine(void* e)
    {
        Get<StubEngine>(e)?.Close();
        GCHandle.FromIntPtr((IntPtr)e).Free();
    }
    public static void SetEventCallback(void* e, Action<int, int> callback) { Get<StubEngine>(e).Callback = callback; }

    // Entry points called by FFWrapper
    public static void SetAudioInterface(void* e, void* audioInterface) { }
    public static void CloseSource(void* e) { Get<StubEngine>(e).Close(); }
    public static bool StartEngine(void* e) { return Get<StubEngine>(e).Start(); }
    public static void StopEngine(void* e) { Get<StubEngine>(e).Stop(); }
    public static void Pause(void* e) { Get<StubEngine>(e).Paused = true; }
    public static void Continue(void* e) { Get<StubEngine>(e).Paused = false; }
    public static bool IsPause(void* e) { return Get<StubEngine>(e).Paused; }
    public static void Flush(void* e) { Get<StubEngine>(e).Flush(); }
    public static bool IsReady(void* e) { return Get<StubEngine>(e).IsOpen; }
    public static int Width(void* e) { return 0; }   // width: nothing is decoded
    public static int Height(void* e) { return 0; }   // height
    public static int RenderWidth(void* e) { return 0; }   // render width
    public static int RenderHeight(void* e) { return 0; }   // render height
    public static void DecodeVideo(void* e, int pixelFormat) { }
    public static void EnableAudio(void* e, bool enable) { }
    public static bool IsAudio(void* e) { return false; }           // no audio stream
    public static double ReadAudioFromInterface(void* e, double limit) { return -1; } // no audio read
    public static double GetDuration(void* e) { return 0; }             // duration unknown without a demuxer
    public static void Seek(void* e, double seconds) { Get<StubEngine>(e).SeekTime = seconds; }
    public static double GetSeekTime(void* e) { return Get<StubEngine>(e).SeekTime; }
    public static void DeleteArray(void* p) { if (p != null) Marshal.FreeHGlobal((IntPtr)p); }

    public static void ResetTime(long ticks, long performanceCounter) { } // no sync points without a recording engine

    // Sources, frames and recording
    public static bool OpenSource(void* e, string url) { return Get<StubEngine>(e).Open(url); }
    public static void SetSource(void* e, string url) { Get<StubEngine>(e).Source = url; }
    public static int ReadFrame(void* e, ref int status) { return Get<StubEngine>(e).ReadFrame(ref status); }
    public static bool GetAudioFormat(void* e, ref int rate, ref int bits, ref int channels) { return false; }
    public static void PushPacket(void* e, byte[] packet) { Get<StubEngine>(e).Push(packet); }
    public static void SaveToVideoFile(void* e, string fileName) { Get<StubEngine>(e).Save(fileName); }
    public static void StopVideoSave(void* e) { Get<StubEngine>(e).StopSave(); }
    public static void SplitFile(void* e, string newFile) { Get<StubEngine>(e).Save(newFile); }
    public static void SetOptimizeSeek(void* e, bool optimize) { Get<StubEngine>(e).OptimizeSeek = optimize; }
    public static bool IsOptimizeSeek(void* e) { return Get<StubEngine>(e).OptimizeSeek; }
    public static bool IsVideoSave(void* e, ref bool pending) { pending = false; return Get<StubEngine>(e).IsSaving; }

    // Outgoing clients of a server engine
    public static void* AddClient(void* e) { return Alloc(Get<StubEngine>(e).AddClient()); }
    public static void RemoveClient(void* e, void* o)
    {
        Get<StubEngine>(e).RemoveClient(Get<StubEngine.Outgoing>(o));
        GCHandle.FromIntPtr((IntPtr)o).Free();
    }
    public static byte[] GetNextPacket(void* o) { return Get<StubEngine.Outgoing>(o).Next(); }
    public static void SetNumberOutgoingPackets(void* e, uint n) { Get<StubEngine>(e).MaxPackets = n; }
    public static uint GetNumberOutgoingPackets(void* e) { return Get<StubEngine>(e).MaxPackets; }
}

public static unsafe class Module
{
    public static void waitForSeek(void* e) { }
    public static bool waitForSeek(void* e, double seekTo) { return Module1.Get<StubEngine>(e) != null; }
    public static void __ExceptionPtrDestroy(void* p) { }
}
