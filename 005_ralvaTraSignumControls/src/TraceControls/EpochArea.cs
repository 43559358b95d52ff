/*
 * Grid that draws one hypnogram epoch as a tinted background holding a separator rectangle and a
 * stage-name label, placed on a parent Canvas. Setting LeftPosition moves the grid through
 * Canvas.Left and derives ShowSeparator, so an area at left 0 has no separator and any area
 * further right has one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ralvaTra.Signum.Controls.TraceControls
{
  /// <summary>
  /// Represents area for one sleep stage in hypnogram
  /// </summary>
  public class EpochArea : Grid
  {
    /// <summary>
    /// Creates an instance of EpochArea with specified attributes
    /// </summary>
    /// <param name="height">Height of epoch area</param>
    /// <param name="widht">Width of epoch area</param>
    /// <param name="leftPosition">Left position of epoch area</param>
    /// <param name="background">Background color of epoch area</param>
    /// <param name="stageName">Name of sleep stage</param>
    public EpochArea(Double height, Double widht, Double leftPosition, Brush background, String stageName)
    {
      this.Height = height;
      this.Width = widht;
      LeftPosition = leftPosition;
      this.Background = background;
      this.StageName = stageName;
      // This changes the caller's brush instance itself, so the brush must not be frozen, and the
      // reduced opacity shows wherever that brush is also used.
      this.Background.Opacity = 0.2;

      // Runs after LeftPosition is set, so the separator visibility below already reflects that
      // position.
      _CreateControls();
    }

    private void _CreateControls()
    {
      Rectangle rectangle = new Rectangle();
      // Resources are searched from this element, which has no parent yet during construction; a
      // missing key leaves the style null and the default look applies.
      rectangle.Style = TryFindResource("SleepStageSeparatorStyle") as Style;
      // Read once; later ShowSeparator changes do not reach this rectangle.
      rectangle.Visibility = (ShowSeparator) ? Visibility.Visible : Visibility.Collapsed;
      this.Children.Add(rectangle);

      Label label = new Label();
      label.Content = StageName;
      label.Style = TryFindResource("SleepStageLabelStyle") as Style;
      this.Children.Add(label);
    }

    public Double LeftPosition
    {
      get { return (Double)GetValue(LeftPositionProperty); }
      set { SetValue(LeftPositionProperty, value); }
    }

    public static readonly DependencyProperty LeftPositionProperty =
      DependencyProperty.Register("LeftPosition", typeof(double), typeof(EpochArea),
                  new UIPropertyMetadata(0.0));

    public Boolean ShowSeparator
    {
      get { return (Boolean)GetValue(ShowSeparatorProperty); }
      set { SetValue(ShowSeparatorProperty, value); }
    }

    public static readonly DependencyProperty ShowSeparatorProperty =
      DependencyProperty.Register("ShowSeparator", typeof(bool), typeof(EpochArea),
                  new UIPropertyMetadata(false));

    public String StageName
    {
      get { return (String)GetValue(StageNameProperty); }
      set { SetValue(StageNameProperty, value); }
    }

    public static readonly DependencyProperty StageNameProperty =
      DependencyProperty.Register("StageName", typeof(String), typeof(EpochArea));

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      // Example: LeftPosition 120 sets Canvas.Left to 120 and ShowSeparator to true; 0 turns the
      // separator flag off.
      if (e.Property == LeftPositionProperty)
      {
        Canvas.SetLeft(this, LeftPosition);
        ShowSeparator = LeftPosition > 0;
      }
      base.OnPropertyChanged(e);
    }
  }
}
