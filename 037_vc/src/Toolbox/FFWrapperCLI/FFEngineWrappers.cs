/*
 * Managed wrappers around a native media engine reached through Module1. Each wrapper holds an
 * engine pointer, and its methods take the lock on _mutex and check the pointer before calling the
 * engine, returning a default value once the engine has been deleted. Native events come in
 * through the callback registered in the constructor. FFEventHandler turns message events into
 * FFMessageEventArgs for every delegate added with RegisterFFEventCallback. Server wrappers keep
 * an FFSerializeWrapper that hands out FFOutgoingWrapper clients, and each client pulls packets
 * from its own queue.
 */
using System;
using System.Collections.Generic;

namespace Toolbox.FFWrapperCLI
{
    /// Receives the wrapper's managed events (FFMessageEventArgs, SyncPointEventArgs, SourceConnectionStatusArgs)
    public delegate void ManagedEventDelegate(EventArgs args);

    /// Signature of the engine's native event callback: event kind (0 = message) and its code
    public delegate void NativeEventDelegate(int type, int code);

    /// <summary>
    /// Native message codes are cast in declaration order: 0 is FF_CONNECTION_FAILED, 1
    /// FF_END_OF_FILE, 2 VideoEnded and 3 FileSinkError. The cast does no range check, so any other
    /// code becomes an unnamed value.
    /// </summary>
    public enum FFMessageType
    {
        FF_CONNECTION_FAILED,
        FF_END_OF_FILE,
        VideoEnded,
        FileSinkError
    }

    public enum ConnectionStatus
    {
        Success,
        Timeout
    }

    public class FFMessageEventArgs : EventArgs
    {
        public FFMessageType message;
    }

    public class SyncPointEventArgs : EventArgs
    {
        public TimeSpan videoTime;
        public DateTime PCTime;
        public string fileName;
        public bool isGood;
    }

    /// A file the engine recorded is complete (managed form of FFVideoFileReadyEventAgrs)
    public class VideoFileReadyEventAgrs : EventArgs
    {
        public string fileName;
    }

    public class SourceConnectionStatusArgs : EventArgs
    {
        public ConnectionStatus status;
        public string message;
    }

    public class SourceSettings
    {
        /// <summary>
        /// The packet timeout starts at 5000 ms, and both latencies start at 0 until the caller
        /// sets them.
        /// </summary>
        public int packetTimeoutMs = 5000;
        public int videoLatencyMs;
        public int audioLatencyMs;
    }

    public class EncoderSettings
    {
        /// <summary>
        /// Every encoder field starts at 0, so the caller must set each one it needs.
        /// </summary>
        public int profile, crf, gop, bframes, refs, width, height, videoBitrate, framerate, audioSamplerate, audioChannels, audioBitrate;
    }

    /// A frame read from the decoder into frame, with its dimensions and presentation time
    public class FrameData
    {
        public int width;
        public int height;
        public byte[] frame;
        public int status;
        public bool firstFrame;
        public double frameTime;
    }

    public interface IFFSerializeWrapper
    {
        FFOutgoingWrapper AddClient();
        void RemoveClient(FFOutgoingWrapper o);
    }

    public partial class FFWrapper
    {
        /// Create the native engine and hook its events to this wrapper
        protected unsafe FFWrapper(string name) : this((FFEngine*)Module1.CreateEngine(name))
        {
            // This runs after the chained constructor, which received the engine that CreateEngine
            // returned, so the callback is attached to that engine.
            Module1.SetEventCallback(_engine, _nativeEventCallbackHandler.Invoke);
        }

        /// Set the wall clock and performance counter the engines' sync points refer to
        public static void ResetTime(long ticks, long performanceCounter)
        {
            Module1.ResetTime(ticks, performanceCounter);
        }

        /// Add event callback
        public void RegisterFFEventCallback(ManagedEventDelegate cb)
        {
            // Callbacks are combined, so each registered delegate receives every event.
            this._ManagedEventHandler += cb;
        }

        /// Native events become managed event args
        void FFEventHandler(int type, int code)
        {
            // Only message events (type 0) become managed events; events of any other type are
            // dropped here.
            if (type == 0)
            {
                raise__ManagedEventHandler(new FFMessageEventArgs { message = (FFMessageType)code });
            }
        }

        protected unsafe void _DeleteEngine()
        {
            // Holding the same lock as the native calls means no call can be running on the engine
            // while it is deleted.
            lock (_mutex)
            {
                if (_engine != null)
                {
                    Module1.DeleteEngine(_engine);
                    // Clearing the pointer makes a second delete do nothing. Later calls then take
                    // their null branch and return false, -1 or nothing.
                    _engine = null;
                }
            }
        }

        /// Read the next decoded frame into data; 0 = none yet, < 0 = no more frames
        public unsafe int ReadFrameGetSize(FrameData data)
        {
            // With no engine the result stays -1, which callers read as no more frames.
            int result = -1;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.ReadFrame(_engine, ref data.status);
                }
            }
            // Keeps this wrapper reachable until the native read has returned.
            GC.KeepAlive(this);
            return result;
        }

        public unsafe bool GetAudioFormat(ref int rate, ref int bits, ref int channels)
        {
            bool result = false;
            lock (_mutex)
            {
                if (_engine != null)
                {
                    result = Module1.GetAudioFormat(_engine, ref rate, ref bits, ref channels);
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// RGB24 to planar YUV 4:2:0 (I420), BT.601 studio range; chroma is the mean of each 2x2 block
        public static void RGB2YUV(byte[] rgb, byte[] yuv, int width, int height)
        {
            // In the output, luma fills the first size bytes, U starts at size and V at size +
            // size/4. For a 4x2 image that is 8 luma bytes, U at 8-9 and V at 10-11, so yuv needs
            // 12 bytes.
            int size = width * height;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int p = (y * width + x) * 3;
                    // Pixel bytes are taken in R, G, B order. A white pixel gives 16 + 219 = 235
                    // and a black one gives 16; the byte cast drops the fraction.
                    yuv[y * width + x] = (byte)(16 + (65.481 * rgb[p] + 128.553 * rgb[p + 1] + 24.966 * rgb[p + 2]) / 255);
                }
            }
            for (int y = 0; y < height / 2; y++)
            {
                for (int x = 0; x < width / 2; x++)
                {
                    double r = 0, g = 0, b = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        // i walks the 2x2 block: i/2 is the row offset and i%2 the column offset.
                        // For example, i = 3 reads pixel (2y+1, 2x+1).
                        int p = ((2 * y + i / 2) * width + 2 * x + i % 2) * 3;
                        r += rgb[p] / 4.0; g += rgb[p + 1] / 4.0; b += rgb[p + 2] / 4.0;
                    }
                    int c = y * (width / 2) + x;
                    // For a grey block the weights cancel: -37.797 - 74.203 + 112.0 = 0, so U is
                    // 128. V cancels the same way.
                    yuv[size + c] = (byte)(128 + (-37.797 * r - 74.203 * g + 112.0 * b) / 255);
                    yuv[size + size / 4 + c] = (byte)(128 + (112.0 * r - 93.786 * g - 18.214 * b) / 255);
                }
            }
        }

        /// Copy height rows of src into dst at dstOffset, only where the mask byte is set
        public static void YUV_copyLayerWithMask(byte[] src, int srcStride, byte[] dst, int dstOffset, int dstStride, byte[] mask, int maskStride, int height)
        {
            for (int row = 0; row < height; row++)
            {
                for (int x = 0; x < srcStride; x++)
                {
                    // Rows are indexed through each buffer's own stride. With maskStride 4,
                    // dstStride 8 and dstOffset 2, row 1 at x 3 reads mask[7] and copies src[7]
                    // into dst[13].
                    if (mask[row * maskStride + x] != 0)
                    {
                        dst[dstOffset + row * dstStride + x] = src[row * srcStride + x];
                    }
                }
            }
        }
    }

    /// The wrapper of a file/stream engine: open, record and seek options
    public class FFFileWrapper : FFWrapper
    {
        public FFFileWrapper(string name) : base(name)
        {
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool OpenSource(string url)
        {
            lock (_mutex)
            {
                // Because of the short-circuit, the native open is not attempted when the engine
                // is gone, and the method returns false.
                return _engine != null && Module1.OpenSource(_engine, url);
            }
        }

        public unsafe void SaveToVideoFile(string fileName)
        {
            lock (_mutex)
            {
                if (_engine != null) Module1.SaveToVideoFile(_engine, fileName);
            }
        }

        public unsafe void SplitFile(string newFile)
        {
            lock (_mutex)
            {
                if (_engine != null) Module1.SplitFile(_engine, newFile);
            }
        }

        public unsafe void StopVideoSave()
        {
            lock (_mutex)
            {
                if (_engine != null) Module1.StopVideoSave(_engine);
            }
        }

        public unsafe bool IsVideoSave(ref bool pending)
        {
            lock (_mutex)
            {
                // When the engine is gone, pending is left as the caller passed it and the result
                // is false.
                return _engine != null && Module1.IsVideoSave(_engine, ref pending);
            }
        }

        public unsafe void SetOptimizeSeek(bool optimize)
        {
            lock (_mutex)
            {
                if (_engine != null) Module1.SetOptimizeSeek(_engine, optimize);
            }
        }

        public unsafe bool IsOptimizeSeek()
        {
            lock (_mutex)
            {
                return _engine != null && Module1.IsOptimizeSeek(_engine);
            }
        }
    }

    public partial class FFFileServerWrapper
    {
        public unsafe FFFileServerWrapper(string name) : base(name)
        {
            // The serializer shares this wrapper's engine pointer, so client calls reach the same
            // engine.
            _serialize = new FFSerializeWrapper(_engine);
        }

        /// Set the source the engine opens when started
        public unsafe void SetSource(string url)
        {
            lock (_mutex)
            {
                if (_engine != null) Module1.SetSource(_engine, url);
            }
        }
    }

    public partial class FFPlayServerWrapper
    {
        public unsafe FFPlayServerWrapper(string name) : base(name)
        {
            _serialize = new FFSerializeWrapper(_engine);
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool OpenSource(string url)
        {
            lock (_mutex)
            {
                return _engine != null && Module1.OpenSource(_engine, url);
            }
        }
    }

    public partial class FFRemoteWrapper
    {
        public FFRemoteWrapper(string name) : base(name)
        {
        }

        /// Hand a packet read from a remote video service to the engine's decoder
        public unsafe void PushPacket(byte[] packet)
        {
            lock (_mutex)
            {
                if (_engine != null) Module1.PushPacket(_engine, packet);
            }
        }
    }

    /// Outgoing clients of a server engine; callers hold the lock on this object
    public class FFSerializeWrapper
    {
        private unsafe FFEngine* _engine;
        private List<FFOutgoingWrapper> _clients = new List<FFOutgoingWrapper>();

        public unsafe FFSerializeWrapper(FFEngine* engine)
        {
            _engine = engine;
        }

        public unsafe FFOutgoingWrapper AddClient()
        {
            var o = new FFOutgoingWrapper((FFOutgoing*)Module1.AddClient(_engine));
            _clients.Add(o);
            return o;
        }

        public unsafe void RemoveClient(FFOutgoingWrapper o)
        {
            // A null client or one not in the list is ignored, so removing the same client twice
            // calls the engine only once.
            if (o == null || !_clients.Remove(o)) return;
            Module1.RemoveClient(_engine, o._outgoing);
            // Clearing the pointer makes later GetNextPacket calls on this client return null.
            o._outgoing = null;
        }

        public unsafe void SetNumberOutgoingPackets(uint outgoings)
        {
            Module1.SetNumberOutgoingPackets(_engine, outgoings);
        }

        public unsafe uint GetNumberOutgoingPackets()
        {
            return Module1.GetNumberOutgoingPackets(_engine);
        }

        public void Cleanup()
        {
            // Iterates a copy because RemoveClient removes entries from _clients during the loop.
            foreach (var o in _clients.ToArray()) RemoveClient(o);
        }
    }

    /// One client's queue of outgoing packets
    public class FFOutgoingWrapper
    {
        internal unsafe FFOutgoing* _outgoing;

        internal unsafe FFOutgoingWrapper(FFOutgoing* outgoing)
        {
            _outgoing = outgoing;
        }

        /// The next packet, or null when none is waiting
        public unsafe byte[] GetNextPacket()
        {
            // A client that has been removed gets null here, the same answer as when no packet is
            // waiting.
            return _outgoing == null ? null : Module1.GetNextPacket(_outgoing);
        }
    }
}
