/*
 * Keeps a list of client callback objects and sends each of them a video event on a background
 * thread. Subscribe, Unsubscribe and each broadcast lock the list itself, so list changes wait for
 * any running broadcast pass to finish. During a pass, callbacks that are not open communication
 * channels are collected and removed from the list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using log4net;

namespace Toolbox.VideoService
{
  public class VideoCallbackService
  {
    private ILog _logger;
    /// <summary>
    /// Also the lock object for every method here.
    /// </summary>
    private List<IVideoServiceCallback> _registeredCallbackClients;

    public VideoCallbackService()
    {
      _logger = LogManager.GetLogger( $"VideoCallbackService ({GetHashCode()})" );
      _registeredCallbackClients = new List<IVideoServiceCallback>();
    }

    public void BroadcastVideoStateToClients( VideoEventType videoEventType )
    {
      _logger.Info( $"Broadcasting: {videoEventType}" );
      // A new thread per broadcast lets the caller return at once; when several broadcasts are
      // pending, the order in which their threads take the lock is not fixed.
      new System.Threading.Thread( () =>
      {
        lock ( _registeredCallbackClients )
        {
          // Removals are gathered and applied after ForAll, because the list cannot change while
          // PLINQ is enumerating it.
          List<IVideoServiceCallback> toBeRemoved = new List<IVideoServiceCallback>();
          _registeredCallbackClients.AsParallel().ForAll( callback =>
          {
            try
            {
              // A callback that is not an ICommunicationObject, or whose channel is Faulted,
              // Closed or in any state other than Opened, is dropped after this pass.
              if ( callback is ICommunicationObject && ((ICommunicationObject) callback).State == CommunicationState.Opened )
              {
                _logger.Info( $"... to: {callback.GetHashCode()}" );
                callback.VideoServiceEvent( videoEventType );
              }
              else
              {
                _logger.Info( $"... removed: {callback.GetHashCode()}" );
                // ForAll runs the lambda on several threads at once, so adds to the shared removal
                // list must be locked.
                lock ( toBeRemoved )
                {
                  toBeRemoved.Add( callback );
                }
              }
            }
            catch ( Exception exp )
            {
              // One failing callback does not stop the others from being called, and it stays
              // subscribed until its state is no longer Opened.
              _logger.Error( "Error in broadcasting: ", exp );
            }
          } );

          foreach ( var callbackitem in toBeRemoved )
          {
            _registeredCallbackClients.Remove( callbackitem );
          }
        }
      } ).Start();
    }

    public void Subscribe( IVideoServiceCallback iEventCallback )
    {
      lock ( _registeredCallbackClients )
      {
        // Null is ignored, and duplicates are allowed: a callback added twice receives each event
        // twice.
        if ( iEventCallback != null )
        {
          _logger.Info( $"Subscribing: {iEventCallback.GetHashCode()}" );
          _registeredCallbackClients.Add( iEventCallback );
        }
      }
    }

    public void Unsubscribe( IVideoServiceCallback iEventCallback )
    {
      lock ( _registeredCallbackClients )
      {
        if ( iEventCallback != null )
        {
          _logger.Info( $"Unsubscribing: {iEventCallback.GetHashCode()}" );
          // List.Remove drops only the first match, so a callback subscribed twice needs two
          // unsubscribes.
          _registeredCallbackClients.Remove( iEventCallback );
        }
      }
    }
  }
}
