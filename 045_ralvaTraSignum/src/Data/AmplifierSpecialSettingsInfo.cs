/*
 * Carries one free-form settings string as a serializable patient info record. It reports a fixed
 * info type from InfoTypes and a constant unique id.
 */
using System;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
  [System.Runtime.Serialization.DataContract]
  public class AmplifierSpecialSettingsInfo : ralvaTra.Patient.Extensions.IInfoBase
  {
    /// <summary>
    /// Only this property is a DataMember. InfoType and UniqueId are computed and are not written
    /// by the data contract serializer.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string SettingsString { get; set; }

    public Guid InfoType
    {
      get
      {
        return InfoTypes.AmplifierSpecialSettingsInfo;
      }
    }

    public string UniqueId
    {
      get
      {
        return "50F3A6A2-7501-4C97-9957-2C43D9C34CCA";
      }
    }

    public AmplifierSpecialSettingsInfo()
    {
    }
  }
}
