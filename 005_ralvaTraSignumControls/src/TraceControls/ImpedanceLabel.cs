/*
 * Non-interactive sensor button that shows one electrode's impedance as text and colours the
 * ellipse in its template. Setting ImpedanceValue re-runs _SetPosition, which rewrites the text.
 * SetGray and SetColor switch the colours, and because SetColor reads IsChecked, the check state
 * has to be set before it is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Signum.Controls.Settings.MontageGroup;

namespace ralvaTra.Signum.Controls.TraceControls
{
    using Brushes = System.Windows.Media.Brushes;
  [TemplatePart(Name = ElementImpedance, Type = typeof(System.Windows.Controls.TextBlock))]
  class ImpedanceLabel : SensorButton
  {
    private const string ElementImpedance = "PART_Impedance";
    private const string ElementEllipse = "ellipse";
    private double _impedanceValue;
    private TextBlock _impedanceText;
    private Ellipse _ellipse;

    /// <summary>
    /// Starts checked and set, and ignores hit testing so mouse hits go to elements beneath it.
    /// </summary>
    public ImpedanceLabel()
    {
      Name = "PART_ImpedanceLabel";
      IsChecked = true;      
      IsSet = true;
      IsHitTestVisible = false;
      
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // Template parts may be missing; the colour and text methods skip any part that is null.
      _impedanceText = GetTemplateChild(ElementImpedance) as TextBlock;
      _ellipse = GetTemplateChild(ElementEllipse) as Ellipse;
    }

    public double ImpedanceValue
    {
      get { return _impedanceValue; }
      set
      {
        _impedanceValue = value;
        _SetPosition();
      }
    }

    public void SetGray()
    {
      if (_impedanceText != null)
      {
        _impedanceText.Foreground = Brushes.Gray;
      }
      if (_text != null)
      {
        _text.Foreground = Brushes.Gray;       
      }
      if (_ellipse != null)
      {
        _ellipse.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF134491"));
        _ellipse.Fill  = Brushes.LightGray;
      }
    }

    public void SetColor()
    {
      if (_impedanceText != null)
      {
        _impedanceText.Foreground = Brushes.Black;
      }
      if (_text != null)
      {
        _text.Foreground = Brushes.Black;
      }
      if(_ellipse != null)
      {
        _ellipse.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF134491"));
        
        // The fill reflects the threshold check: lime when checked, orange when not.
        if(IsChecked == true)
          _ellipse.Fill = Brushes.Lime;
        else
          _ellipse.Fill = Brushes.Orange;
      }
    }

    protected override void _SetPosition()
    {
      base._SetPosition();
      if (_impedanceText != null)
      {
        // Example: 12.34 shows 12.3, 0.15 shows <0.2, and the -1 used for a missing result shows
        // -.
        if (_impedanceValue >= 0.2)
        {
          _impedanceText.Text = _impedanceValue.ToString("N1");
        }
        else if (_impedanceValue < 0)
        {
          _impedanceText.Text = "-";
        }
        else
        {
          _impedanceText.Text = "<0.2";
        }
      }
    }
  }
}
