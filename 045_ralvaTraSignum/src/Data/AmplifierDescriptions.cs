using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Tools = Toolbox.Utils.Tools;

namespace ralvaTra.Signum.Data
{
  /// <summary>
  /// General descriptions of input types supported by Amplifiers defined in XML templates
  /// </summary>
  [DataContract]
  public class AmplifierInputType
  {
    #region Methods
    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return "AmplifierInputType: " + this.Name;
    }
    #endregion

    #region Properties
    /// <summary>
    /// _amplifierInputTypeId
    /// </summary>
    [DataMember]
    private Guid _amplifierInputTypeId;

    /// <summary>
    /// Unique id for amplifier input type - used in the eventline.xml also to describe fenveza types.
    /// </summary>
    public Guid AmplifierInputTypeId
    {
      get { return _amplifierInputTypeId; }
      set { _amplifierInputTypeId = value; }
    }

    /// <summary>
    /// _name
    /// </summary>
    [DataMember]
    private string _name;

    /// <summary>
    /// Input type name e.g. "Poly AcDc"
    /// </summary>
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    /// <summary>
    /// bipolar
    /// </summary>
    [DataMember]
    private bool bipolar;

    /// <summary>
    /// Bipolar flag - indicates inputs which are generated on a per-channel (i.e. bipolar) basis not just amplifier inputs (which show an amplifier reference to the input)
    /// </summary>
    public bool Bipolar
    {
      get { return bipolar; }
      set { bipolar = value; }
    }

    /// <summary>
    /// _acdcType
    /// </summary>
    [DataMember]
    private int _acdcType;

    /// <summary>
    /// Flags to say how this input type can be filtered (not necessary to match AmplifierHardwareFilterSetup class structure at this stage)
    /// </summary>
    public int AcdcType
    {
      get { return _acdcType; }
      set { _acdcType = value; }
    }

    /// <summary>
    /// _resolution
    /// </summary>
    [DataMember]
    private double _resolution;

    /// <summary>
    /// Tolerance of resolution (uV per bit) e.g. +/- 0.2
    /// </summary>
    public double Resolution
    {
      get { return _resolution; }
      set { _resolution = value; }
    }

    /// <summary>
    /// _samplingRate
    /// </summary>
    [DataMember]
    private SamplingRate _samplingRate;

    /// <summary>
    /// Gets or sets the base sampling rate.
    /// </summary>
    /// <value>
    /// The sampling rate.
    /// </value>
    public SamplingRate SamplingRate
    {
      get { return _samplingRate; }
      set { _samplingRate = value; }
    }

    /// <summary>
    /// _supportsImpedance
    /// </summary>
    [DataMember]
    private double _supportsImpedance;

    /// <summary>
    /// Whether this input type supports the use of impedance check (yes/no or YES+ (not done really))
    /// </summary>
    public double SupportsImpedance
    {
      get { return _supportsImpedance; }
      set {  _supportsImpedance = value; }
    }

    /// <summary>
    /// Gets or sets the type of the transducer.
    /// </summary>
    /// <value>
    /// The type of the transducer.
    /// </value>
    [DataMember]
    public string TransducerType { get; set; }

    /// <summary>
    /// Gets or sets the physical dimension.
    /// </summary>
    /// <value>
    /// The physical dimension.
    /// </value>
    [DataMember]
    public string PhysicalDimension { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is nonin.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is nonin; otherwise, <c>false</c>.
    /// </value>
    public bool IsNonin
    {
      // True only for the Xpod input type id; any other type id, including an unset one, gives
      // false.
      get { return AmplifierInputTypeId == AmplifierInputTypes.Xpod; }
    }

    #endregion

    #region Equals

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object is equal to the current object; otherwise, false.
    /// </returns>
    public override bool Equals(object obj)
    {
      var other = obj as AmplifierInputType;

      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      if (this.GetType() != other.GetType())
      {
        return false;
      }

      // Sampling rate, impedance support and the other unlisted fields are not compared, so types
      // differing only there are equal.
      if (this.AmplifierInputTypeId != other.AmplifierInputTypeId ||
          this.AcdcType != other.AcdcType ||
          this.Bipolar != other.Bipolar)
        return false;

      if ((!Tools.IsEqualHelper(this.Name, other.Name)) ||
          (!Tools.IsEqualHelper(this.PhysicalDimension, other.PhysicalDimension)) ||
          (!Tools.IsEqualHelper(this.Resolution, other.Resolution)) ||
          (!Tools.IsEqualHelper(this.TransducerType, other.TransducerType))
        )
        return false;
      return true;
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="object"/>.
    /// </returns>
    public override int GetHashCode()
    {
      // Hashes on the id only, which Equals always requires to match, so equal objects hash alike.
      return AmplifierInputTypeId.GetHashCode();
    }

    #endregion
  }

  /// <summary>
  /// A set of known amplifier input types
  /// </summary>
  public static class AmplifierInputTypes
  {
    /// <summary>
    /// The FENVEZA GUID
    /// </summary>
    public static readonly Guid FENVEZA = new Guid("0a7cf726-3783-44b6-881f-5527509472b8");

    /// <summary>
    /// The poly ac GUID
    /// </summary>
    public static readonly Guid PolyAc = new Guid("e99874b4-1961-4bea-984c-463485fbb489");

    /// <summary>
    /// The poly dc GUID
    /// </summary>
    public static readonly Guid PolyDc = new Guid("274a13eb-2e03-4c14-8da0-487b359ff640");

    /// <summary>
    /// The poly ac dc GUID
    /// </summary>
    public static readonly Guid PolyAcDc = new Guid("F16F2E70-6EBF-46E1-B70B-4DF9C13EA7DA");

    /// <summary>
    /// The aux GUID
    /// </summary>
    public static readonly Guid Aux = new Guid("af01e1a1-f202-4edc-8921-735dd83e570b");

    /// <summary>
    /// The xpod guid
    /// </summary>
    public static readonly Guid Xpod = new Guid("60cca910-060e-498e-95c0-5f60ac5be978");

    /// <summary>
    /// The philips v_ vs
    /// </summary>
    public static readonly Guid PhilipsV_VS = new Guid("882536FB-952A-45B3-80FB-FB59C0EA3F25");

    /// <summary>
    /// The giraffe vs
    /// </summary>
    public static readonly Guid GiraffeVS = new Guid("1A0C6135-6260-408C-954E-31ED48928872");

    /// <summary>
    /// The invos NIRS vs
    /// </summary>
    public static readonly Guid InvosNirsVS = new Guid("0EF48D2C-629F-4AC1-A9AD-335D726AA4FD");

    /// <summary>
    /// The fore sight NIRS vs
    /// </summary>
    public static readonly Guid ForeSightNirsVS = new Guid("A1A75221-7C12-45F6-88CF-D62ADC163957");

    /// <summary>
    /// The camino icp vs
    /// </summary>
    public static readonly Guid CaminoICP_VS = new Guid("43708E24-E4BE-4E42-A09A-0F40515D6C6F");

    /// <summary>
    /// The EGO s600 vs
    /// </summary>
    public static readonly Guid EGOS600_VS = new Guid("2021565F-A079-4141-84DA-7440FF6FF019");

    /// <summary>
    /// The event info
    /// </summary>
    public static readonly Guid EventInfo = new Guid("BC23DB55-1EDF-4797-BFA4-4897963A22CA");

    /// <summary>
    /// The sample counter
    /// </summary>
    public static readonly Guid SampleCounter = new Guid("6AD2BD25-EE5E-4859-BDA2-A9BAE103D768");

    /// <summary>
    /// The philips MDS
    /// </summary>
    public static readonly Guid Philips_MDS = new Guid("8EAE91DA-9287-4A34-8FBE-044815B5C6F2");

    /// <summary>
    /// The Artic Sun
    /// </summary>
    public static readonly Guid Artic_Sun = new Guid("45D53AD5-1223-48BF-A6FD-2EA753C6F507");

    /// <summary>
    /// The analog trigger
    /// </summary>
    public static readonly Guid AnalogTrigger = new Guid("67CBB019-813F-4C0B-BFE8-37D3DF63D0D8");

    /// <summary>
    /// The analog pulse rate
    /// </summary>
    public static readonly Guid AnalogPulseRate = new Guid("04BA8D07-34DB-48CB-B892-79864B2FE1BF");

    /// <summary>
    /// The analog bipolar
    /// </summary>
    public static readonly Guid AnalogBipolar = new Guid("27F73D3C-1B39-4A3F-94AB-2FE050B4E662");

    /// <summary>
    /// The analog sp o2
    /// </summary>
    public static readonly Guid AnalogSpO2 = new Guid("D7492890-B6A7-45DB-8AA5-A1100DEC45B7");

    /// <summary>
    /// The ECG combination Guid
    /// </summary>
    public static readonly Guid ECGCombination = new Guid("1AE88498-0EFD-47F6-9515-22777B10CD93");

    /// <summary>
    /// Determines whether [is vital signs input type] [the specified input type id].
    /// </summary>
    /// <param name="inputTypeId">The input type id.</param>
    /// <returns>
    /// 	<c>true</c> if [is vital signs input type] [the specified input type id]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsVitalSignsInputType(Guid inputTypeId)
    {
      // A fixed list; a new vital-signs id must be added here or it is treated as not vital signs.
      return inputTypeId == PhilipsV_VS ||
             inputTypeId == GiraffeVS ||
             inputTypeId == InvosNirsVS ||
             inputTypeId == ForeSightNirsVS ||
             inputTypeId == CaminoICP_VS ||
             inputTypeId == EGOS600_VS ||
             inputTypeId == Philips_MDS ||
             inputTypeId == Artic_Sun;
    }

    /// <summary>
    /// Determines whether [is analog input type] [the specified input type id].
    /// </summary>
    /// <param name="inputTypeId">The input type id.</param>
    /// <returns>
    /// 	<c>true</c> if [is analog input type] [the specified input type id]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsAnalogInputType(Guid inputTypeId)
    {
      // Exact id match only; the analog input types are not grouped by any other property.
      return inputTypeId == AnalogBipolar ||
             inputTypeId == AnalogTrigger ||
             inputTypeId == AnalogSpO2 ||
             inputTypeId == AnalogPulseRate;
    }

    /// <summary>
    /// Determines whether [is poly input type] [the specified input type id].
    /// </summary>
    /// <param name="inputTypeId">The input type id.</param>
    /// <returns>
    /// 	<c>true</c> if [is poly input type] [the specified input type id]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsPolyInputType(Guid inputTypeId)
    {
      // AC, DC and AC/DC variants all count as poly.
      return inputTypeId == PolyAc ||
             inputTypeId == PolyDc ||
             inputTypeId == PolyAcDc;
    }
  }

  /// <summary>
  /// Specific information about a single amplifier input
  /// </summary>
  [DataContract]
  public class AmplifierInput
  {
    #region Members
    /// <summary>
    /// _amplifierInputGuid
    /// </summary>
    [DataMember]
    private Guid? _amplifierInputGuid;

    /// <summary>
    /// Gets or sets the input GUID.
    /// </summary>
    /// <value>
    /// The amplifier input Guid.
    /// </value>
    /// <remarks>
    /// Used for linking a channel to a waveform has a GUID
    /// </remarks>
    public Guid AmplifierInputId
    {
      // An input with no stored Guid reads as Guid.Empty, so all such inputs share one id for
      // sorting, equality and hashing.
      get { return _amplifierInputGuid ?? Guid.Empty; }
      set { _amplifierInputGuid = value; }
    }

    /// <summary>
    /// _amplifierInputId
    /// </summary>
    [DataMember]
    private int _amplifierInputId;

    /// <summary>
    /// Unique id for the input (beware conversion issues if relying on casting/parsing to/from XML)
    /// </summary>
    [Obsolete("Don't use this, there are historical reasons for this ...")]
    public int AmplifierInputIntId
    {
      get { return _amplifierInputId; }
      set { _amplifierInputId = value; }
    }

    /// <summary>
    /// _amplifierInputIndex
    /// </summary>
    [DataMember]
    private int _amplifierInputIndex;

    /// <summary>
    /// XML index giving order that data comes from amplifier across all inputs
    /// </summary>
    /// <value>This is the index of the sensor (ECG: 1-4, FENVEZA: 1-32)</value>
    public int AmplifierInputIndex
    {
      get { return _amplifierInputIndex; }
      set { _amplifierInputIndex = value; }
    }

    /// <summary>
    /// _hardwareChannel
    /// </summary>
    [DataMember]
    private int? _hardwareChannel;

    /// <summary>
    /// 0 based hardware index channel value with knowledge of mapping for the channel
    /// </summary>
    /// <remarks>
    /// Used to get the calibration values and determine the correct pin on the device to apply impedance checks too
    /// </remarks>
    public int HardwareChannel
    {
      // A missing hardware channel reads as 0, which cannot be told apart from a real first
      // channel.
      get { return _hardwareChannel ?? 0; }
      set { _hardwareChannel = value; }
    }

    /// <summary>
    /// _labelName
    /// </summary>
    [DataMember]
    private string _labelName;

    /// <summary>
    /// Label shown on VSM
    /// </summary>
    public string LabelName
    {
      get { return _labelName; }
      set { _labelName = value; }
    }

    /// <summary>
    /// _xPos
    /// </summary>
    [DataMember]
    private int _xPos;

    /// <summary>
    /// X Position of inputs on amplfier i.e. Port 1
    /// </summary>
    public int XPos
    {
      get { return _xPos; }
      set { _xPos = value; }
    }
    
    /// <summary>
    /// _yPos
    /// </summary>
    [DataMember]
    private int _yPos;

    /// <summary>
    /// Y Position of inputs on amplfier i.e. Port 1
    /// </summary>
    public int YPos
    {
      get { return _yPos; }
      set { _yPos = value; }
    }

    /// <summary>
    /// _type
    /// </summary>
    [DataMember]
    private AmplifierInputType _type;

    /// <summary>
    /// Details and class type of input
    /// </summary>
    public AmplifierInputType Type
    {
      get { return _type; }
      set { _type = value; }
    }

    /// <summary>
    /// Gets or sets the name of the amplifier input. This value is used when storing recordings
    /// </summary>
    /// <value>
    /// The name of the ampl input.
    /// </value>
    [DataMember]
    public string AmplifierInputName { get; set; }

    /// <summary>
    /// Gets or sets the amplifier input order. This is used when re-loading 
    /// recordings to keep a consistent channel numbering across different devices
    /// </summary>
    /// <value>The amplifier input order.</value>
    [DataMember]
    public int AmplifierInputOrder { get; set; }

    /// <summary>
    /// Gets or sets the pre-filter for a channel
    /// </summary>
    [DataMember]
    public string PreFilter { get; set; }

    /// <summary>
    /// Gets or sets the type of the label. If not set, defaults to LabelName
    /// </summary>
    /// <value>
    /// The type of the label.
    /// </value>
    [DataMember]
    public string LabelType { get; set; }

    /// <summary>
    /// Gets or sets the device specific connection reference, optional (!), so we can store a string, if we have to ...
    /// </summary>
    /// <value>
    /// The input reference.
    /// </value>
    [DataMember]
    public string InputReference { get; set; }

    /// <summary>
    /// _useCommonSamplingRate
    /// </summary>
    [DataMember]
    private bool? _useCommonSamplingRate;

    /// <summary>
    /// Optionally force an input to (assume) use the common sampling rate of the amplifier instead of the default input rate
    /// </summary>
    /// <remarks>
    /// Used for Noin XPOD Waveform input - we need to use the common sample rate instead of the reported NoninInputType base sample rate (60Hz=wrong)
    /// </remarks>
    public bool UseCommonSamplingRate
    {
      // A missing value reads as false, so inputs default to their type's own sampling rate.
      get { return _useCommonSamplingRate ?? false; }
      set { _useCommonSamplingRate = value; }
    }
    #endregion                
    
    #region Methods
    /// <summary>
    /// Gets the channel description.
    /// </summary>
    /// <param name="AmplifierId">The amplifier id.</param>
    /// <param name="dcFilterValue">The dc filter value.</param>
    /// <returns></returns>
    // ReSharper disable once InconsistentNaming
    public ChannelDescription GetChannelDescription(Guid AmplifierId, double dcFilterValue)
    {
      // Type must not be null, or this throws. Resolution and offset come from the
      // amplifier-specific calibration for this type, hardware channel and DC filter value.
      var returnObject = new ChannelDescription
      {
        AmplifierInput = this,
        AmplifierInputId = this.AmplifierInputId,
        Bipolar = this.Type.Bipolar,
        ChannelIndex = (short)this.AmplifierInputIndex,
        HardwareChannel = this.HardwareChannel,
        InputReference = this.InputReference,
        PhysicalDimension = this.Type.PhysicalDimension,
        PreFilter = PreFilter,
        Resolution = AmplifierBase.GetResolution(AmplifierId, this.Type.AmplifierInputTypeId, this.HardwareChannel, dcFilterValue),
        Offset = AmplifierBase.GetOffset(AmplifierId, this.Type.AmplifierInputTypeId, this.HardwareChannel, dcFilterValue, 0.0d),
        SamplingRate = this.Type.SamplingRate,
        TransducerType = this.Type.TransducerType
      };
      return returnObject;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return "AmplifierInput: " + this.AmplifierInputName;
    }

    #endregion

    #region Equals

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object is equal to the current object; otherwise, false.
    /// </returns>
    public override bool Equals(object obj)
    {
      var other = obj as AmplifierInput;

      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      if (this.GetType() != other.GetType())
      {
        return false;
      }

      // Label, position, order and filter fields are not compared; two inputs differing only there
      // are equal.
      if (this.AmplifierInputId != other.AmplifierInputId ||
          this.AmplifierInputIndex != other.AmplifierInputIndex ||
          this.HardwareChannel != other.HardwareChannel)
        return false;

      if ((!Tools.IsEqualHelper(this.AmplifierInputName, other.AmplifierInputName)) ||
          (!Tools.IsEqualHelper(this.Type, other.Type))
        )
        return false;
      return true;
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="object"/>.
    /// </returns>
    public override int GetHashCode()
    {
      return this.AmplifierInputId.GetHashCode();
    }

    #endregion
  }
}
