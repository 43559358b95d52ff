/*
 * Picks a concrete video player to host each time a non-null DataContext arrives, based on the
 * model's VideoPlayerVersion. Version 1 gets a WPFVideoContainer bound to the model, version 2
 * gets a FenmerioVideoPlayer bound to the model's CurrentEngine, and any other version leaves
 * Content unchanged. The mouse and refresh methods act only when the hosted content is a
 * FenmerioVideoPlayer and are no-ops otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.ViewModels.Video;
using System.Windows.Input;
using System.Windows.Data;
using Toolbox.Utils.Interfaces;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.Video
{
  public partial class VideoControlSelector : UserControl
  {
    /// <summary>
    /// Records the version used by the last selection; the shown code reads it only within
    /// _SelectPlayer.
    /// </summary>
    int _videoPlayerVersion;

    public VideoControlSelector()
    {
      InitializeComponent();
      DataContextChanged += _OnDataContextChanged;
    }

    private void _OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // A null DataContext is ignored, so the previously hosted player stays.
      if (e.NewValue != null)
      {
        try
        {
          // A context that is not a VideoPlayViewModel becomes null here, and the resulting
          // ArgumentNullException is caught below to show an error message.
          _SelectPlayer(e.NewValue as VideoPlayViewModel);
        }
        catch (ArgumentNullException)
        {
          Toolbox.Utils.ServiceContainer.Current.GetService<IMessageBoxService>()
            .ShowErrorMessage("Error", "The data context must be an instance of DualVideoPlayViewModel");
        }
      }
    }

    private void _SelectPlayer(VideoPlayViewModel model)
    {
      if (model == null)
        throw new ArgumentNullException("model");

      _videoPlayerVersion = model.VideoPlayerVersion;

      if(_videoPlayerVersion == 1)
      {
        var player = new WPFVideoContainer();
        // A binding with no path passes the model itself into the container's property.
        player.SetBinding(WPFVideoContainer.VideoPlayDataContextProperty, new Binding { Source = model });
        // OneWayToSource sends the container's Player value toward the binding source rather than
        // reading from it.
        player.SetBinding(WPFVideoContainer.PlayerProperty, new Binding(".") { Source = model, Mode = BindingMode.OneWayToSource });
        Content = player;
      }
      else if (_videoPlayerVersion == 2)
      {
        var player = new FenmerioVideoPlayer();
        // Version 2 expects a FenmerioVideoPlayViewModel; any other model type becomes null here.
        FenmerioVideoPlayViewModel playViewModel = model as FenmerioVideoPlayViewModel;
        player.DataContext = playViewModel;

        player.SetBinding(FenmerioVideoPlayer.VideoEngineProperty, new Binding("CurrentEngine") { Source = playViewModel });

        Content = player;
      }
    }

    /// <summary>
    /// The size of the video. Not available, so always null.
    /// </summary>
    public Size? VideoSize
    {
      get
      {
        // An empty Size? is null.
        return new Size?();
      }
    }

    FenmerioVideoPlayer _FenmerioVideoPlayer
    {
      // Null while the content is a WPFVideoContainer or not yet set, which turns the forwarding
      // methods below into no-ops.
      get { return Content as FenmerioVideoPlayer; }
    }

    internal void DoMouseLeftButtonDown(UserControl sender, MouseButtonEventArgs e)
    {
      if (_FenmerioVideoPlayer != null)
      {
        _FenmerioVideoPlayer.DoMouseLeftButtonDown(sender, e);
      }
    }

    internal void DoMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (_FenmerioVideoPlayer != null)
      {
        _FenmerioVideoPlayer.DoMouseLeftButtonUp(sender, e);
      }
    }

    internal void DoMouseMove(UserControl sender, MouseEventArgs e)
    {
      if (_FenmerioVideoPlayer != null)
      {
        _FenmerioVideoPlayer.DoMouseMove(sender, e);
      }
    }

    internal void DoMouseRigthButtonUp()
    {
      if (_FenmerioVideoPlayer != null)
      {
        _FenmerioVideoPlayer.DoMouseRigthButtonUp();
      }
    }

    /// <summary>
    /// Forces the video to refresh. Can be handly when using binary video (such as bmp/jpg).
    /// </summary>
    internal void Refresh()
    {
      if (_FenmerioVideoPlayer != null)
      {
        _FenmerioVideoPlayer.Refresh();
      }
    }
  }
}
