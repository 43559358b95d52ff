/*
 * Shows `BarItems` as a vertical stack of coloured borders inside `PART_Panel`, each border's
 * height proportional to that item's share of the summed values. Each border's tooltip gives the
 * label and the rounded percentage. `DrawBorders` rebuilds the whole stack whenever `BarItems` is
 * replaced, the template is applied, or the height changes. Every rebuild first removes the
 * borders it created last time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.TraceControls.Measurements
{
  [TemplatePart(Name=ElementPanel, Type=typeof(Panel))]
  public class RatioBar : Control
  {
    #region AttachedProperty BarItems

    public static readonly DependencyProperty BarItemsProperty =
      DependencyProperty.Register("BarItems", typeof(IList<ViewModels.BarItem>), typeof(RatioBar));

        public IList<ViewModels.BarItem> BarItems
    {
      get { return (IList<ViewModels.BarItem>)GetValue(BarItemsProperty); }
      set { SetValue(BarItemsProperty, value); }
    }
    #endregion

    static RatioBar()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(RatioBar), new FrameworkPropertyMetadata(typeof(RatioBar)));
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);

      if (e.Property == BarItemsProperty)
      {
        DrawBorders();
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      _panel = GetTemplateChild(ElementPanel) as StackPanel;
      DrawBorders();
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);

      if (sizeInfo.HeightChanged)
      {
        DrawBorders();
      }
    }

    protected void DrawBorders()
    {
      // Removes each old border from whatever parent it actually has, because the panel may have
      // been replaced since it was added.
      foreach (Border old in _borders)
      {
        Panel parent = old.Parent as Panel;
        if (parent != null)
        {
          parent.Children.Remove(old);
        }
      }
      _borders.Clear();

      if (BarItems == null || _panel == null)
      {
        return;
      }

      // Starting at double.Epsilon keeps the divisor above zero. If all values are zero, every
      // border gets height 0 and shows 0%.
      double n = double.Epsilon;
      foreach (ViewModels.BarItem item in BarItems)
      {
        n += item.Value;
      }

      foreach (ViewModels.BarItem item in BarItems)
      {
        // Rounded percentage. With values 1 and 3 the sum is about 4, giving 25 and 75.
        int x = (int)( 100.0 * item.Value / n + 0.5 );
        string xString = x.ToString();

        Border border = new Border();
        // This is an absolute height taken from `ActualHeight`, which is why a height change
        // triggers a rebuild.
        border.Height = ActualHeight * item.Value / n;
        border.BorderThickness = new Thickness(2);
        border.BorderBrush = item.Color;
        border.Background = item.Color;
        border.ToolTip = item.Label + ": " + xString + "%";

        _borders.Add(border);
        _panel.Children.Add(border);
      }
    }

    private const string ElementPanel = "PART_Panel";

    private List<Border> _borders = new List<Border>();
    /// <summary>
    /// `OnApplyTemplate` replaces this with `PART_Panel`, which is null unless that part is a
    /// StackPanel. Before the template applies, borders go into this detached panel.
    /// </summary>
    private StackPanel _panel = new StackPanel();
  }
}
