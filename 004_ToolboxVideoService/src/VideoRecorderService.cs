/*
 * Adds recording control to the VideoService base: start saving to a file, split to a new file,
 * stop saving, and query the saving state, each through the FFFileServerWrapper. Every call logs
 * its errors and rethrows them. The callback subclass also registers WCF duplex clients and, after
 * a save starts or stops successfully, broadcasts a state event to them.
 */
using System;
using System.ServiceModel;
using log4net;
using Toolbox.FFWrapperCLI;

namespace Toolbox.VideoService
{
  public class VideoRecorderService : VideoService, IVideoRecorderService
  {
    /// <summary>
    /// The one wrapper is passed as both base constructor arguments and also stored as _ffmpeg
    /// here.
    /// </summary>
    public VideoRecorderService( FFFileServerWrapper ffmpeg ) :
      base ( ffmpeg, ffmpeg )
    {
      _logger = LogManager.GetLogger( $"VideoRecorderService ({GetHashCode()})" );
      _ffmpeg = ffmpeg;
      _logger.Info( "Creating (with FF)" );
    }

    public virtual void SaveToVideoFile ( string fileName )
    {
      _logger.Info( $"SaveToVideoFile: {fileName}" );
      try
      {
        (_ffmpeg as FFFileServerWrapper).SaveToVideoFile( fileName );
      }
      catch ( Exception exp )
      {
        _logger.Error( "Error in SaveToVideoFile: ", exp );
        throw;
      }
    }

    public virtual void SplitFile ( string newFile )
    {
      _logger.Info( $"SplitFile: {newFile}" );
      try
      {
        (_ffmpeg as FFFileServerWrapper).SplitFile( newFile );
      }
      catch ( Exception exp )
      {
        _logger.Error( "Error in SplitFile: ", exp );
        throw;
      }
    }

    public virtual void StopVideoSave ()
    {
      _logger.Info( "StopVideoSave" );
      try
      {
        (_ffmpeg as FFFileServerWrapper).StopVideoSave();
      }
      catch ( Exception exp )
      {
        _logger.Error( "Error in StopVideoSave: ", exp );
        throw;
      }
    }

    /// <summary>
    /// pending is set before the call because an out parameter must be assigned and the wrapper
    /// takes it by ref.
    /// </summary>
    public virtual bool IsVideoSave ( out bool pending )
    {
      try
      {
        pending = false;
        bool isVideoSave = (_ffmpeg as FFFileServerWrapper).IsVideoSave( ref pending );
        _logger.Info( $"IsVideoSave: {isVideoSave} - pending: {pending}" );
        return isVideoSave;
      }
      catch ( Exception exp )
      {
        _logger.Error( "Error in IsVideoSave: ", exp );
        throw;
      }
    }
  }

  public class VideoRecorderServiceCB : VideoRecorderService, IVideoRecorderServiceCB
  {
    private VideoCallbackService _callback;

    public VideoRecorderServiceCB( FFFileServerWrapper ffmpeg, VideoCallbackService callback ) :
      base ( ffmpeg )
    {
      _logger = LogManager.GetLogger( $"VideoRecorderServiceCB ({GetHashCode()})" );
      _callback = callback;
    }

    /// <summary>
    /// Takes the calling client's callback channel from OperationContext.Current. This only works
    /// inside a WCF duplex operation; outside one, Current is null and the call throws.
    /// </summary>
    public void Subscribe()
    {
      _logger.Info( "Subscribe" );
      try
      {
        _callback.Subscribe( OperationContext.Current.GetCallbackChannel<IVideoServiceCallback>() );
      }
      catch ( Exception exp )
      {
        _logger.Error( "Error in Subscribe: ", exp );
        throw;
      }
    }

    public void Unsubscribe()
    {
      _logger.Info( "Unsubscribe" );
      try
      {
        _callback.Unsubscribe( OperationContext.Current.GetCallbackChannel<IVideoServiceCallback>() );
      }
      catch ( Exception exp )
      {
        _logger.Error( "Error in Unsubscribe: ", exp );
        throw;
      }
    }

    /// <summary>
    /// The broadcast happens only if the base save succeeded. A failure is logged by both the base
    /// method and this one before it propagates.
    /// </summary>
    public override void SaveToVideoFile ( string fileName )
    {
      try
      {
        base.SaveToVideoFile( fileName );
        _callback.BroadcastVideoStateToClients( VideoEventType.FileOpened );
      }
      catch ( Exception exp )
      {
        _logger.Error( "Error in SaveToVideoFile: ", exp );
        throw;
      }
    }

    /// <summary>
    /// As with saving, VideoState is broadcast only after the stop succeeded.
    /// </summary>
    public override void StopVideoSave ()
    {
      try
      {
        base.StopVideoSave();
        _callback.BroadcastVideoStateToClients( VideoEventType.VideoState );
      }
      catch ( Exception exp )
      {
        _logger.Error( "Error in StopVideoSave: ", exp );
        throw;
      }
    }
  }
}
