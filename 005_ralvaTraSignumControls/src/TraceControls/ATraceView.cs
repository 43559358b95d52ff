/*
 * Abstract WPF base control for trace displays that turns property changes and render size changes
 * into calls to three abstract hooks: _RestoreArea, _OnResize and _DrawTraces. A new Packets array
 * goes straight to _DrawTraces. A new DisplayService is subscribed for InfoChanged and can trigger
 * an immediate _OnResize. TraceViewSize and display info changes are converted to pixels and, when
 * the pixel size differs, routed through a restartable DispatcherTimer. Resizes during a
 * left-button drag are also deferred to that timer, while other resizes run at once. Dispose stops
 * the timer so later deferred requests return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.TraceControls
{
  public abstract class ATraceView : Control, IDisposable
  {
    #region Fields
    /// <summary>
    /// Restarted on every deferred resize request; its Tick handler stops it again, so one tick
    /// performs one resize.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer _resizeTimer;

    /// <summary>
    /// Last render size from OnRenderSizeChanged, kept even while hidden so the next _ResizeDisplay
    /// uses the current size.
    /// </summary>
    protected Size _newSize;
    /// <summary>
    /// TraceViewSize converted to pixels by the display info; each new conversion is compared
    /// against it so an unchanged size causes no resize, and it also sizes the update rectangle.
    /// </summary>
    protected Size _scaledSize;
    protected double _actualWidthScaled, _actualHeightScaled;

    private bool _subscribedToWindowLocationChanged = false;
    private bool _isDisposed;

    private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ATraceView));
    #endregion


    #region Construction and Initialization
    public ATraceView()
    {
      _resizeTimer = new System.Windows.Threading.DispatcherTimer();
      // 100 ticks, that is 10 microseconds; every _StartResizeTimer call stops the timer and
      // begins this interval again.
      _resizeTimer.Interval = new TimeSpan(100L);
      _resizeTimer.Tick += new EventHandler(_ResizeTimerElapsed);
    }

    public static readonly DependencyProperty DisplayServiceProperty =
      DependencyProperty.Register("DisplayService", typeof(ralvaTra.Signum.Data.IDisplayBase), typeof(ATraceView));

    public ralvaTra.Signum.Data.IDisplayBase DisplayService
    {
      get { return (ralvaTra.Signum.Data.IDisplayBase)GetValue(DisplayServiceProperty); }
      set { SetValue(DisplayServiceProperty, value); }
    }

    public static readonly DependencyProperty PacketsProperty =
    DependencyProperty.Register("Packets", typeof(ralvaTra.Signum.Data.Packets.IPacket[]), typeof(ATraceView));

    public ralvaTra.Signum.Data.Packets.IPacket[] Packets
    {
      get { return (ralvaTra.Signum.Data.Packets.IPacket[])GetValue(PacketsProperty); }
      set { SetValue(PacketsProperty, value); }
    }

    protected ralvaTra.Signum.Data.Packets.DisplayPacket[] _Packets
    {
      // Each element must be a DisplayPacket or the cast throws; a new array is built on every
      // read.
      get { return Packets.Cast<ralvaTra.Signum.Data.Packets.DisplayPacket>().ToArray(); }
    }

    public static readonly DependencyProperty TraceViewsizeProperty =
      DependencyProperty.Register("TraceViewSize", typeof(Size), typeof(ATraceView));

    public Size TraceViewSize
    {
      get { return (Size)GetValue(TraceViewsizeProperty); }
      set { SetValue(TraceViewsizeProperty, value); }
    }

    public static readonly DependencyProperty TraceMarginProperty =
      DependencyProperty.Register("TraceMargin", typeof(Thickness), typeof(ATraceView));

    public Thickness TraceMargin
    {
      get { return (Thickness)GetValue(TraceMarginProperty); }
      set { SetValue(TraceMarginProperty, value); }
    }
    /// <summary>
    /// Reset to null on each Packets change, before the traces are redrawn.
    /// </summary>
    public List<Tuple<string, double>> ModifiedMargin { get; set; }
    #endregion Construction

    #region Override framework methods
    /// <summary>
    /// Handles the properties this class owns plus DataContext, then passes every change on to the
    /// base.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      if (e.Property == PacketsProperty)
      {
        _PacketsChanged();
      }
      else if (e.Property == DisplayServiceProperty)
      {
        // The previous service's info manager is detached first, so a replaced service no longer
        // drives resizes here.
        if (e.OldValue != null && (e.OldValue as ralvaTra.Signum.Data.IDisplayBase).InfoManager != null)
        {
          (e.OldValue as ralvaTra.Signum.Data.IDisplayBase).InfoManager.InfoChanged -= _InfoChanged;
        }

        if (DisplayService != null && DisplayService.InfoManager != null)
        {
          DisplayService.InfoManager.InfoChanged += _InfoChanged;
        }

        // A hidden control skips this immediate resize.
        if (DisplayService != null && IsVisible)
        {
          _OnResize(new Size(ActualWidth, ActualHeight));
        }
      }
      else if (e.Property == TraceViewsizeProperty)
      {
        // Without display info there is no pixel conversion, so the change waits until an
        // InfoChanged for DisplayInfo calls _RecalcScaledSize.
        if (DisplayService != null && DisplayService.DisplayInfo != null)
        {
          _RecalcScaledSize();
        }
      }

      if (!_subscribedToWindowLocationChanged)
      {
        var w = Window.GetWindow(this);
        if (w != null)
        {
          _subscribedToWindowLocationChanged = true;
        }
      }

      if (e.Property == DataContextProperty)
      {
        // When the DataContext is cleared, the handler is detached from the current service; it is
        // attached again only when DisplayService itself changes.
        if (e.NewValue == null && e.OldValue != null &&
          DisplayService != null &&
          DisplayService.InfoManager != null)
        {
          DisplayService.InfoManager.InfoChanged -= _InfoChanged;
        }
      }
      base.OnPropertyChanged(e);
    }

    /// <summary>
    /// Only DisplayInfo changes matter, since they alter the pixel conversion behind _scaledSize.
    /// </summary>
    protected virtual void _InfoChanged(object sender, ralvaTra.Signum.Data.InfoChangedEventArgs e)
    {
      if (e.InfoType != ralvaTra.Signum.Data.InfoTypes.DisplayInfo)
      {
        return;
      }
      _RecalcScaledSize();
    }

    private void _RecalcScaledSize()
    {
      // Runs through the application dispatcher at Normal priority; the body reads dependency
      // properties, which needs the UI thread.
      Application.Current.Dispatcher.BeginInvokeIfRequired(
        new Action(() =>
        {
          try
          {
            if (DisplayService.DisplayInfo != null)
            {
              var scaledSize = DisplayService.DisplayInfo.ConvertToPixels(TraceViewSize);

              // Example: a conversion giving 800 x 600 while _scaledSize is already 800 x 600 does
              // nothing; 800 x 601 stores the new size and schedules a deferred resize.
              if (_scaledSize.Height != scaledSize.Height ||
                _scaledSize.Width != scaledSize.Width)
              {
                _scaledSize = scaledSize;
                _ResizeDisplayWithTimer();
              }
            }
          }
          catch (Exception ex)
          {
            // The error is shown only if a message box service is registered; nothing is logged
            // here.
            var _messageBox = Toolbox.Utils.ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IMessageBoxService>();
            if (_messageBox != null)
            {
              _messageBox.ShowErrorMessage("Exception in TraceView", ex.Message + "\n\nStackTrace: " + ex.StackTrace);
            }
          }
        })
        , DispatcherPriority.Normal);
    }
    #endregion Override

    protected virtual void _PacketsChanged()
    {
      try
      {
        ModifiedMargin = null;
        _DrawTraces(Packets);
      }
      catch (Exception ex)
      {
        // Drawing errors are logged only, with no message box.
        _logger.Error(ex);
      }
    }

    #region Framework methods
    /// <summary>
    /// Default data check for subclasses: false for null or empty arrays.
    /// </summary>
    protected virtual bool _IsDataAvailable(ralvaTra.Signum.Data.Packets.IPacket[] packets)
    {
      return packets != null && packets.Length != 0;
    }

    protected virtual Int32Rect[] _GetUpdateDataRect(ralvaTra.Signum.Data.Packets.IPacket[] packets)
    {
      // One rectangle covering the whole scaled area, with sizes truncated: 640.7 x 480.2 becomes
      // 640 x 480.
      var rect = new Int32Rect(0, 0, (int)_scaledSize.Width, (int)_scaledSize.Height);
      return new Int32Rect[] { rect };
    }

    #endregion Framework methods

    #region Events
    #region Size
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      _newSize = sizeInfo.NewSize;

      // A hidden control only records the size; no resize runs from this call.
      if (!IsVisible)
      {
        base.OnRenderSizeChanged(sizeInfo);
        return;
      }

      // The left button state is read through both WPF and Windows Forms; while it is held,
      // resizing goes through the timer instead of running on every size step.
      if (Mouse.LeftButton == MouseButtonState.Pressed || (System.Windows.Forms.Control.MouseButtons & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
      {
        _ResizeDisplayWithTimer();
      }
      else
      {
        _ResizeDisplay();
      }
      base.OnRenderSizeChanged(sizeInfo);
    }

    protected void _ResizeDisplay()
    {
      try
      {
        // The area is restored before the subclass lays out again at the stored size.
        _RestoreArea();
        _OnResize(_newSize);
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
        var messageBox = Toolbox.Utils.ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IMessageBoxService>();
        if (messageBox != null)
        {
          messageBox.ShowErrorMessage("Exception in TraceView", ex.Message + "\n\nStackTrace: " + ex.StackTrace);
        }
      }
    }

    protected void _ResizeDisplayWithTimer()
    {
      // The timer is restarted before the area is restored, so the layout itself happens later in
      // _ResizeTimerElapsed.
      _StartResizeTimer();
      _RestoreArea();
    }

    protected virtual void _StartResizeTimer()
    {
      // Taken under the same lock Dispose uses when setting _isDisposed, so the disposed check
      // sees that flag.
      lock (this)
      {
        if (_resizeTimer == null)
        {
          _logger.Error("Calling _startResizeTimer on _resizeTimer that is null which should never happen");
          return;
        }
        else if (_isDisposed)
        {
          return;
        }
      }

      lock (_resizeTimer)
      {
        // Stop followed by Start resets the interval, pushing the tick back by another full
        // interval.
        _resizeTimer.Stop();
        _resizeTimer.Start();
      }
    }

    private void _ResizeTimerElapsed(object sender, EventArgs e)
    {
      try
      {
        lock(_resizeTimer)
        {
          // Stopping first makes each tick a single resize; the timer runs again only after
          // another _StartResizeTimer call.
          _resizeTimer.Stop();
          _ResizeDisplay();
        }
      }
      catch (Exception ex)
      {
        var _messageBox = Toolbox.Utils.ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IMessageBoxService>();
        if (_messageBox != null)
        {
          _messageBox.ShowErrorMessage("Exception in TraceView", ex.Message + "\n\nStackTrace: " + ex.StackTrace);
        }
      }
    }

    /// <summary>
    /// Subclass hooks: _RestoreArea runs before every resize, _OnResize lays out for a size, and
    /// _DrawTraces renders a packet array that may be null or empty.
    /// </summary>
    protected abstract void _RestoreArea();
    protected abstract void _OnResize(Size newSize);
    protected abstract void _DrawTraces(ralvaTra.Signum.Data.Packets.IPacket[] packets);
    #endregion Size
    #endregion Events

    #region IDisposable Members

    /// <summary>
    /// Marks the view disposed, stops the timer and drops it; later deferred resize requests return
    /// without starting anything.
    /// </summary>
    public void Dispose()
    {
      lock (this)
      {
        _isDisposed = true;
      }
      if (_resizeTimer != null)
      {
        _resizeTimer.Stop();
      }
      _resizeTimer = null;
    }

    #endregion
  }
}
