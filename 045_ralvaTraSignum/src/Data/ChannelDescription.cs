/*
 * Describes one recording channel as a data contract. Optional settings are kept in nullable
 * serialized fields, so a value that was never set reads as a default. Equals compares ids and
 * most settings, with LabelName matched ignoring case, while GetHashCode uses only
 * SeriesDescriptionId, which equal objects share. GetChangesComparedTo turns differences from an
 * earlier description into AmplifierSetupChannelChange records. ChannelSizePerSecond and
 * ComputedSamplingRate derive per-second figures from the sampling rate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
  [DataContract]
  public class ChannelDescription
  {
    /// <summary>
    /// These fields are nullable, so a value missing from serialized data stays null and the
    /// matching property falls back to its default.
    /// </summary>
    [DataMember]
    private Guid? _amplifierInputId;
    [DataMember]
    private bool? _bipolar;
    [DataMember]
    private int? _hardwareChannel;
    [DataMember]
    private bool? _useCommonSamplingRate;
    [DataMember]
    private bool? _on;

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public Guid SeriesDescriptionId { get; set; }

    /// <summary>
    /// LabelName shares its storage with Name and is not a DataMember, so the label is serialized
    /// once, through Name.
    /// </summary>
    public string LabelName
    {
      get
      {
        return Name;
      }
      set
      {
        Name = value;
      }
    }

    [DataMember]
    public string LabelType { get; set; }

    [DataMember]
    public string TraceName { get; set; }

    [DataMember]
    public SamplingRate SamplingRate { get; set; }

    [DataMember]
    public Guid DatasourceId { get; set; }

    [DataMember]
    public double Offset { get; set; }

    [DataMember]
    public short ChannelIndex { get; set; }

    [DataMember]
    public string DataType { get; set; }

    [DataMember]
    public double Resolution { get; set; }

    [DataMember]
    public string TransducerType { get; set; }

    [DataMember]
    public string PhysicalDimension { get; set; }

    [DataMember]
    public string PreFilter { get; set; }

    /// <summary>
    /// Reads as Guid.Empty when the value was never set.
    /// </summary>
    public Guid AmplifierInputId
    {
      get
      {
        return _amplifierInputId.GetValueOrDefault();
      }
      set
      {
        _amplifierInputId = value;
      }
    }

    /// <summary>
    /// Reads as false when the value was never set.
    /// </summary>
    public bool Bipolar
    {
      get
      {
        return _bipolar.GetValueOrDefault(false);
      }
      set
      {
        _bipolar = value;
      }
    }

    /// <summary>
    /// This property is not serialized. It must be set before GetChangesComparedTo, because
    /// _GetAmplifierSetupChannelChange reads AmplifierInput.Type.
    /// </summary>
    public AmplifierInput AmplifierInput { get; set; }

    /// <summary>
    /// Reads as -1 when the value was never set.
    /// </summary>
    public int HardwareChannel
    {
      get
      {
        return _hardwareChannel.GetValueOrDefault(-1);
      }
      set
      {
        _hardwareChannel = value;
      }
    }

    [DataMember]
    public string InputReference { get; set; }

    /// <summary>
    /// Reads as true when the value was never set.
    /// </summary>
    public bool UseCommonSamplingRate
    {
      get
      {
        return _useCommonSamplingRate.GetValueOrDefault(true);
      }
      set
      {
        _useCommonSamplingRate = value;
      }
    }

    /// <summary>
    /// Reads as true when the value was never set, so a channel counts as on unless it was switched
    /// off.
    /// </summary>
    public bool On
    {
      get
      {
        return _on.GetValueOrDefault(true);
      }
      set
      {
        _on = value;
      }
    }

    [DataMember]
    public SeriesDescription.AcquisitionType AcquisitionType { get; set; }

    [DataMember]
    public int SD_ACDCType { get; set; }

    /// <summary>
    /// Returns 0 for a channel that is off, so summing over channels counts only active ones.
    /// </summary>
    public double ComputedSamplingRate
    {
      get
      {
        if (!On)
        {
          return 0d;
        }
        return (double)SamplingRate;
      }
    }

    public override string ToString()
    {
      if (Name != null)
      {
        return "ChannelDescription: " + Name + (_on == true ? " [On]" : " [Off]") + (_bipolar == true ? " Bipolar" : "");
      }
      return base.ToString();
    }

    /// <summary>
    /// Fields are first compared through the properties, so an unset field and its explicit default
    /// compare equal. For example, a null _on equals _on set to true.
    /// </summary>
    public override bool Equals(object obj)
    {
      ChannelDescription other = obj as ChannelDescription;
      if (other == null)
      {
        return false;
      }
      if (ReferenceEquals(this, other))
      {
        return true;
      }
      if (GetType() != other.GetType())
      {
        return false;
      }
      if (AmplifierInputId != other.AmplifierInputId
        || Bipolar != other.Bipolar
        || ChannelIndex != other.ChannelIndex
        || DatasourceId != other.DatasourceId
        || HardwareChannel != other.HardwareChannel
        || On != other.On
        || SeriesDescriptionId != other.SeriesDescriptionId
        || UseCommonSamplingRate != other.UseCommonSamplingRate)
      {
        return false;
      }
      if (!Tools.IsEqualHelper(AmplifierInput, other.AmplifierInput)
        || !Tools.IsEqualHelper(DataType, other.DataType)
        || !Tools.IsEqualHelper(InputReference, other.InputReference)
        || !Tools.IsEqualOrdinalIgnoreCaseHelper(LabelName, other.LabelName)
        || !Tools.IsEqualHelper(LabelType, other.LabelType)
        || !Tools.IsEqualHelper(Name, other.Name)
        || !Tools.IsEqualHelper(Offset, other.Offset)
        || !Tools.IsEqualHelper(PhysicalDimension, other.PhysicalDimension)
        || !Tools.IsEqualHelper(PreFilter, other.PreFilter)
        || !Tools.IsEqualHelper(Resolution, other.Resolution)
        || !Tools.IsEqualHelper(SamplingRate, other.SamplingRate)
        || !Tools.IsEqualHelper(TraceName, other.TraceName)
        || !Tools.IsEqualHelper(TransducerType, other.TransducerType))
      {
        return false;
      }
      return true;
    }

    public override int GetHashCode()
    {
      return SeriesDescriptionId.GetHashCode();
    }

    /// <summary>
    /// other is the earlier state, which supplies OldValue, and this object supplies NewValue. A
    /// null other yields a single change carrying only the LabelName as NewValue, with no
    /// PropertyName. Each differing property adds one change, in a fixed order.
    /// </summary>
    public IEnumerable<AmplifierSetupChannelChange> GetChangesComparedTo(ChannelDescription other)
    {
      if (other == null)
      {
        AmplifierSetupChannelChange added = _GetAmplifierSetupChannelChange();
        added.NewValue = LabelName;
        return new AmplifierSetupChannelChange[] { added };
      }

      List<AmplifierSetupChannelChange> changes = new List<AmplifierSetupChannelChange>();

      // On and SamplingRate differences use dedicated change subclasses, while the other
      // properties use the base change type.
      if (On != other.On)
      {
        changes.Add(new AmplifierSetupChannelOnOffChange(_GetAmplifierSetupChannelChange())
        {
          PropertyName = "On",
          OldValue = other.On,
          NewValue = On
        });
      }
      if (Bipolar != other.Bipolar)
      {
        AmplifierSetupChannelChange change = _GetAmplifierSetupChannelChange();
        change.PropertyName = "Bipolar";
        change.OldValue = other.Bipolar;
        change.NewValue = Bipolar;
        changes.Add(change);
      }
      if (HardwareChannel != other.HardwareChannel)
      {
        AmplifierSetupChannelChange change = _GetAmplifierSetupChannelChange();
        change.PropertyName = "HardwareChannel";
        change.OldValue = other.HardwareChannel;
        change.NewValue = HardwareChannel;
        changes.Add(change);
      }
      // LabelName is compared case-sensitively here, so a case-only rename is reported even though
      // Equals treats the two as equal.
      if (LabelName != other.LabelName)
      {
        AmplifierSetupChannelChange change = _GetAmplifierSetupChannelChange();
        change.PropertyName = "LabelName";
        change.OldValue = other.LabelName;
        change.NewValue = LabelName;
        changes.Add(change);
      }
      if (InputReference != other.InputReference)
      {
        AmplifierSetupChannelChange change = _GetAmplifierSetupChannelChange();
        change.PropertyName = "InputReference";
        change.OldValue = other.InputReference;
        change.NewValue = InputReference;
        changes.Add(change);
      }
      // double.Epsilon is the smallest positive double, so any real difference in Offset or
      // Resolution counts as a change.
      if (Math.Abs(Offset - other.Offset) > double.Epsilon)
      {
        AmplifierSetupChannelChange change = _GetAmplifierSetupChannelChange();
        change.PropertyName = "Offset";
        change.OldValue = other.Offset;
        change.NewValue = Offset;
        changes.Add(change);
      }
      if (PhysicalDimension != other.PhysicalDimension)
      {
        AmplifierSetupChannelChange change = _GetAmplifierSetupChannelChange();
        change.PropertyName = "PhysicalDimension";
        change.OldValue = other.PhysicalDimension;
        change.NewValue = PhysicalDimension;
        changes.Add(change);
      }
      if (PreFilter != other.PreFilter)
      {
        AmplifierSetupChannelChange change = _GetAmplifierSetupChannelChange();
        change.PropertyName = "PreFilter";
        change.OldValue = other.PreFilter;
        change.NewValue = PreFilter;
        changes.Add(change);
      }
      if (Math.Abs(Resolution - other.Resolution) > double.Epsilon)
      {
        AmplifierSetupChannelChange change = _GetAmplifierSetupChannelChange();
        change.PropertyName = "Resolution";
        change.OldValue = other.Resolution;
        change.NewValue = Resolution;
        changes.Add(change);
      }
      // Sampling rates are compared as double values, not as SamplingRate objects.
      if ((double)SamplingRate != (double)other.SamplingRate)
      {
        changes.Add(new AmplifierSetupChannelFrequencyChange(_GetAmplifierSetupChannelChange())
        {
          PropertyName = "SamplingRate",
          OldValue = other.SamplingRate,
          NewValue = SamplingRate
        });
      }
      if (TransducerType != other.TransducerType)
      {
        AmplifierSetupChannelChange change = _GetAmplifierSetupChannelChange();
        change.PropertyName = "TransducerType";
        change.OldValue = other.TransducerType;
        change.NewValue = TransducerType;
        changes.Add(change);
      }
      return changes;
    }

    /// <summary>
    /// The sampling rate is truncated to an int and multiplied by 4 when intSupport is set and the
    /// DC filter is missing or not positive, and by 2 otherwise. For example, at 256, intSupport
    /// with no filter gives 1024, intSupport with a filter of 0.5 gives 512, and no intSupport
    /// gives 512.
    /// </summary>
    public int ChannelSizePerSecond(bool intSupport, double? dcfilter)
    {
      int samplingRate = (int)(double)SamplingRate;
      if (intSupport)
      {
        if (!dcfilter.HasValue)
        {
          return 4 * samplingRate;
        }
        if (dcfilter.Value > 0d)
        {
          return 2 * samplingRate;
        }
        return 4 * samplingRate;
      }
      return 2 * samplingRate;
    }

    /// <summary>
    /// Starts each change record from this channel's index and input type, and the caller then
    /// fills in the property and values.
    /// </summary>
    private AmplifierSetupChannelChange _GetAmplifierSetupChannelChange()
    {
      return new AmplifierSetupChannelChange
      {
        ChannelNumber = ChannelIndex,
        InputTypeId = AmplifierInput.Type.AmplifierInputTypeId
      };
    }
  }
}
