/*
 * Supports copying managed strings into native memory and releasing them. MarshalledString copies
 * a string into an HGlobal block as UTF-16 and writes that pointer into the caller's slot.
 * marshal_context keeps objects in _clean_up_list and disposes each disposable one when the
 * context is disposed. UnmanagedBuffer and MarshalledString use a dispose pattern in which Dispose
 * and the finalizer release the same native memory, and Dispose suppresses the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        public static bool _Needs_Context = true;
    }

    internal class UnmanagedBuffer : context_node_base, IDisposable
    {
        ~UnmanagedBuffer()
        {
            Dispose(false);
        }

        unsafe void DestroyBuffer()
        {
            // The Dispose path and the finalizer path both release _ptr through the same call.
            Module1.DeleteArray(_ptr);
            GC.KeepAlive(this);
        }

        unsafe void FreeBuffer()
        {
            Module1.DeleteArray(_ptr);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyBuffer();
            }
            else
            {
                FreeBuffer();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// This pointer is released by Module1.DeleteArray on both the Dispose path and the finalizer path.
        /// </summary>
        private unsafe sbyte* _ptr;
    }

    internal class MarshalledString : context_node_base, IDisposable
    {
        public unsafe MarshalledString(char** _to_object, string _from_object)
        {
            // StringToHGlobalUni allocates the characters plus a terminating null. For a null
            // string it returns IntPtr.Zero, so *_to_object becomes null. The pointer written out
            // stays valid only until FreeString runs.
            this._ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)this._ip.ToPointer();
            GC.KeepAlive(this);
        }

        ~MarshalledString()
        {
            Dispose(false);
        }

        void ReleaseString()
        {
            FreeString();
        }

        void FreeString()
        {
            // Skips freeing when the constructor received a null string and _ip is IntPtr.Zero.
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseString();
            }
            else
            {
                FreeString();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private IntPtr _ip;
    }

    internal class marshal_context : IDisposable
    {
        public marshal_context()
        {
        }

        void CleanUp()
        {
            // Items are disposed in list order, front to back. Items that are not IDisposable are
            // skipped.
            foreach (object item in this._clean_up_list)
            {
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// There is no finalizer, so the listed items are released here only through an explicit
        /// Dispose. Otherwise each item depends on its own finalizer.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                CleanUp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The readonly field fixes the list instance, but callers can still add entries; internal
        /// access lets other code in the assembly register them.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public class Scope
        {
            public Scope()
            {
            }
        }
    }
}
