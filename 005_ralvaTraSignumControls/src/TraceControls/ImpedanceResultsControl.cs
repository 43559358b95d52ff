/*
 * Electrode head view that puts an ImpedanceLabel on each sensor and colours it from the bound
 * ImpedanceResults. When the base control asks for overlapping items, label centers are compared
 * pairwise, and pairs closer than one label diameter are stored in OverlappingLabels. New labels
 * are then pushed apart or, when exactly on top of each other, one of them is hidden. A change of
 * ImpedanceResults re-reads each label's value, checks it against the threshold, recolours it and
 * updates its visibility, in that order. Hovering a label raises it above the others through a
 * rising z-index counter.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Controls.Settings.MontageGroup;

namespace ralvaTra.Signum.Controls.TraceControls
{
  public class ImpedanceResultsControl : ElectrodeHeadControl
  {
    private readonly ILog _logger = LogManager.GetLogger(typeof(ImpedanceResultsControl));

    public static readonly DependencyProperty ImpedanceResultsProperty =
      DependencyProperty.Register("ImpedanceResults", typeof(ralvaTra.Signum.Data.ImpedanceResults),
      typeof(ImpedanceResultsControl));

    public ralvaTra.Signum.Data.ImpedanceResults ImpedanceResults
    {
      get { return (ralvaTra.Signum.Data.ImpedanceResults)this.GetValue(ImpedanceResultsProperty); }
      set { this.SetValue(ImpedanceResultsProperty, value); }
    }
    public static readonly DependencyProperty ImpTypeProperty =
      DependencyProperty.Register("ImpType", typeof(Signum.Data.ImpedanceViewType),
        typeof(ImpedanceResultsControl));
    public ralvaTra.Signum.Data.ImpedanceViewType ImpType
    {
      get { return (ralvaTra.Signum.Data.ImpedanceViewType)this.GetValue(ImpTypeProperty); }
      set { this.SetValue(ImpTypeProperty, value); }
    }

    /// <summary>
    /// Last z-index handed out; it restarts at 1 once it reaches short.MaxValue.
    /// </summary>
    private ushort _currentZ = 1;
    /// <summary>
    /// Half the sensor button size. It stays 25 until _ShiftIfOverlapping first recomputes it, and
    /// its current value is what the overlap search uses.
    /// </summary>
    private int _labelRadius = 25;

    static ImpedanceResultsControl()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
        typeof(ImpedanceResultsControl),
        new FrameworkPropertyMetadata(typeof(ImpedanceResultsControl)));

    }

    protected override SensorButton _NewSensorButton(Label label)
    {
      ImpedanceLabel button = new ImpedanceLabel();
      button.Sensor            = label;
      if (this.SensorButtonSize > 0)
      {
        button.MinWidth        = SensorButtonSize;
        button.Width           = SensorButtonSize;
        button.Height          = SensorButtonSize;
      }

      // The value is read when the label is created; later result changes reach it through
      // OnPropertyChanged.
      button.ImpedanceValue = _GetImpedance(label.Name);           
      button.MouseEnter += _MouseEnter;
      // Only moves the label once _FindOverlappingItems has filled OverlappingLabels.
      _ShiftIfOverlapping(button);
      return button;
    }

    protected override void _OnRemoveSensorButton(SensorButton item)
    {
      if (item != null)
      {
        item.MouseEnter -= _MouseEnter;
      }
      base._OnRemoveSensorButton(item);
    }

    private void _MouseEnter(object sender, MouseEventArgs e)
    {
      _BringToTop(sender as ImpedanceLabel);
    }

    private void _BringToTop(ImpedanceLabel item)
    {
      // Example: at 32767 every label is reset to z 1 and the hovered label gets 2, keeping values
      // inside the short range.
      if (_currentZ == short.MaxValue)
      {
        foreach (var child in _AllSensorButtons)
        {
          System.Windows.Controls.Panel.SetZIndex(child, 1);
        }
        _currentZ = 1;
      }

      System.Windows.Controls.Panel.SetZIndex(item, ++_currentZ);
    }

    private double _GetImpedance(string labelName)
    {
      if (ImpedanceResults != null)
      {        
        return ImpedanceResults.GetImpedance(labelName);
      }
      // -1 marks a missing result; such labels show - and are never checked.
      return -1.0;
    }
    public Dictionary<Label, List<Label>> OverlappingLabels { get; private set; }
    protected void _ShiftIfOverlapping(SensorButton button)
    {
      // Example: a button size of 30 gives radius 15, so labels count as overlapping when their
      // centers are less than 30 pixels apart.
      _labelRadius = (int)(SensorButtonSize /2);
      if (OverlappingLabels != null && OverlappingLabels.ContainsKey(button.Sensor))
      {
        button.SetScreenCoordinates();
        double x1, y1;
        CoordinateHelper.GetCoordinates(button.Sensor, this.Radius, out x1, out y1);
        Vector p1 = new Vector(x1, y1);
        var labels = OverlappingLabels[button.Sensor];
        // With one partner, the shift is half the gap between the wanted distance of one diameter
        // and the current distance, along the line from the partner to this label. Example: radius
        // 15 with centers (0,0) and (10,0) gives dir (10,0), ratio 3 and shift (10,0); the
        // partner, seeing the reversed direction, shifts (-10,0). Coincident centers have length 0
        // and are not moved.
        if (labels.Count == 1)
        {
          double x0, y0;
          CoordinateHelper.GetCoordinates(labels.First(), Radius, out x0, out y0);
          Vector p0 = new Vector(x0, y0);
          var dir = p1 - p0;
          var dirLen = dir.Length;
          if (dirLen != 0)
          {
            var ratio = (_labelRadius * 2) / dirLen;
            var dir2 = (dir * ratio - dir) / 2;
            button.ShiftCanvasLeft(dir2.X);
            button.ShiftCanvasBottom(dir2.Y);
          }
        }
        else if (labels.Count == 2)
        {
          // do nothing.. this is actually not supported
        }           
        // else do nothing as this can not ever happen relistically
      }
    }

    protected override void _FindOverlappingItems(IEnumerable<Label> itemsCopy)
    {
      // Every center gets the same Radius and Delta offset, so distances between centers equal
      // those between the raw coordinates.
      var itemCenters = _CalculateOnScreenCenters(itemsCopy);
      Dictionary<Label, List<Label>> overlapping = _FindOverlappers(_labelRadius, itemCenters);
      if (overlapping.Any())
      {
        itemsCopy = itemsCopy.Except(overlapping.Keys).ToList();
      }
      OverlappingLabels = overlapping;
    }

    /// <summary>
    /// Compares every center with every other one, n times n - 1 checks. A pair counts only when
    /// both labels share a SeriesDescriptionId and lie strictly closer than two radii, so the
    /// result is symmetric: if A lists B, B lists A.
    /// </summary>
    private static Dictionary<Label, List<Label>> _FindOverlappers(int labelRadius, Dictionary<Label, Tuple<double, double>> itemCenters)
    {
      Dictionary<Label, List<Label>> overlapping = new Dictionary<Label, List<Label>>();

      var arrItemCenters = itemCenters.ToArray();
      foreach (var itemCenter in arrItemCenters)
      {
        var others = arrItemCenters.Except(new KeyValuePair<Label, Tuple<double, double>>[] { itemCenter });
        List<Label> tempOverlapping = new List<Label>();
        foreach (var other in others)
        {
          if (itemCenter.Key.SeriesDescriptionId == other.Key.SeriesDescriptionId &&
            Math.Sqrt(Math.Pow((itemCenter.Value.Item1 - other.Value.Item1), 2) + Math.Pow((itemCenter.Value.Item2 - other.Value.Item2), 2)) < labelRadius * 2)
          {
            tempOverlapping.Add(other.Key);
          }
        }
        if (tempOverlapping.Count > 0)
        {
          overlapping.Add(itemCenter.Key, tempOverlapping);
        }
      }
      return overlapping;
    }

    private Dictionary<Label, Tuple<double, double>> _CalculateOnScreenCenters(IEnumerable<Label> itemsCopy)
    {
      Dictionary<Label, Tuple<double, double>> itemCenters = new Dictionary<Label, Tuple<double, double>>();
      foreach (var item in itemsCopy)
      {
        double x, y;
        CoordinateHelper.GetCoordinates(item, Radius, out x, out y);

        var centerX = x + Radius + DeltaX;
        var centerY = y + Radius + DeltaY;
        // Add throws if the same Label appears twice in the input.
        itemCenters.Add(item, new Tuple<double, double>(centerX, centerY));
      }
      return itemCenters;
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      if (e.Property == ImpedanceResultsProperty)
      {
        var impedanceResults = this.ImpedanceResults;
        // With no results every label shows "-" and stays unchecked.
        double threshold = impedanceResults != null ? impedanceResults.Threshold : 0;

        // The order matters: SetColor reads the check state that is set first to choose lime or
        // orange.
        foreach (var sensor in _AllSensorButtons)
        {
          var impLabel = sensor as ImpedanceLabel;          
          if (impLabel != null)
          {
            _SetCheckBasedOnThreashold(impLabel, threshold);
            _SetColor(impLabel);
            _SetVisibility(impLabel);            
          }
        }
      }
      base.OnPropertyChanged(e);
    }

    private void _SetVisibility(ImpedanceLabel impLabel)
    {
      if (OverlappingLabels != null && OverlappingLabels.ContainsKey(impLabel.Sensor))
      {
        impLabel.SetScreenCoordinates();        
        double x1, y1;
        CoordinateHelper.GetCoordinates(impLabel.Sensor, Radius, out x1, out y1);
        Vector p1 = new Vector(x1, y1);
        var labels = OverlappingLabels[impLabel.Sensor];
        if (labels.Count == 1)
        {
          double x0, y0;
          CoordinateHelper.GetCoordinates(labels.First(), Radius, out x0, out y0);
          Vector p0 = new Vector(x0, y0);
          // Only exactly coincident partners are hidden here; near ones were pushed apart instead.
          if ((p1 - p0).Length == 0)
          {
            var impValue1 = _GetImpedance(impLabel.Sensor.Name);
            var impValue2 = _GetImpedance(labels.First().Name);
            // The lower valid value is hidden, so the higher impedance stays visible: 3.0 against
            // 5.0 hides 3.0. Equal values, or a missing value on either side, keep both labels
            // visible.
            if (impValue1 >= 0 && impValue1 < impValue2)
            {
              impLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
              impLabel.Visibility = Visibility.Visible;
            }
          }
        }
      }      
    }

    private void _SetColor(ImpedanceLabel impLabel)
    {
      try
      {
        // REF_LINK grays only the Ref label, ACTIVEELECTRODE grays every label except Ref, and
        // other view types colour all labels.
        if(ImpType.Equals(ImpedanceViewType.REF_LINK) && impLabel.Sensor.Name.Equals("Ref"))
          impLabel.SetGray();
        else if(ImpType.Equals(ImpedanceViewType.ACTIVEELECTRODE) && !impLabel.Sensor.Name.Equals("Ref"))
          impLabel.SetGray();
        else
          impLabel.SetColor();
      }
      catch(Exception ex)
      {
        // A failure, for example a sensor without a name, is logged and leaves the label's colours
        // as they were.
        _logger.Error(ex);
      }       
    }

    private void _SetCheckBasedOnThreashold(ImpedanceLabel impLabel, double threshold)
    {
      impLabel.ImpedanceValue = _GetImpedance(impLabel.Sensor.Name);
      // Checked means a valid value no higher than the threshold. Example with threshold 5: 4.9
      // and 5.0 are checked, 5.1 is not, and -1 never is.
      impLabel.IsChecked = impLabel.ImpedanceValue >= 0 && (impLabel.ImpedanceValue <= (double)threshold);
    }        
  }
}
