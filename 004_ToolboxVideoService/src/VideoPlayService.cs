/*
 * Extends VideoService to play a source that is opened by URL, using a single FFPlayServerWrapper
 * as both the decoding engine and the packet serializer. OpenSource, Duration and Seek forward to
 * that wrapper, log any exception and rethrow it to the caller.
 */
using System;
using System.ServiceModel;
using log4net;
using Toolbox.FFWrapperCLI;

namespace Toolbox.VideoService
{
    public class VideoPlayService: VideoService, IVideoPlayService
    {
        /// <summary>
        /// The same object fills both base parameters, so packets are served by the same wrapper
        /// that plays the source.
        /// </summary>
        public VideoPlayService(FFPlayServerWrapper ffmpeg):
            base(ffmpeg, ffmpeg)
        {            
        }

        public bool OpenSource( string url )
        {
            try
            {
                // The as-cast depends on the constructor, which only accepts an
                // FFPlayServerWrapper.
                return (_ffmpeg as FFPlayServerWrapper).OpenSource( url );
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in OpenSource: ", exp );
                throw;
            }
        }

        public new void Pause()
        {
        }

        public new void Continue()
        {
        }

        public bool IsPause()
        {
            try
            {
                return false;
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in IsPause: ", exp );
                throw;
            }
        }

        public double Duration()
        {
            try
            {
                return _ffmpeg.GetDuration();
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in Duration: ", exp );
                throw;
            }
        }

        /// <summary>
        /// The seconds value is passed to the engine unchanged.
        /// </summary>
        public void Seek(double seconds)
        {
            try
            {
              _ffmpeg.Seek( seconds);
            }
            catch ( Exception exp )
            {
                _logger.Error( "Error in Seek: ", exp );
                throw;
            }
        }

        public new void Ping()
        {
        }
    }
}
