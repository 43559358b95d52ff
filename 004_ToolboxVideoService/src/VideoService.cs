/*
 * WCF service with one instance per client session, where Multiple concurrency lets calls from
 * that session run in parallel; this is the reason for the locks. Starting the stream registers an
 * outgoing client with the serialize wrapper and then starts the engine. ReadVideoPacket pulls
 * packets from that client one at a time, and StopStreamingVideo or Cleanup unregisters it. Size
 * and audio queries forward to the engine, log any exception and rethrow it.
 */
using System;
using System.ServiceModel;
using log4net;
using Toolbox.FFWrapperCLI;

namespace Toolbox.VideoService
{
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession
                    , ConcurrencyMode = ConcurrencyMode.Multiple )]
    public class VideoService : IVideoService
    {
        protected ILog _logger;
        /// <summary>
        /// The session's outgoing packet source; null means not streaming. All reads and writes
        /// happen under _lockOut.
        /// </summary>
        protected FFOutgoingWrapper _out;
        protected IFFSerializeWrapper _service;
        protected FFWrapper _ffmpeg = null;
        /// <summary>
        /// Sequence number handed out by ReadVideoPacket2, starting at 0 for each session instance.
        /// </summary>
        private uint _packetId;

        public VideoService( FFWrapper ffmpeg, IFFSerializeWrapper service )
        {
            _packetId = 0;
            _logger = LogManager.GetLogger( $"VideoService ({GetHashCode()})" );
            _ffmpeg = ffmpeg;
            _service = service;
            _logger.Info( "Creating (with FF)" );
        }

        public void StopStreamingVideo()
        {
            _logger.Info( "StopStreamingVideo" );
            try
            {
                // Uses the same lock as start and read, so a packet read never runs against a
                // client that is being removed.
                lock ( _lockOut )
                {
                    if ( _out != null )
                    {
                        _service.RemoveClient( _out );
                        _out = null;
                    }
                }
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in StopStreamingVideo: ", exp );
                throw;
            }
        }

        public bool StartStreamingVideo()
        {
            _logger.Info( "StartStreamingVideo" );
            try
            {
                lock ( _lockOut )
                {
                    // Restarting first drops the old client, so a session never holds more than
                    // one.
                    if ( _out != null )
                    {
                        _service.RemoveClient( _out );
                        _out = null;
                    }
                    _out = _service.AddClient();
                    // When registration fails, _out stays null, the engine is not started and
                    // later reads return null.
                    if ( _out == null ) return false;
                    // The engine is started only after a client exists to receive its packets.
                    _ffmpeg.StartEngine();
                    return true;
                }
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in StartStreamingVideo: ", exp );
                throw;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the lock exists before any call
        /// arrives.
        /// </summary>
        protected object _lockOut = new object();
        public int Width()
        {
            try
            {
                int width = _ffmpeg.Width();
                _logger.Info( $"Width: {width}" );
                return width;
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in Width: ", exp );
                throw;
            }
        }

        public int Height()
        {
            try
            {
                int height = _ffmpeg.Height();
                _logger.Info( $"Height: {height}" );
                return height;
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in Height: ", exp );
                throw;
            }
        }

        public int RenderWidth()
        {
            try
            {
                int width = _ffmpeg.RenderWidth();
                _logger.Info( $"RenderWidth: {width}" );
                return width;
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in RenderWidth: ", exp );
                throw;
            }
        }

        public int RenderHeight()
        {
            try
            {
                int height = _ffmpeg.RenderHeight();
                _logger.Info( $"RenderHeight: {height}" );
                return height;
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in RenderHeight: ", exp );
                throw;
            }
        }

        public byte[] ReadVideoPacket()
        {
            try
            {
                lock ( _lockOut )
                {
                    // When not streaming, control falls through to the null return below instead
                    // of throwing.
                    if ( _out != null )
                    {
                        return _out.GetNextPacket();
                    }
                }
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in ReadVideoPacket: ", exp );
                throw;
            }
            return null;
        }

        public byte[] ReadVideoPacket2(out uint packetId)
        {
            // Locking pairs the id increment with the read, so ids follow read order: concurrent
            // first and second calls get 0 and 1. An id is used up even when the read returns
            // null.
            lock(this)
            {
                packetId = _packetId++;
                return ReadVideoPacket();
            }
        }

        public void EnableAudio( bool enable )
        {
        }

        public bool IsAudio()
        {
            try
            {
                return _ffmpeg.IsAudio();
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in IsAudio: ", exp );
                throw;
            }
        }

        public bool GetAudioFormat( ref int rate, ref int bits, ref int channels )
        {
            try
            {
                // The engine fills rate, bits and channels through the ref parameters, and its
                // return value is passed through as is.
                return _ffmpeg.GetAudioFormat( ref rate, ref bits, ref channels );
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in IsAudio: ", exp );
                throw;
            }
        }

        public void Cleanup()
        {
            // Cleanup only stops streaming, so calling it when nothing is streaming does nothing.
            StopStreamingVideo();
        }
    }
}
