/*
 * Wraps a native engine pointer in a managed, disposable object. Each public engine method takes
 * _mutex, checks that _engine is non-null, forwards to the matching Module1 function with that
 * pointer, and then calls GC.KeepAlive so the wrapper cannot be finalized while the native call
 * runs. When _engine is null, queries skip the call and return fixed defaults such as false, 0 or
 * -1. The constructor creates a native-event delegate and holds it with a GCHandle, and teardown
 * frees that handle after calling _DeleteEngine. FFFileServerWrapper adds client management that
 * locks on its _serialize object, and it cleans up the serializer before the base class runs its
 * own teardown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Toolbox.FFWrapperCLI
{
    /// FFWrapper
    ///
    /// The wrapper class to the C++ FFEngine class
    public partial class FFWrapper : IDisposable
    {
        /// C++ pointer to the unmanaged FFEngine class
        protected unsafe FFEngine* _engine;

        /// A GC handle that keeps the native event delegate alive
        protected GCHandle _syncPDelHandle;

        /// Unmanaged delegate for the C++ level EventHandler to messages from the FFEngine
        protected NativeEventDelegate _nativeEventCallbackHandler;

        /// ManagedEventDelegate to allow implementation code to receive events
        private ManagedEventDelegate _managedEventHandlerStore;

        /// A mutex for thread safe operations
        protected object _mutex;

        /// <summary>
        /// Backed by _managedEventHandlerStore. Add and remove are marked Synchronized, so they
        /// lock on the instance itself rather than _mutex. Delegate.Combine and Delegate.Remove
        /// build a new delegate each time instead of changing the stored one.
        /// </summary>
        protected event ManagedEventDelegate _ManagedEventHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._managedEventHandlerStore = (ManagedEventDelegate)Delegate.Combine(this._managedEventHandlerStore, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._managedEventHandlerStore = (ManagedEventDelegate)Delegate.Remove(this._managedEventHandlerStore, value);
                GC.KeepAlive(this);
            }
        }

        [SpecialName]
        protected void raise__ManagedEventHandler(EventArgs args)
        {
            // Reading the field into a local first means that a concurrent remove setting the
            // store to null between the check and the call cannot cause a null invocation.
            ManagedEventDelegate handler = this._managedEventHandlerStore;
            if (handler != null)
            {
                handler(args);
            }
        }

        /// Create the FFWrapper class
        public unsafe FFWrapper(FFEngine* engine)
        {
            // _mutex is created before anything else because every forwarding method locks on it.
            this._mutex = new object();
            this._engine = engine;
            // The delegate and its GCHandle are created once per wrapper and released only in
            // FinalizeWrapper.
            this._CreateCallback();
        }

        /// <summary>
        /// This runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~FFWrapper()
        {
            Dispose(false);
        }

        /// Set the audio interface
        public unsafe void SetAudioInterface(void* vai)
        {
            lock (_mutex)
            {
                if (_engine != null)
                {
                    Module1.SetAudioInterface(_engine, (AudioInterface*)vai);
                }
            }
            // Keeps the wrapper reachable until the native call has returned. Without it, the
            // finalizer could run FinalizeWrapper and delete the engine while Module1 is still
            // using the pointer. Every forwarding method below ends this way.
            GC.KeepAlive(this);
        }

        /// Create the Event Callback handling structure
        public unsafe void _CreateCallback()
        {
            // The delegate is bound to this instance's FFEventHandler, so events arriving through
            // it reach this wrapper.
            NativeEventDelegate callback = new NativeEventDelegate(this.FFEventHandler);
            this._nativeEventCallbackHandler = callback;
            // While the handle is allocated, it keeps the delegate from being collected, in
            // addition to the field reference.
            this._syncPDelHandle = GCHandle.Alloc(callback);
            GC.KeepAlive(this);
        }

        /// Remove event callback
        public void UnRegisterFFEventCallback(ManagedEventDelegate cb)
        {
            // Removing a delegate that was never added leaves the store unchanged. Removing the
            // last subscriber leaves it null, which raise__ManagedEventHandler treats as having no
            // subscribers.
            this._ManagedEventHandler -= cb;
        }

        void DestroyWrapper()
        {
            FinalizeWrapper();
        }

        /// <summary>
        /// Shared teardown for both the Dispose and the finalizer paths. The engine is handled
        /// first, and then the callback handle.
        /// </summary>
        void FinalizeWrapper()
        {
            _DeleteEngine();
            // A second teardown finds IsAllocated false after the first Free, so it skips Free and
            // does not throw InvalidOperationException.
            if (_syncPDelHandle.IsAllocated)
            {
                _syncPDelHandle.Free();
            }
            // Dropping the field reference after the handle is freed leaves nothing in the wrapper
            // keeping the delegate alive.
            _nativeEventCallbackHandler = null;
        }

        public void Initialize()
        {
        }

        /// Close media
        public unsafe void CloseSource()
        {
            lock (_mutex)
            {
                if (_engine != null)
                {
                    Module1.CloseSource(_engine);
                }
            }
            GC.KeepAlive(this);
        }

        /// Start Engine
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool StartEngine()
        {
            // Stays false when _engine is null, so a missing engine reads as a failed start.
            bool result = false;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.StartEngine(_engine);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// Stop Engine
        public unsafe void StopEngine()
        {
            lock (_mutex)
            {
                if (_engine != null)
                {
                    Module1.StopEngine(_engine);
                }
            }
            GC.KeepAlive(this);
        }

        /// Pause engine
        public unsafe void Pause()
        {
            lock (_mutex)
            {
                if (_engine != null)
                {
                    Module1.Pause(_engine);
                }
            }
            GC.KeepAlive(this);
        }

        /// Continue engine after pause
        public unsafe void Continue()
        {
            lock (_mutex)
            {
                if (_engine != null)
                {
                    Module1.Continue(_engine);
                }
            }
            GC.KeepAlive(this);
        }

        /// Get Pause status
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsPause()
        {
            // Reports not paused when there is no engine.
            bool result = false;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.IsPause(_engine);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// Flush
        public unsafe void Flush()
        {
            lock (_mutex)
            {
                if (_engine != null)
                {
                    Module1.Flush(_engine);
                }
            }
            GC.KeepAlive(this);
        }

        /// Engine is ready to play
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsReady()
        {
            // Reports not ready when there is no engine.
            bool result = false;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.IsReady(_engine);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// Get Width Height of source
        public unsafe void GetDimensions(ref int width, ref int height)
        {
            lock (_mutex)
            {
                if (_engine != null)
                {
                    // Both values are read under one lock, so no other wrapper call can change the
                    // engine between the width and the height.
                    width = Module1.Width(_engine);
                    height = Module1.Height(_engine);
                }
                else
                {
                    // -1 is the no-engine value for both dimensions, matching Width and Height
                    // below.
                    width = -1;
                    height = -1;
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same -1 default as GetDimensions, but reads one value per lock.
        /// </summary>
        public unsafe int Width()
        {
            int result = -1;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.Width(_engine);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        public unsafe int Height()
        {
            int result = -1;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.Height(_engine);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// A separate query from Width; it also falls back to -1 when there is no engine.
        /// </summary>
        public unsafe int RenderWidth()
        {
            int result = -1;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.RenderWidth(_engine);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        public unsafe int RenderHeight()
        {
            int result = -1;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.RenderHeight(_engine);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// Decode video with the given pixel format
        public unsafe void DecodeVideo(int pixelFormat)
        {
            lock (_mutex)
            {
                if (_engine != null)
                {
                    Module1.DecodeVideo(_engine, pixelFormat);
                }
            }
            GC.KeepAlive(this);
        }

        /// Enable audio or disable audio
        public unsafe void EnableAudio([MarshalAs(UnmanagedType.U1)] bool enable)
        {
            lock (_mutex)
            {
                if (_engine != null)
                {
                    Module1.EnableAudio(_engine, enable);
                }
            }
            GC.KeepAlive(this);
        }

        /// Check if audio is enabled
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsAudio()
        {
            bool result = false;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.IsAudio(_engine);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// Read audio data from interface
        public unsafe double ReadAudioFromInterface(double limit)
        {
            // Returns 0 when there is no engine, and limit is then ignored.
            double result = 0d;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.ReadAudioFromInterface(_engine, limit);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// Return duration length in seconds
        public unsafe double GetDuration()
        {
            // Returns a duration of 0 seconds when there is no engine.
            double result = 0d;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.GetDuration(_engine);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// Seek a media file to a seconds index
        public unsafe void Seek(double seconds)
        {
            lock (_mutex)
            {
                if (_engine != null)
                {
                    Module1.Seek(_engine, seconds);
                }
            }
            GC.KeepAlive(this);
        }

        /// Return seek time in seconds
        public unsafe double GetSeekTime()
        {
            // Defaults to -1 rather than GetDuration's 0, so with no engine the result cannot be
            // mistaken for a seek to the start.
            double result = -1d;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.GetSeekTime(_engine);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Receives true from Dispose() and false from the finalizer. Both branches end in
        /// FinalizeWrapper, so the two paths release the same resources.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyWrapper();
            }
            else
            {
                FinalizeWrapper();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after teardown stops the finalizer from running a second
            // teardown.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    /// The definition of the FFFileServerWrapper
    ///
    /// Serves the file to multiple outgoing clients
    public partial class FFFileServerWrapper : FFFileWrapper, IFFSerializeWrapper
    {
        /// The serialization wrapper
        private FFSerializeWrapper _serialize;

        void DestroyServerWrapper()
        {
            FinalizeServerWrapper();
        }

        void FinalizeServerWrapper()
        {
            // Every server method locks on _serialize, so that object must be non-null before any
            // of them, or teardown, runs.
            lock (_serialize)
            {
                // The serializer is cleaned up before _DeleteEngine, and both happen inside the
                // lock. This way no AddClient or RemoveClient call can run in between.
                _serialize.Cleanup();
                _DeleteEngine();
            }
        }

        /// Add a new client
        ///
        /// @return A reference to the Client class
        public virtual FFOutgoingWrapper AddClient()
        {
            FFOutgoingWrapper result;
            lock (_serialize)
            {
                // The client is created under the same lock as RemoveClient and teardown, so adds
                // never overlap a removal or cleanup.
                result = _serialize.AddClient();
            }
            GC.KeepAlive(this);
            return result;
        }

        /// Remove a client
        public virtual void RemoveClient(FFOutgoingWrapper o)
        {
            lock (_serialize)
            {
                _serialize.RemoveClient(o);
            }
            GC.KeepAlive(this);
        }

        /// Set the number of outgoing client packets
        public virtual void SetNumberOutgoingPackets(uint outgoings)
        {
            lock (_serialize)
            {
                // This value is stored in the serializer, not the engine, so it needs no _engine
                // check.
                _serialize.SetNumberOutgoingPackets(outgoings);
            }
            GC.KeepAlive(this);
        }

        /// Return the number of outgoing client packets
        public virtual uint GetNumberOutgoingPackets()
        {
            uint numberOutgoingPackets;
            lock (_serialize)
            {
                numberOutgoingPackets = _serialize.GetNumberOutgoingPackets();
            }
            GC.KeepAlive(this);
            return numberOutgoingPackets;
        }

        /// Return Server engine
        ///
        /// @return a FFFileServerEngine pointer
        public unsafe FFFileServerEngine* _GetServerEngine()
        {
            // Casts the base-class pointer without any check. The result is only meaningful when
            // the wrapper was built with a FFFileServerEngine pointer.
            return (FFFileServerEngine*)this._engine;
        }

        /// <summary>
        /// Each branch wraps server cleanup in try/finally, so the base teardown still runs if
        /// serializer cleanup throws. The same disposing flag is passed on, keeping the base class
        /// on the matching path.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DestroyServerWrapper();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    FinalizeServerWrapper();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
