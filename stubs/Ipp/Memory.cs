// Stands in for the native allocators the PellaNix wrapper calls: the C++ runtime (operator new/delete,
// _aligned_free), ippMalloc/ippFree, ippsMalloc_*/ippsFree and the wrapper's own AllocateArray/FreeArray.
// All are backed by the process heap (Marshal.AllocHGlobal); a size that does not fit throws
// OutOfMemoryException like a failed native allocation.
using System;
using System.Runtime.InteropServices;

internal static unsafe class Heap
{
    internal static void* Alloc(ulong size)
    {
        if (size > (ulong)long.MaxValue)
            throw new OutOfMemoryException();
        return (void*)Marshal.AllocHGlobal(new IntPtr((long)Math.Max(size, 1UL)));
    }

    internal static void Free(void* p)
    {
        if (p != null)
            Marshal.FreeHGlobal((IntPtr)p);
    }
}

public static unsafe class MemAlloc
{
    public static void* ippMalloc(ulong size) { return Heap.Alloc(size); }
    public static void ippFree(void* p) { Heap.Free(p); }
}
