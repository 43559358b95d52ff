using System;
using System.Xml.Serialization;
using Tools = Toolbox.Utils.Tools;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
  /// <summary>
  /// Contains descriptions of an amplifier as defined by the XML template files
  /// </summary>
  [DataContract]
  public class AmplifierDescription : SignumDataBase, ISettingsInfo, INamedInfo, ralvaTra.Patient.Data.ISyncable, ICloneable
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
      return "AmplifierDescription: " + this.Name;
    }
    #endregion

    #region Properties
    /// <summary>
    /// _amplifierDescriptionId
    /// </summary>
    [DataMember]
    private Guid _amplifierDescriptionId;

    /// <summary>
    /// Unique ID of the amplifier corresponding to AMPLIFIER_DESCRIPTION_ID in AMPLIFIER_SETUPS table
    /// </summary>
    public Guid AmplifierDescriptionId
    {
      get { return _amplifierDescriptionId; }
      set { _amplifierDescriptionId = value; }
    }

    /// <summary>
    /// _amplifierNode
    /// </summary>
    [DataMember]
    private string _amplifierNode;

    /// <summary>
    /// XmlNode associated with the amplifier (i.e. LifeScopeNode) should match amplifier root node
    /// </summary>
    public string AmplifierNode
    {
      get { return _amplifierNode; }
      set { _amplifierNode = value; }
    }

    /// <summary>
    /// _amplifierAssemblyName
    /// </summary>
    [DataMember]
    private string _amplifierAssemblyName;

    /// <summary>
    /// Need a string class name e.g. AmplifierLifeScope  
    /// Class within dll used to connect to the asmplifier - LifeScope.connect() for example
    /// </summary>
    public string AmplifierAssemblyName
    {
      get { return _amplifierAssemblyName; }
      set { _amplifierAssemblyName = value; }
    }

    /// <summary>
    /// _amplifierSetupViewClassName
    /// </summary>
    [DataMember]
    private string _amplifierSetupViewClassName;

    /// <summary>
    /// The Type (object) of the View class associated with the amplifier setup (i.e. typeof(LifeScopeView) 
    /// </summary>
    public string AmplifierSetupViewClassName
    {
      get { return _amplifierSetupViewClassName; }
      set { _amplifierSetupViewClassName = value; }
    }

    /// <summary>
    /// Gets or sets the external assembly.
    /// </summary>
    /// <value>
    /// The external assembly.
    /// </value>
    [DataMember]
    public string ExternalAssembly { get; set; }

    /// <summary>
    /// Gets or sets the name of the external connection.
    /// </summary>
    /// <value>
    /// The name of the external connection.
    /// </value>
    [DataMember]
    public string ExternalConnectionName { get; set; }

    /// <summary>
    /// Gets or sets the name of the external catchup connection.
    /// </summary>
    /// <value>
    /// The name of the external catchup connection.
    /// </value>
    [DataMember]
    public string ExternalCatchupConnectionName { get; set; }

    /// <summary>
    /// _name
    /// </summary>
    [DataMember]
    private string _name;

    /// <summary>
    /// Common amplifier name "LifeScope")
    /// </summary>
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    /// <summary>
    /// _commonSamplingRate
    /// </summary>
    [DataMember]
    private int _commonSamplingRate;

    /// <summary>
    /// Main sampling frequency for analog inputs (i.e. FENVEZA)
    /// </summary>
    public int CommonSamplingRate
    {
      get { return _commonSamplingRate; }
      set { _commonSamplingRate = value; }
    }

    /// <summary>
    /// _calibrationLevel
    /// </summary>
    [DataMember]
    private int _calibrationLevel;

    /// <summary>
    /// Gets or sets the amplifier calibration level (ordinal)
    /// </summary>
    /// <value>
    /// The amplifier calibration level.
    /// </value>
    public int CalibrationLevel
    {
      get { return _calibrationLevel; }
      set { _calibrationLevel = value; }
    }

    /// <summary>
    /// _calibrationPeriod
    /// </summary>
    [DataMember]
    private int _calibrationPeriod;

    /// <summary>
    /// Gets or sets the required calibration period (calibration check must be done)
    /// </summary>
    /// <value>
    /// The calibration period (hours). 
    /// </value>
    public int CalibrationPeriod
    {
      get { return _calibrationPeriod; }
      set { _calibrationPeriod = value; }
    }

    /// <summary>
    /// _amplifierInputs
    /// </summary>
    [DataMember]
    private AmplifierInput[] _amplifierInputs = null;

    /// <summary>
    /// Inputs contained on the amplifier
    /// </summary>
    public AmplifierInput[] AmplifierInputs
    {
      get { return _amplifierInputs; }
      set { _amplifierInputs = value; }
    }

    /// <summary>
    /// _supportedRecordingModes
    /// </summary>
    [DataMember]
    private RecordingModes _supportedRecordingModes;

    /// <summary>
    /// "Sleep", "Wake", "Sleep+Wake" or "Sleep+Wake+Video" single flag or combination supported by this Amplifier
    /// </summary>
    public RecordingModes SupportedRecordingModes
    {
      get { return _supportedRecordingModes; }
      set { _supportedRecordingModes = value; }
    }

    /// <summary>
    /// _amplifierOptions
    /// </summary>
    [DataMember]
    private int _amplifierOptions;

    /// <summary>
    /// Bitwise flags giving _additional_ features of amplifier (use bitwise AND comparisons if statements later):
    ///   Not quite hardware - mostly what the GUI needs to know to offer features to users e.g. impedance checks, preview etc.
    /// </summary>
    /// <example>
    ///   0x0001 = Impedance STATIC only and not Continuous Impedance
    ///   0x0002 = AmplifierSetup/Preview states handling - hence skip requesting "Calibrate" commands from User
    /// </example>
    public int AmplifierOptions
    {
      get { return _amplifierOptions; }
      set { _amplifierOptions = value; }
    }

    /// <summary>
    /// _lastUpdated
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    private DateTime? _lastUpdated = null;

    /// <summary>
    /// Gets the DateTime the description was last updated, comes from either xml file or cloud 
    /// </summary>
    public DateTime? LastUpdated
    {
      get { return _lastUpdated; }
      set { _lastUpdated = value; }
    }
    
    /// <summary>
    /// Gets a value indicating whether [continuous impedance support].
    /// </summary>
    /// <value><c>true</c> if [continuous impedance support]; otherwise, <c>false</c>.</value>
    public bool ContinuousImpedanceSupport
    {
      get
      {
        // The stored int is cast to the flags enum; bits with no enum member are kept and simply
        // ignored by HasFlag.
        var options = (AmplifierOptions)this.AmplifierOptions;
        return options.HasFlag(ralvaTra.Signum.Data.AmplifierOptions.ContiunuousImpedanceSupport);
      }
    }

    #endregion

    #region ISettingsInfo

    /// <summary>
    /// Gets the XML info element (generic message key).
    /// </summary>
    /// <value>
    /// The XML info element.
    /// </value>
    public Guid InfoType
    {
      get { return InfoTypes.AmplifierDescription; }
    }

    /// <summary> 
    /// Gets a unique, human readeble id for the amplifier description
    /// </summary>    
    public string UniqueId
    {
      // The id in default "D" format; an id never set gives the all-zero Guid text, which every
      // unset description shares.
      get { return _amplifierDescriptionId.ToString(); }
    }

    #endregion

    #region ISyncable
    /// <summary>
    /// Gets or sets the unique identifier.
    /// </summary>
    /// <value>The unique identifier.</value>
    /// <remarks>For .NET Serialization this is provided by <see cref="ISettingsInfo.UniqueId" /></remarks>
    Guid ISyncable.UniqueId
    {
      get { return _amplifierDescriptionId; }
      // The sync id is read-only here; the id can only be changed through AmplifierDescriptionId.
      set { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Sets up any parts of the object needed before setting read-only
    /// </summary>
    /// <remarks>
    /// e.g. wrapping a view or data connection object 
    /// </remarks>
    public void PreApply()
    {
    }
    #endregion

    #region IEquality

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object is equal to the current object; otherwise, false.
    /// </returns>
    public override bool Equals(object obj)
    {
      var other = obj as AmplifierDescription;

      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      // Requires the exact same runtime type, so a subclass instance is never equal to a base
      // instance with the same data.
      if (this.GetType() != other.GetType())
      {
        return false;
      }

      // Calibration level and period are not compared, so descriptions differing only in
      // calibration are equal.
      if (this.AmplifierDescriptionId != other.AmplifierDescriptionId ||
          this.CommonSamplingRate != other.CommonSamplingRate ||
          this.SupportedRecordingModes != other.SupportedRecordingModes ||
          this.AmplifierOptions != other.AmplifierOptions ||
          this.LastUpdated != other.LastUpdated)
      {
        return false;
      }

      // The cheap value fields are checked first so the sort of the inputs below is only paid when
      // everything else matches.
      if (!Tools.IsEqualHelper(this.Name, other.Name) ||
          !Tools.IsEqualHelper(this.AmplifierAssemblyName, other.AmplifierAssemblyName) ||
          !Tools.IsEqualHelper(this.AmplifierNode, other.AmplifierNode) ||
          !Tools.IsEqualHelper(this.AmplifierSetupViewClassName, other.AmplifierSetupViewClassName) ||
          !Tools.IsEqualHelper(this.ExternalAssembly, other.ExternalAssembly) ||
          !Tools.IsEqualHelper(this.ExternalConnectionName, other.ExternalConnectionName) ||
          !Tools.IsEqualHelper(this.ExternalCatchupConnectionName, other.ExternalCatchupConnectionName))
      {
        return false;
      }

      // Inputs are sorted by id before comparing, so the same inputs in a different array order
      // still count as equal.
      var thisList = this.AmplifierInputs == null ? null : this.AmplifierInputs.OrderBy(ai => ai.AmplifierInputId).ToList();
      var otherList = other.AmplifierInputs == null ? null : other.AmplifierInputs.OrderBy(ai => ai.AmplifierInputId).ToList();

      // A null array and an empty array are two different lists here, unless IsEqualHelper treats
      // them alike.
      if (!Tools.IsEqualHelper(thisList, otherList))
      {
        return false;
      }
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
      // ReSharper disable once BaseObjectGetHashCodeCallInGetHashCode
      return this.AmplifierDescriptionId.GetHashCode();
    }

    #endregion
  }
}
