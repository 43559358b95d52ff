// Stand-in for the native NicoletOne reader (CFenvezaFileWrapper over the vendor's COM reader, and
// the AVI frame-rate helper) that the C++/CLI code of 047 calls. The vendor's library is not here:
// opening a file answers whether it exists, and an opened file reports no segments, no channels and
// no patient data. Memory comes from the process heap, as the native new/delete did.
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>Native reader object behind the 8 bytes the wrapper allocates.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct CFenvezaFileWrapper
{
    public int IsOpen;
    public int Reserved;
}

/// <summary>Native AVI file helper.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct AviFileWrapper
{
    public int Reserved;
}

/// <summary>Native GUID as the reader hands event types out.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct _GUID
{
    public uint Data1;
    public ushort Data2;
    public ushort Data3;
    public ulong Data4;
}

public static unsafe class Module1
{
    /// <summary>operator new</summary>
    public static void* @new(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    /// <summary>operator delete</summary>
    public static void delete(void* memory)
    {
        if (memory != null)
        {
            Marshal.FreeHGlobal((IntPtr)memory);
        }
    }

    /// <summary>CFenvezaFileWrapper constructor: a closed reader.</summary>
    public static CFenvezaFileWrapper* ConstructFileWrapper(CFenvezaFileWrapper* wrapper)
    {
        *wrapper = default(CFenvezaFileWrapper);
        return wrapper;
    }

    /// <summary>Opens a recording; without the vendor reader only its existence is checked.</summary>
    public static bool Open(CFenvezaFileWrapper* wrapper, string path, bool readOnly)
    {
        wrapper->IsOpen = File.Exists(path) ? 1 : 0;
        return wrapper->IsOpen != 0;
    }

    public static void Close(CFenvezaFileWrapper* wrapper)
    {
        wrapper->IsOpen = 0;
    }

    /// <summary>Number of recorded segments.</summary>
    public static int SegmentCount(CFenvezaFileWrapper* wrapper)
    {
        return 0;
    }

    /// <summary>Duration in seconds of segment i.</summary>
    public static double SegmentDuration(CFenvezaFileWrapper* wrapper, int segment)
    {
        throw new ArgumentOutOfRangeException(nameof(segment));
    }

    /// <summary>Start of segment i as OLE date and seconds fraction.</summary>
    public static void SegmentStart(CFenvezaFileWrapper* wrapper, int segment, out double date, out double fraction)
    {
        throw new ArgumentOutOfRangeException(nameof(segment));
    }

    /// <summary>Number of recorded channels.</summary>
    public static int ChannelCount(CFenvezaFileWrapper* wrapper)
    {
        return 0;
    }

    /// <summary>Name of channel i.</summary>
    public static string ChannelName(CFenvezaFileWrapper* wrapper, int channel)
    {
        throw new ArgumentOutOfRangeException(nameof(channel));
    }

    /// <summary>Frame rate of the AVI file; no file, no rate.</summary>
    public static uint AviFrameRate(AviFileWrapper* wrapper)
    {
        return 0u;
    }
}
