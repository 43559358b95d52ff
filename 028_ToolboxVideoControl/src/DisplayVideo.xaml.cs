/*
 * Shows video from a VideoImageFeed by hosting an SDLHost inside PART_Grid and pushing each
 * frame's buffer into it. Frames arrive through the feed's FrameReady event, which is subscribed
 * from both the DataContext and the VideoImageFeed property, and go to _WritePixels. When a write
 * fails or no host exists, the old host is disposed, a new one is built at the frame size, and a
 * redraw is scheduled. Changes to size and visibility, and size changes of an enclosing Viewbox,
 * also redraw the feed's current VideoImage through a dispatcher timer.
 */
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Toolbox.SDLWrapper;

namespace Toolbox.VideoControl {
  /// <summary> 
  ///   Interaction logic for DisplayVideo.xaml
  /// </summary>
  public partial class DisplayVideo : UserControl, IDisposable {
    
    /// <summary>
    ///   <see cref="DependencyProperty"/> for the <see cref="VideoImageFeed"/> property
    /// </summary>
    public static readonly DependencyProperty VideoImageFeedProperty =
      DependencyProperty.Register(nameof(VideoImageFeed), typeof(VideoImageFeed), typeof(DisplayVideo));

    private ILog _logger;
    /// <summary>
    /// _host is null until a frame arrives while PART_Grid is visible, and it becomes null again
    /// after a failed write. Each member that uses it checks for null first.
    /// </summary>
    private SDLHost _host;
    /// <summary>
    /// Set after the first Loaded pass that runs without error, so later Loaded events do not add a
    /// second Viewbox SizeChanged handler. It is set even when no Viewbox ancestor exists, so the
    /// lookup is never retried.
    /// </summary>
    private bool _subscribed;

    public class FrameExceptionEventArgs : EventArgs {
      
      public Exception Exc {
        get;
        set;
      }
    }

    public VideoImageFeed VideoImageFeed {
      get => (VideoImageFeed) GetValue(VideoImageFeedProperty);
      set => SetValue(VideoImageFeedProperty, value);
    }
    
    /// <summary>
    /// Raised when _WritePixels catches an exception. This includes one rethrown from _CreateHost
    /// after that method has already disposed and cleared the half-built host.
    /// </summary>
    public event EventHandler<FrameExceptionEventArgs> FrameError;

    /// <summary>
    ///   Initializes a new instance of the <see cref="DisplayVideo"/> class.
    /// </summary>
    public DisplayVideo() {
      // The hash code in the logger name tells apart the log lines of several controls that are
      // alive at once.
      _logger = LogManager.GetLogger("DisplayVideo (" + GetHashCode() + ")");
      InitializeComponent();
      PART_Grid.IsVisibleChanged += PART_Grid_IsVisibleChanged;
      DataContextChanged += DisplayVideo_DataContextChanged;
      SizeChanged += DisplayVideo_SizeChanged;
      Loaded += DisplayVideo_Loaded;
    }
    
    /// <summary>
    /// Both sizes read 0 while no host exists.
    /// </summary>
    public int ImageWidth => _host?.ImageWidth ?? 0;

    public int ImageHeight => _host?.ImageHeight ?? 0;

    #region Private methods

    private void PART_Grid_IsVisibleChanged(
      object sender,
      DependencyPropertyChangedEventArgs e) {
      _logger.Debug("PART_Grid_IsVisibleChanged Changed: " + e.NewValue);
      // A redraw is needed here because _WritePixels drops frames while the control is hidden. The
      // 30 ms interval delays the timer's first tick.
      if ((DataContext != null) && (DataContext is VideoImageFeed) &&
          (bool) e.NewValue) {
        RefreshImage(30);
      }
    }

    private void DisplayVideo_Loaded(object sender, RoutedEventArgs e) {
      if (_subscribed) {
        return;
      }

      try {
        var parent = FindParent<Viewbox>(this);
        if (parent != null) {
          parent.SizeChanged += _ParentSizeChanged;           
        }
        _subscribed = true;
      } catch (Exception exc) {
        _logger.Error("Problem subscribing to video size change.", exc);
      }
    }

    private void _ParentSizeChanged(object sender, SizeChangedEventArgs e) {
      RefreshImage();
    }
    
    /// <summary>
    /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type T, or
    /// null at the root. The starting element itself is never returned.
    /// </summary>
    private T FindParent<T>(DependencyObject child) where T : DependencyObject {
      //get parent item
      var parentObject = VisualTreeHelper.GetParent(child);

      //we've reached the end of the tree
      if (parentObject == null) return null;

      //check if the parent matches the type we're looking for
      var parent = parentObject as T;
      if (parent != null) {
        return (T)parent;
      } else {
        return FindParent<T>(parentObject);
      }
    }

    private void DisplayVideo_SizeChanged(
      object sender,
      SizeChangedEventArgs e) {
      RefreshImage();
      return;
    }

    private void DisplayVideo_DataContextChanged(
      object sender,
      DependencyPropertyChangedEventArgs e) {
      _logger.Debug("DataContext Changed: " + e.NewValue);
      // The previous feed is unsubscribed and the new DataContext feed is subscribed here, so only
      // the current feed raises FrameReady into this control.
      if (e.OldValue is VideoImageFeed oldFeed) {
        oldFeed.FrameReady -= _FrameReady;
      }
      if ((DataContext != null) && (DataContext is VideoImageFeed)) {
        (DataContext as VideoImageFeed).FrameReady += _FrameReady;
        // Queued through BeginInvoke, so ForceSendFrameReady runs after this handler and its
        // subscription have completed.
        Dispatcher.BeginInvoke(new Action(delegate {
          _logger.Info("DV->ForceSendFrameReady");
          (DataContext as VideoImageFeed).ForceSendFrameReady();
        }));
      }
    }

    /// <summary>
    /// Moves the FrameReady subscription to the VideoImageFeed property's new value, as
    /// DisplayVideo_DataContextChanged does for DataContext. The two sources are subscribed
    /// independently of each other.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
      if (e.Property == VideoImageFeedProperty) {
        if (e.OldValue != null) {
          if (e.OldValue is VideoImageFeed feed) {
            feed.FrameReady -= _FrameReady;
          }
        }

        if (e.NewValue != null) {
          // The getter already returns the new value here, because WPF stores the value before
          // calling OnPropertyChanged.
          VideoImageFeed.FrameReady += _FrameReady;
        }
      }

      base.OnPropertyChanged(e);
    }

    /// <summary>
    /// Returns early, without a timer, when the control is hidden or when no host or feed exists.
    /// Otherwise a Render-priority DispatcherTimer writes the feed's VideoImage after ms
    /// milliseconds, passing the feed size as both the image size and the render size. The timer
    /// stops after that write or after an exception, and it keeps ticking while the host or feed is
    /// missing at tick time.
    /// </summary>
    private void RefreshImage(int ms = 0) {
      try {
        if (!IsVisible)
        {
          return;
        }

        lock (this) {
          var feed = DataContext as VideoImageFeed;
          if (!(_host != null && feed != null))
          {
            return;
          }
        }

        var displayTimer = new DispatcherTimer(
          DispatcherPriority.Render,
          Application.Current.Dispatcher);
        displayTimer.Tick += delegate {
          try {
            lock (this) {
              var feed = DataContext as VideoImageFeed;
              if (_host != null && feed != null) {
                _WritePixels(
                  feed.Width,
                  feed.Height,
                  feed.VideoImage,
                  feed.Width,
                  feed.Height);
                displayTimer.Stop();
              }
            }            
          } catch (Exception exc) {
            _logger.Error("Problem refreshing size.", exc);
            displayTimer.Stop();
          }
        };
        // Even with ms of 0 the write happens on a later dispatcher pass, not inside this call.
        displayTimer.Interval = TimeSpan.FromMilliseconds(ms);
        displayTimer.Start();
      } catch (Exception exc) {
        _logger.Error("Error while refreshing video size. ", exc);
      }
    }

    /// <summary>
    /// The render dimensions in the event args are used only when a new host has to be created.
    /// </summary>
    private void _FrameReady(
      object sender,
      VideoImageFeed.VideoFrameEventArgs e) {
      _WritePixels(
        e.Width,
        e.Height,
        e.Buffer,
        e.RenderWidth,
        e.RenderHeight);
    }

    /// <summary>
    /// A missing host, or a false return from WritePixels, leads to a full rebuild. The old host
    /// leaves PART_Grid and is disposed, _CreateHost builds a new one, and RefreshImage schedules a
    /// redraw of the feed's current image. The frame that triggered the rebuild is not written
    /// itself.
    /// </summary>
    private void _WritePixels(
      int width,
      int height,
      byte[] buffer,
      int renderWidth,
      int renderHeight) {
      try {
        if (Visibility == Visibility.Collapsed ||
            Visibility == Visibility.Hidden)
        {
          return;
        }
        
        if (!(_host != null && _host.WritePixels(width, height, buffer))) {
          if (_host != null) {
            _logger.Info("Disposing host in _FrameReady");
            PART_Grid.Children.Remove(_host);
            _host.Dispose();
            _host = null;
          }

          _CreateHost(width, height, renderWidth, renderHeight);
          RefreshImage();
        }
      } catch (Exception exc) {
        _logger.Error(
          $"Error writing frame to SDL: {width}x{height} - length: {buffer?.Length ?? -1}");
        _logger.Error(exc);

        FrameError?.Invoke(this, new FrameExceptionEventArgs(){Exc = exc});
      }
    }

    /// <summary>
    /// Does nothing when PART_Grid is hidden or a host already exists. The new host replaces all
    /// grid children before its window is created. A false CreateWindow is turned into an
    /// exception, so the catch block clears the grid, disposes the host, nulls _host and rethrows.
    /// </summary>
    private void _CreateHost(
      int width,
      int height,
      int renderWidth,
      int renderHeight) {
      if (!PART_Grid.IsVisible) {
        return;
      }

      if (_host == null) {
        try {
          _logger.Debug("Creating SDLHost");
          _host = new SDLHost(
            width,
            height,
            renderWidth,
            renderHeight,
            SDLFormat.IYUV
          );
          PART_Grid.Children.Clear();
          PART_Grid.Children.Add(_host);
          if (!_host.CreateWindow()) {
            throw new Exception(
              "The WPF refuses to create a hwnd window");
          }
        } catch (Exception exc) {
          _logger.Error(exc);
          PART_Grid.Children.Clear();
          if (_host != null) {
            _host.Dispose();
            _host = null;
          }

          throw;
        }
      }
    }

    #endregion

    #region Public methods (IDisposable)

    /// <summary>
    /// Both zoom calls do nothing while no host exists.
    /// </summary>
    public void ZoomIn(Rect selectedArea)
    {
      if (_host == null)
      {
        return;
      }
      _host.Zoom(selectedArea);
    }

    public void ResetZoom()
    {
      _host?.ResetZoom();
    }

    /// <summary>
    /// Removes _FrameReady from both feed sources and stops tracking DataContext changes before
    /// disposing the host.
    /// </summary>
    public void Dispose() {
      if (VideoImageFeed != null) {
        VideoImageFeed.FrameReady -= _FrameReady;
      }
      DataContextChanged -= DisplayVideo_DataContextChanged;
      if (DataContext is VideoImageFeed dataFeed) {
        dataFeed.FrameReady -= _FrameReady;
      }
      if (_host != null) {
        _host.Dispose();
        _host = null;
      }

    }

    #endregion
    /// <summary>
    /// Redraws the current image after 100 ms, subject to the same visibility, host and feed checks
    /// as the other refresh paths.
    /// </summary>
    public void Refresh() {
      RefreshImage(100);
    }
  }
}
