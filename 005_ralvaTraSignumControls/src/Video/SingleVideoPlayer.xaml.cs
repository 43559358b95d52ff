/*
 * Hosts a video player part (PART_ActualPlayer) for a VideoPlayViewModel taken from the
 * DataContext, and keeps the control's IsPlaying dependency property in step with the model. A
 * thread-pool timer firing every 100 ms posts the model's IsPlaying to the UI dispatcher. The
 * model's Disposed event stops that timer and drops the model. Commands, the play toggle button
 * and the mouse handlers forward to the model or to the inner player, and their failures go to the
 * log or to the model's State.Error. Size changes are debounced until 300 ms pass without another,
 * then a non-main host window is resized to follow the video's aspect ratio.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.ViewModels.Video;
using System.Windows.Data;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using System.Windows.Controls.Primitives;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;

namespace ralvaTra.Signum.Controls.Video
{
  public partial class SingleVideoPlayer : UserControl
  {
    private static ILog _logger = LogManager.GetLogger(typeof(SingleVideoPlayer));

    /// <summary>
    /// In the shown code this is written only by _OnRefresh, which copies the model's IsPlaying
    /// into it.
    /// </summary>
    public static readonly DependencyProperty IsPlayingProperty = DependencyProperty.Register("IsPlaying", typeof(bool), typeof(SingleVideoPlayer));
    public bool IsPlaying { get => (bool)GetValue(IsPlayingProperty); set => SetValue(IsPlayingProperty, value); }

    /// <summary>
    /// Null until a non-null DataContext arrives, and null again after the model raises Disposed.
    /// </summary>
    private VideoPlayViewModel _Model { get; set; }

    public Command StepBackwardsCommand { get; private set; }
    public Command StepForwardCommand { get; private set; }
    public Command SoundOnOffCommand { get; private set; }

    /// <summary>
    /// Fires on a thread-pool thread, first after 100 ms and then every 100 ms, and is disposed and
    /// cleared when the model is disposed.
    /// </summary>
    private System.Threading.Timer _refreshUITimer;

    /// <summary>
    /// Allows setting of values for double clicking a slider.
    /// </summary>
    /// <param name="sender">The slider to set</param>
    /// <param name="e"></param>
    void _SliderMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (!(sender is Slider slider))
        return;

      // Resets to the midpoint of the range; for example, Minimum 0 and Maximum 10 give 5.
      slider.Value = (slider.Maximum + slider.Minimum) / 2;
    }


    public SingleVideoPlayer()
    {
      // The commands are created before InitializeComponent, so the properties are already
      // non-null when the markup is loaded.
      StepBackwardsCommand = new Command(_CanStepBackwards, _ExecuteStepBackwards);
      StepForwardCommand = new Command(_CanStepForward, _ExecuteStepForward);
      // Always executable; with no model set, _ExecuteSoundOnOff logs the resulting exception
      // instead of throwing.
      SoundOnOffCommand = new Command(() => true, _ExecuteSoundOnOff);

      InitializeComponent();

      // The timer starts before any model exists; _OnRefresh returns early while _Model is null.
      _refreshUITimer = new System.Threading.Timer(_OnRefresh, null, 100, 100);
    }


    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
      // Null contexts are ignored, so clearing the DataContext keeps the previous model and its
      // Disposed subscription.
      if (e.Property == FrameworkElement.DataContextProperty && e.NewValue != null)
      {
        // Unsubscribes from the old model first, so disposing a replaced model no longer tears
        // down this control's timer.
        if (_Model != null)
          _Model.Disposed -= this._ModelDisposed;
        _Model = e.NewValue as VideoPlayViewModel;
        _Model.Disposed += this._ModelDisposed;
      }
    }

    private void _ModelDisposed(object sender, EventArgs e)
    {
      _refreshUITimer?.Dispose();
      _refreshUITimer = null;
      _Model = null;
    }

    /// <summary>
    /// Runs on a timer thread and checks _Model there, then checks it again inside the dispatcher
    /// callback, because _ModelDisposed may clear it in between.
    /// </summary>
    private void _OnRefresh(object state)
    {
      if (_Model == null)
        return;
      try
      {
        // BeginInvoke queues the update without waiting, because the dependency property can only
        // be set on the UI thread; any exception from scheduling is discarded.
        Application.Current?.Dispatcher?.BeginInvoke(
          (Action)(() =>
          {
            try
            {
              if (_Model != null)
              {
                // Writes only on a change, so the property is not set again every 100 ms.
                if (_Model.IsPlaying != this.IsPlaying)
                {
                  IsPlaying = _Model.IsPlaying;
                }
              }
            }
            catch (Exception e)
            {
              _logger.Error(e);
            }
          }));
      }
      catch
      {
      }
    }

    private bool _CanStepForward()
    {
      // The step commands are enabled only while a model is set and its video is open.
      if (_Model == null)
        return false;
      return _Model.IsVideoOpen;
    }

    private void _ExecuteStepForward()
    {
      try
      {
        // Any exception, including one from a missing model, is logged rather than thrown.
        _Model.SendStep(1);
      }
      catch (Exception e)
      {
        _logger.Error(e);
      }
    }

    private bool _CanStepBackwards()
    {
      if (_Model == null)
        return false;
      return _Model.IsVideoOpen;
    }

    private void _ExecuteStepBackwards()
    {
      try
      {
        _Model.SendStep(-1);
      }
      catch (Exception e)
      {
        _logger.Error(e);
      }
    }

    private void _ExecuteSoundOnOff()
    {
      try
      {
        _Model.IsSoundOn = !_Model.IsSoundOn;
      }
      catch (Exception e)
      {
        _logger.Error(e);
      }
    }

    /// <summary>
    /// Returns a value indicating whether the control is visible.
    /// </summary>
    /// <returns><c>true</c> if the control is visible; otherwise, <c>false</c>.</returns>
    public bool IsUserVisible()
    {
      var element = this as UIElement;
      // Returns false as soon as WPF reports the control as not visible; otherwise it checks
      // whether the control lies within its direct visual parent.
      if (element?.IsVisible == false)
        return false;

      var container = VisualTreeHelper.GetParent(element) as FrameworkElement;
      // Throws when there is no visual parent or when the parent is not a FrameworkElement.
      if (container == null)
        throw new ArgumentNullException("container");

      // Maps the control's rendered rectangle into the parent's coordinates. For example, a
      // 100-wide control at x=300 inside a 250-wide parent spans 300 to 400, misses 0 to 250, and
      // gives false.
      Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.RenderSize.Width, element.RenderSize.Height));
      Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
      return rect.IntersectsWith(bounds);
    }

    /// <summary>
    /// Set on every size change and cleared only after a completed fit, so _KeepAspectRatio does
    /// nothing when no resize happened since the last fit.
    /// </summary>
    bool _sizeChangedSinceFit = true;
    /// <summary>
    /// At most one debounce task runs at a time; later size changes only restart the stopwatch that
    /// it polls.
    /// </summary>
    Task _resizeTask;
    /// <summary>
    /// Also serves as the lock object shared by the UI thread and the debounce task.
    /// </summary>
    Stopwatch _timeSinceResize = Stopwatch.StartNew();
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);

      _sizeChangedSinceFit = true;

      lock (_timeSinceResize)
        _timeSinceResize.Restart();

      // A running task sees the restarted stopwatch and keeps waiting, so it needs no second task.
      if (_resizeTask != null && !_resizeTask.IsCompleted)
        return;

      _resizeTask = Task.Factory.StartNew(() =>
      {
        // Polls every 50 ms. With resizes at t=0 and t=200 ms, it leaves at the first poll at or
        // after t=500 ms.
        while (true)
        {
          TimeSpan elapsed;
          lock (_timeSinceResize)
            elapsed = _timeSinceResize.Elapsed;
          if (elapsed >= TimeSpan.FromMilliseconds(300))
            break;
          Thread.Sleep(50);
        }

        try
        {
          // Invoke runs the fit synchronously on the UI thread; exceptions from it are discarded.
          Application.Current?.Dispatcher?.Invoke(_KeepAspectRatio);
        }
        catch
        {
        }
      });
    }

    /// <summary>
    /// Ensures that the size window has the correct aspect ratio, according to the video used.
    /// </summary>
    void _KeepAspectRatio()
    {
      try
      {
        if (!_sizeChangedSinceFit)
          return;

        var window = Toolbox.Utils.UITools.UITools.GetParentWindow(this);
        // Only secondary windows are adjusted; the main window, a missing window and a maximized
        // window are left alone.
        if (Application.Current.MainWindow == window)
          return;
        if (window == null)
          return;

        if (window.WindowState == WindowState.Maximized)
          return;

        var vidSize = PART_ActualPlayer.VideoSize;

        // When the video size or the control's size is unusable, the width is fixed and the height
        // follows the content.
        if (!vidSize.HasValue || vidSize == Size.Empty || vidSize.Value.Height == 0 || double.IsNaN(ActualWidth) || double.IsNaN(ActualHeight) || ActualHeight == 0)
        {
          window.Width = ActualWidth;
          window.SizeToContent = SizeToContent.Height;
        }
        else
        {
          // Try match window aspect ratio to video aspect ratio
          double boundAspectRatio = ActualWidth / ActualHeight;
          // With the control at 800x400 (2.0) and the video at 1280x720 (about 1.78), the control
          // is wider than the video, so the height stays 400 and the width follows the content. At
          // 800x600 (about 1.33), the width stays 800 and the height follows the content.
          if (boundAspectRatio > vidSize.Value.Width / vidSize.Value.Height)
          {
            window.Height = ActualHeight;
            window.SizeToContent = SizeToContent.Width;
          }
          else
          {
            window.Width = ActualWidth;
            window.SizeToContent = SizeToContent.Height;
          }
        }

        // Early returns skip this line, so the flag stays set and the next resize tries again.
        _sizeChangedSinceFit = false;

        // Refresh the video in case the media has been resized (silly flickering is needed to refresh)
        PART_ActualPlayer.Refresh();
      }
      catch (Exception e)
      {
        _logger.Error(e);
      }
    }

    private void Viewbox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Forwards the event with this control as the sender; a failure is stored on the model's
        // State.Error.
        PART_ActualPlayer.DoMouseLeftButtonDown(this, e);
      }
      catch (Exception ex)
      {
        _Model.State.Error = ex;
      }
    }

    private void Viewbox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        PART_ActualPlayer.DoMouseLeftButtonUp(this, e);
      }
      catch (Exception ex)
      {
        _Model.State.Error = ex;
      }
    }

    private void Viewbox_MouseMove(object sender, MouseEventArgs e)
    {
      try
      {
        PART_ActualPlayer.DoMouseMove(this, e);
      }
      catch (Exception ex)
      {
        _Model.State.Error = ex;
      }
    }

    private void PART_VideoPlayerContainer_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        PART_ActualPlayer.DoMouseRigthButtonUp();
      }
      catch (Exception ex)
      {
        _Model.State.Error = ex;
      }
    }

    internal void Refresh()
    {
      PART_ActualPlayer.Refresh();
    }

    private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // After the click, IsChecked holds the new state, so checked means start playing and
        // unchecked means pause.
        if ((sender as ToggleButton).IsChecked.Value)
          _Model.SendStartPlay();
        else
          _Model.SendPause();
      }
      catch (Exception ex)
      {
        // With no model there is no State to report to, so the exception is logged instead.
        if (_Model == null)
          _logger.Error(ex);
        else
          _Model.State.Error = ex;
      }
    }
  }

  /// <summary>
  /// Hides a UIElement if the boolean value is false, and sets it to visible if the value is true. Uses Viisibilty.Hidden instead of Colappsed. Useful for buttons.
  /// </summary>
  public class BooleanToVisibilityHiddenConverter : IValueConverter
  {
    #region IValueConverter Members

    /// <summary>
    /// Converts a boolean value to a visibility value, true => visible, false => hidden.
    /// </summary>
    /// <param name="value">The boolean value to convert.</param>
    /// <param name="targetType">Not used</param>
    /// <param name="parameter">Not used</param>
    /// <param name="culture">Not used</param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Null and non-bool inputs also give Hidden.
      if (value is bool)
        return ((bool)value) ? Visibility.Visible : Visibility.Hidden;
      else
        return Visibility.Hidden;
    }

    /// <summary>
    /// Not supported
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
    #endregion IValueConverter Members
  }
}
