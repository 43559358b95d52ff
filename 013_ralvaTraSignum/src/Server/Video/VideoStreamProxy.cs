/*
 * Serves one client session as a relay to a separate helper process, which it starts by instance
 * id and reaches over two WCF channels: a configuration pipe (_pipe) that manages the process and
 * its endpoints, and a play channel (_source) for the video calls. The constructor gets or starts
 * the helper and hooks session close and channel fault to CloseAndCleanupVideo. Play calls only
 * reach the helper once GetVideoStreamEndpoint has built _source. Most calls log and swallow
 * errors and return 0, false or an empty array, while OpenSource, ReadVideoPacket and Ping call
 * _Restart, which tears down the channels and process, starts them again and reopens the last url.
 */
using System;
using System.Linq;
using System.Text;
using System.ServiceModel;
using ralvaTra.Signum.Data;
using log4net;
using Toolbox.VideoService;
using Toolbox.Utils;
using ralvaTra.Signum.Config.Data;

namespace ralvaTra.Signum.Server.Video
{
	/// <summary>
	/// Single concurrency runs the calls of one session one at a time, so no member can race
	/// with a restart.
	/// </summary>
	[ServiceBehavior( ConcurrencyMode = ConcurrencyMode.Single , InstanceContextMode = InstanceContextMode.PerSession )]
	public class VideoStreamProxy: IVideoPlayService , IVideoService
	{
		private static ILog _logger = LogManager.GetLogger( typeof(VideoStreamProxy) );

		/// <summary>
		/// Play channel to the helper. It stays null until GetVideoStreamEndpoint runs, and
		/// _CloseAll nulls it so the next GetVideoStreamEndpoint builds one for the new address.
		/// </summary>
		private IVideoPlayService _source;
		/// <summary>
		/// Taken from the first endpoint only while still Empty, so it keeps the same value across
		/// restarts.
		/// </summary>
		private Guid _uniqueStreamId;
		/// <summary>
		/// Configuration channel to the helper process. _GetVideoHostProcess replaces it when it
		/// stops answering Ping, and CloseAndCleanupVideo leaves it null.
		/// </summary>
		private IConfigureVideoService _pipe;

		public Guid UniqueStreamId
		{
			get
			{
				return _uniqueStreamId;
			}
		}

		/// <summary>
		/// The last url given to _OpenSource. While it is non-empty, _Restart reopens it and
		/// resumes streaming.
		/// </summary>
		private string _url = string.Empty;

		/// <summary>
		/// The properties below are required in order to restart the streaming large VMRs. They are not used for logic, but the
		/// opening of the source is time consuming
		/// </summary>

		private int _videoProcessId = -1;

		/// <summary>
		/// _instanceID must be set before _GetVideoHostProcess runs, since both the pipe address
		/// and the helper's command line are built from it.
		/// </summary>
		public VideoStreamProxy()
		{
			_instanceID = Guid.NewGuid();
			_packetId=0;
			_GetVideoHostProcess().SetVideoEndpointCount(1,1);
			
			// OperationContext.Current is null outside a service call, so the close and fault
			// handlers are hooked only when the instance is created during one.
			if ( OperationContext.Current != null )
			{
				if ( OperationContext.Current.InstanceContext != null )
				{
					OperationContext.Current.InstanceContext.Closed += new EventHandler( InstanceContext_Closed );
				}
				if ( OperationContext.Current.Channel != null )
				{
					OperationContext.Current.Channel.Faulted += new EventHandler( Channel_Faulted );
				}
			}
		}

		private void Channel_Faulted( object sender , EventArgs e )
		{
			CloseAndCleanupVideo();
		}

		private void InstanceContext_Closed( object sender , EventArgs e )
		{
			CloseAndCleanupVideo();
		}

		public EndpointAddress SourceAddress
		{
			get;
			private set;
		}

		/// <summary>
		/// A missing file is retried under the other video extension that VideoExtensions gives for
		/// the current one, found by text replacement in the path.
		/// </summary>
		public bool OpenSource( string url )
		{
			if (!System.IO.File.Exists(url))
			{
				var currentExtension = System.IO.Path.GetExtension(url);
				var otherExtension = VideoExtensions.GetOtherVideoExtension(currentExtension);
				_logger.Info("The file " + url + " does not exist, try opening with " + otherExtension);
				url = url.Replace(currentExtension, otherExtension);
			}
			return _OpenSource( url , true );
		}

		/// <summary>
		/// When retry is true, a failure restarts the helper and tries once more with retry false,
		/// so there are at most two attempts; the second result, or false, is returned.
		/// </summary>
		private bool _OpenSource( string url , bool retry )
		{
			try
			{
				_url = url;
				_totalRead = 0;
				_logger.Debug( "OpenSource" );
				return _source.OpenSource( url );
			}
			catch ( Exception err )
			{
				_logger.Error( err );
				if ( retry )
				{
					_Restart();
					return _OpenSource( url , false );
				}
			}
			return false;
		}

		/// <summary>
		/// Duration and the other simple wrappers below only log a failure and return a default (0
		/// or false), without any restart.
		/// </summary>
		public double Duration()
		{
			try
			{
				_logger.Debug( "Duration" );
				return _source.Duration();
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
			return 0;
		}

		public void Seek( double seconds )
		{
			try
			{
				_logger.Debug( "Seek" + seconds.ToString() );
				_source.Seek( seconds );
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
		}

		public bool StartStreamingVideo()
		{
			try
			{
				bool value = _source.StartStreamingVideo();
				_logger.Debug( "StartStreamingVideo? " + value.ToString() );
				return value;
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
			return false;
		}

		public void StopStreamingVideo()
		{
			try
			{
				_logger.Debug( "StopStreamingVideo" );
				_source.StopStreamingVideo();
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
		}

		public int Width()
		{
			try
			{
				_logger.Debug( "Width" );
				return _source.Width();
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
			return 0;
		}

		public int Height()
		{
			try
			{
				_logger.Debug( "Height" );
				return _source.Height();
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
			return 0;
		}

		public int RenderWidth()
		{
			try
			{
				_logger.Debug( "RenderWidth" );
				return _source.RenderWidth();
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
			return 0;
		}

		public int RenderHeight()
		{
			try
			{
				_logger.Debug( "RenderHeight" );
				return _source.RenderHeight();
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
			return 0;
		}

		/// <summary>
		/// Bytes read since the last open; it is used only for the log line.
		/// </summary>
		long _totalRead;

		/// <summary>
		/// Follows the same one-restart retry as _OpenSource. A null from the source is passed
		/// through unchanged, while a read that still fails after the retry yields an empty array.
		/// </summary>
		private byte[] _ReadVideoPacket( bool retry )
		{
			try
			{
				var buffer = _source.ReadVideoPacket();
				if ( buffer != null )
				{
					_totalRead += buffer.Length;
					_logger.Debug( "ReadVideoPacket length=" + buffer.Length.ToString() + "(" + ( _totalRead / 1024 ).ToString() + " KB" );
				}
				return buffer;
			}
			catch ( Exception err )
			{
				_logger.Error( err );
				if ( retry )
				{
					_Restart();
					return _ReadVideoPacket( false );
				}
			}
			return new byte[ 0 ];
		}

		public byte[] ReadVideoPacket()
		{
			return _ReadVideoPacket( true );
		}

		public void EnableAudio( bool enable )
		{
			try
			{
				_logger.Debug( "EnableAudio" );
				_source.EnableAudio( enable );
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
		}

		public bool IsAudio()
		{
			try
			{
				_logger.Debug( "IsAudio" );
				return _source.IsAudio();
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
			return false;
		}

		public bool GetAudioFormat( ref int rate , ref int bits , ref int channels )
		{
			try
			{
				_logger.Debug( "GetAudioFormat" );
				return _source.GetAudioFormat( ref rate , ref bits , ref channels );
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
			return false;
		}

		public void Cleanup()
		{
			_logger.Debug( "Cleanup" );
			CloseAndCleanupVideo();
		}

		private uint _packetId;
		private Guid _instanceID;

		/// <summary>
		/// Packet ids count only non-null packets, starting at 0 from the constructor; for example,
		/// the third non-null packet gets id 2. A failed read comes back from ReadVideoPacket as a
		/// non-null empty array, so it still takes an id.
		/// </summary>
		public byte[] ReadVideoPacket2( out uint packetId )
		{
			packetId = uint.MaxValue;
			try
			{
				lock ( this )
				{
					var data = ReadVideoPacket();
					if ( data == null )
					{
						packetId = uint.MaxValue; //just add something downstream, ZMEDIA continues.
						return null;
					}
					else
					{
						packetId = _packetId++;
						return data;
					}
				}
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
			return new byte[ 0 ];
		}

		/// <summary>
		/// Any failure of the source's Ping starts a full restart, which also reopens the last url
		/// if there is one.
		/// </summary>
		public void Ping()
		{
			try
			{
				_source.Ping();
			}
			catch ( Exception err )
			{
				_logger.Error( err );
				_Restart();
			}
		}

		/// <summary>
		/// Shuts down in two stages: first it asks the helper to clean up, then it closes the
		/// channel. _pipe ends null in every case, so the next _GetVideoHostProcess builds a new
		/// one.
		/// </summary>
		public void CloseAndCleanupVideo()
		{
			try
			{
				if ( _pipe != null )
				{
					_pipe.CloseAndCleanupVideo();
				}
			}
			catch ( Exception err )
			{
				//no worries.
				_logger.Error( err );
			}
			// If a graceful Close throws, Abort tears the channel down at once.
			try
			{
				if ( _pipe != null )
				{
					( _pipe as ICommunicationObject ).Close();
				}
			}
			catch ( Exception err )
			{
				//justkill
				( _pipe as ICommunicationObject ).Abort();
				_logger.Error( err );
				//no worries.
			}
			_pipe = null;
		}

		public	void GetVideoStreamEndpoint()
		{
			// Only the first endpoint of the list for index 0 is used.
			ExtendedUri endpoint = _GetVideoHostProcess().GetVideoStreamEndpoints( 0 )[ 0 ];

			if (_uniqueStreamId == Guid.Empty)
				_uniqueStreamId = endpoint.UniqueId;

			SourceAddress = new EndpointAddress( endpoint.Uri.ToString() );
			// An existing channel is kept; after a restart _source is null, so a new channel to
			// the new SourceAddress is created.
			if ( _source == null )
			{
				ChannelFactory<IVideoPlayService> fac = new ChannelFactory<IVideoPlayService>( VideoPipeHelper.CreateVideoBinding( "VideoSourcePipe" , true ) , SourceAddress );
				_source = fac.CreateChannel();
			}
		}

		/// <summary>
		/// The id is reset to -1 even if the kill fails, so the next _GetVideoHostProcess starts a
		/// new process instead of killing again.
		/// </summary>
		private void _KillProcess()
		{
			try
			{
				if ( _videoProcessId > 0 )
				{
					var p = System.Diagnostics.Process.GetProcessById( _videoProcessId );
					if ( p != null )
					{
						_logger.Info( "About to kill process" );
						p.Kill();
						_logger.Info( "Process Killed!" );
					}
				}
			}
			catch ( Exception err )
			{
				_logger.Error( "Error killing process" , err );

				//no worries.
			}
			_videoProcessId = -1;
		}

		/// <summary>
		/// _source is cleared first so no later call goes to the old play channel, and the pipe is
		/// closed before the process it talks to is killed.
		/// </summary>
		private void _CloseAll()
		{
			_source = null;
			CloseAndCleanupVideo();
			_KillProcess();
		}

		private void _StartAll()
		{
			_GetVideoHostProcess().SetVideoEndpointCount(1, 1);
			OpenVideoEndpoint();
			GetVideoStreamEndpoint();
		}

		/// <summary>
		/// Runs _CloseAll and then _StartAll, the same steps a new session takes: set the endpoint
		/// count, open the endpoints, then fetch the stream endpoint. Errors are only logged, so a
		/// failed restart leaves _source null and later calls fail into their defaults.
		/// </summary>
		private void _Restart()
		{
			try
			{
				_CloseAll();
				_StartAll();
				// A file is reopened and streaming resumed only if one was opened earlier.
				// The reopen does not restart again on failure.
				if ( _url.Count() > 0 )
				{
					_OpenSource( _url , false );
					StartStreamingVideo();
				}
			}
			catch ( Exception err )
			{
				_logger.Error( err );
			}
		}

		public void OpenVideoEndpoint()
		{
			_GetVideoHostProcess().OpenVideoEndpoints();
		}

		/// <summary>
		/// Returns the current pipe if it answers Ping. Otherwise it starts a helper process, first
		/// killing any process whose id is still recorded.
		/// </summary>
		private IConfigureVideoService _GetVideoHostProcess()
		{
			try
			{
				if ( ( _pipe != null ) && _pipe.Ping() )
					return _pipe;
			}
			catch ( Exception err )
			{
				_logger.Error( "Existing pipe was closed!" , err );
			}

			var binding = VideoPipeHelper.CreateVideoBinding( "VideoPipeStream" , true );
			var address = VideoPipeHelper.GetEndpoint( _instanceID );
			if ( _videoProcessId < 0 )
			{
				_StartNewProcess(binding, address);
			}
			else
			{
				//exists process in _videoProcessId, but pipe returned null just above. Kill the process and start new one.
				_logger.Info( "Existing process did not respond. Kill it and start new one." );
				_KillProcess();
				_StartNewProcess(binding, address);
			}
			//the pipe should now have been created...
			return _pipe;
		}

		/// <summary>
		/// Starts the helper with the instance guid as its argument, then polls for a pipe that
		/// answers Ping.
		/// </summary>
		private void _StartNewProcess(System.ServiceModel.Channels.Binding binding, EndpointAddress address)
		{
			_logger.Info("Starting new Process");
			var cmd = new StringBuilder("VideoLaunch32.exe ");
			cmd.Append(_instanceID.ToString());
			_videoProcessId = Win32Process.StartProcess(cmd);

			_logger.Info("VideoLaunch32 started successfully, id = " + _videoProcessId);
			System.Threading.Thread.Sleep(100);
			
			int i = 0;
			_pipe = null;
			// i++ < 10 allows ten attempts with a one-second sleep after each failure, so the wait
			// is about ten seconds plus the first 100 ms.
			while (i++ < 10)//~10 s, will fail after 1 s
			{
				try
				{
					_pipe = ChannelFactory<IConfigureVideoService>.CreateChannel(binding, address);
					if (_pipe != null)
					{
						_pipe.Ping(); //if this fails, we need to try again
						break; //all good!
					}
				}
				catch
				{
					_pipe = null;
				}

				System.Threading.Thread.Sleep(1000);
			}

			if (_pipe == null)
			{	
				// it really didn't work. Not sure what was wrong. Kill it.
				_KillProcess();
				// The exception propagates through _GetVideoHostProcess to its caller; _Restart
				// catches it, while the constructor does not.
				throw new  NullReferenceException( "VideoLaunch32 process did not start normally, could not create channel" );
			}
		}
	}
}
