/*
 * A bindable row of the amplifier input grid in which each setter stores its value and raises a
 * change notification under that property's name. LabelName and SamplingRate also notify
 * LabelNameWithSamplingRate, because that read-only text is derived from both. AmplifierInput is a
 * plain auto-property and raises no notification.
 */
using System;
using Toolbox.Utils;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Amplifier
{
  public class AmplifierSetupInputDataGridItem : NotifyPropertyChanged
  {
    private Guid _id;
    public Guid ID
    {
      get { return _id; }
      set { _id = value; _SendPropertyChanged("ID"); }
    }

    private string _name;
    public string Name
    {
      get { return _name; }
      set { _name = value; _SendPropertyChanged("Name"); }
    }

    private int _inputNumber;
    public int InputNumber
    {
      get { return _inputNumber; }
      set { _inputNumber = value; _SendPropertyChanged("InputNumber"); }
    }

    private int _hardwareChannel;
    public int HardwareChannel
    {
      get { return _hardwareChannel; }
      set { _hardwareChannel = value; _SendPropertyChanged("HardwareChannel"); }
    }

    private string _labelName;
    public string LabelName
    {
      get { return _labelName; }
      set { _labelName = value; _SendPropertyChanged("LabelName"); _SendPropertyChanged("LabelNameWithSamplingRate"); }
    }

    /// <summary>
    /// An empty label gives empty text, and a sampling rate named "common" in any case gives just
    /// the label. Otherwise the rate is appended, so label "A1" with Value 256 gives "A1 (256 Hz)".
    /// With a non-empty label, SamplingRate and its Name must be set or reading this throws.
    /// </summary>
    public string LabelNameWithSamplingRate
    {
      get
      { 
        if (string.IsNullOrEmpty(_labelName))
        {
          return string.Empty;
        }

        if (_samplingRate.Name.Equals("common", StringComparison.OrdinalIgnoreCase))
        {
          return _labelName;
        }
        return string.Format("{0} ({1} Hz)", _labelName, _samplingRate.Value);
      }
    }

    private string _referenceName;
    public string ReferenceName
    {
      get { return _referenceName; }
      set { _referenceName = value; _SendPropertyChanged("ReferenceName"); }
    }

    private SamplingRateViewModel _samplingRate;
    public SamplingRateViewModel SamplingRate
    {
      get { return _samplingRate; }
      set { _samplingRate = value; _SendPropertyChanged("SamplingRate"); _SendPropertyChanged("LabelNameWithSamplingRate"); }
    }

    private bool _on;
    public bool On
    {
      get { return _on; }
      set { _on = value; _SendPropertyChanged("On"); }
    }

    private bool _dc;
    public bool DC
    {
      get { return _dc; }
      set { _dc = value; _SendPropertyChanged("DC"); }
    }

    public AmplifierInput AmplifierInput { get; set; }
  }
}
