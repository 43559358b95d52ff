/*
 * Decides whether two channel descriptions record the same way. It compares on state, bipolar,
 * hardware channel, input reference, label, offset, dimension, pre-filter, resolution, sampling
 * rate and transducer type, but not ids, ChannelIndex, data source or amplifier input. The label
 * is compared ignoring case, and doubles are compared within double.Epsilon. GetHashCode combines
 * the same fields.
 */
using System;
using System.Collections.Generic;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
  public class RecordingEquivalentChannelDescriptionsComparer : IEqualityComparer<ChannelDescription>
  {
    public bool Equals(ChannelDescription x, ChannelDescription y)
    {
      return x.On == y.On
        && x.Bipolar == y.Bipolar
        && x.HardwareChannel == y.HardwareChannel
        && x.InputReference == y.InputReference
        && Tools.IsEqualOrdinalIgnoreCaseHelper(x.LabelName, y.LabelName)
        && Math.Abs(x.Offset - y.Offset) < double.Epsilon
        && x.PhysicalDimension == y.PhysicalDimension
        && x.PreFilter == y.PreFilter
        && Math.Abs(x.Resolution - y.Resolution) < double.Epsilon
        && (double)x.SamplingRate == (double)y.SamplingRate
        && x.TransducerType == y.TransducerType;
    }

    public int GetHashCode(ChannelDescription obj)
    {
      unchecked
      {
        // Each step multiplies by 397 and XORs in the next field. unchecked lets the
        // multiplication wrap around instead of throwing on overflow. Null strings contribute 0.
        int hashCode = obj.On.GetHashCode();
        hashCode = (hashCode * 397) ^ obj.Bipolar.GetHashCode();
        hashCode = (hashCode * 397) ^ obj.HardwareChannel.GetHashCode();
        hashCode = (hashCode * 397) ^ (obj.InputReference != null ? obj.InputReference.GetHashCode() : 0);
        // LabelName is hashed ignoring case, as Equals compares it ignoring case, so
        // labels that differ only in case hash the same.
        hashCode = (hashCode * 397) ^ (obj.LabelName != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(obj.LabelName) : 0);
        hashCode = (hashCode * 397) ^ obj.Offset.GetHashCode();
        hashCode = (hashCode * 397) ^ (obj.PhysicalDimension != null ? obj.PhysicalDimension.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (obj.PreFilter != null ? obj.PreFilter.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ obj.Resolution.GetHashCode();
        hashCode = (hashCode * 397) ^ obj.SamplingRate.GetHashCode();
        hashCode = (hashCode * 397) ^ (obj.TransducerType != null ? obj.TransducerType.GetHashCode() : 0);
        return hashCode;
      }
    }
  }
}
