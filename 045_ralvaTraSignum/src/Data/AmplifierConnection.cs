using System;
using System.IO;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;
using Toolbox.Utils;
using Tools = Toolbox.Utils.Tools;

namespace ralvaTra.Signum.Data
{
  /// <summary>
  /// Amplifier connection.
  /// </summary>
  [DataContract]
  public class AmplifierConnection : NotifyPropertyChanged, IInfoBase
  {
    #region Members

    /// <summary>
    /// The _logger
    /// </summary>
    private static ILog _logger = LogManager.GetLogger(typeof(AmplifierConnection));

    /// <summary>
    /// The file lock
    /// </summary>
    private static object _filelock = new object();

    #endregion // Members

    #region Properties 

    /// <summary>
    /// Gets or sets the amplifier identifier.
    /// </summary>
    /// <value>
    /// The amplifier identifier.
    /// </value>
    [DataMember]
    public Guid AmplifierId { get; set; }

    /// <summary>
    /// Gets or sets the name of the amplifier. Only used by Stratus as broadcast gives access to name
    /// </summary>
    /// <value>
    /// The name of the amplifier.
    /// </value>
    [DataMember]
    public string AmplifierName { get; set; }

    /// <summary>
    /// Gets or sets the type of the connection.
    /// </summary>
    /// <value>
    /// The type of the connection.
    /// </value>
    [DataMember]
    public AmplifierConnectionType ConnectionType { get; set; }

    /// <summary>
    /// Gets or sets the amplifier setup identifier.
    /// </summary>
    /// <value>
    /// The amplifier setup identifier.
    /// </value>
    [DataMember]
    public Guid AmplifierSetupId { get; set; }

    /// <summary>
    /// Gets or sets the address of the amplifier to connect to.
    /// </summary>
    /// <value>
    /// The address.
    /// </value>
    [DataMember]
    public string Address { get; set; }

    /// <summary>
    /// Gets or sets the second address to connect to. Only used for Stratus
    /// Interpretation: Wifi - wired - USB
    /// Stratus - the configured ip Address (Wifi)
    /// </summary>
    [DataMember]
    public string Address1 { get; set; }

    /// <summary>
    /// Gets or sets the third address to connect to.
    /// Stratus - the wired ip address
    /// </summary>
    [DataMember]
    public string Address2 { get; set; }

    /// <summary>
    /// Gets or sets the fourth address to connect to.
    /// Stratus - the USB ip address
    /// </summary>
    [DataMember]
    public string Address3 { get; set; }

    /// <summary>
    /// Gets or sets the user ID.
    /// </summary>
    /// <value>
    /// The user ID.
    /// </value>
    [DataMember]
    public string UserId { get; set; }

    /// <summary>
    /// Gets or sets the password
    /// </summary>
    /// <value>
    /// The password.
    /// </value>
    [DataMember]
    public string Password { get; set; }

    /// <summary>
    /// Gets or sets the serial number of the amplifier
    /// </summary>
    /// <value>
    /// The serial number.
    /// </value>
    [DataMember]
    public string SerialNumber { get; set; }

    /// <summary>
    /// Gets or sets the amplifier host ID. 
    /// Used for amplifiers that are part of a system like STRATUS
    /// </summary>
    /// <value>
    /// The host identifier.
    /// </value>
    [DataMember]
    public Guid? HostId { get; set; }

    /// <summary>
    /// Gets or sets the name of the host.
    /// </summary>
    /// <value>
    /// The name of the host.
    /// </value>
    [DataMember]
    public string HostName { get; set; }

    #endregion // Properties 

    #region Methods 

    /// <summary>
    /// Gets the path of the file the connection of the specified amplifier is stored in.
    /// </summary>
    /// <param name="amplifierId">The amplifier id.</param>
    /// <returns></returns>
    private static string _GetStorePath(Guid amplifierId)
    {
      // One file per amplifier, named by the amplifier id's default "D" format, so two connections
      // with the same id always share a file and the last save wins.
      return Path.Combine(CommonPaths.LocalAppData, amplifierId.ToString());
    }

    /// <summary>
    /// Loads the specified amplifier id.
    /// </summary>
    /// <param name="amplifierId">The amplifier id.</param>
    /// <returns></returns>
    public static AmplifierConnection Load(Guid amplifierId)
    {
      // Any read or deserialize failure is logged and swallowed, so a caller cannot tell a corrupt
      // file from a missing one: both yield null.
      try
      {
        // The lock is static and shared with Save, so within one process a load never reads a file
        // that Save is halfway through writing.
        lock (_filelock)
        {
          var fn = _GetStorePath(amplifierId);
          // No file means this amplifier has never been saved; null is returned rather than a
          // default connection.
          if (File.Exists(fn))
          {
            // The whole object, including UserId and Password, comes back exactly as it was
            // serialized.
            return Tools.DataContractDeserialize<AmplifierConnection>(File.ReadAllBytes(fn));
          }
        }
      }
      catch (Exception e)
      {
        _logger.Error("Loading amplifier connecton status file error ", e);
      }
      return null;
    }

    /// <summary>
    /// Saves this connection to its store file.
    /// </summary>
    public void Save()
    {
      // Write failures are logged and swallowed; the caller gets no signal that the connection was
      // not stored.
      try
      {
        lock (_filelock)
        {
          // Serializing inside the lock keeps the bytes and the write consistent with one another
          // when two threads save the same instance.
          var bytes = Tools.DataContractSerialize<AmplifierConnection>(this);
          // WriteAllBytes replaces the whole file, so fields removed from the object are gone from
          // storage after the next save.
          File.WriteAllBytes(_GetStorePath(this.AmplifierId), bytes);
        }
      }
      catch (Exception e)
      {
        _logger.Error("Loading amplifier connecton status file error ", e);
      }
    }

    /// <summary>
    /// Determines whether [is any address changed] [the specified other].
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns></returns>
    public bool IsAnyAddressChanged(AmplifierConnection other)
    {
      var output = false;
      // Ordinal string comparison; null and empty count as different addresses, so a null-to-empty
      // change reports true.
      output |= (this.Address != other.Address);
      output |= (this.Address1 != other.Address1);
      output |= (this.Address2 != other.Address2);
      output |= (this.Address3 != other.Address3);
      return output;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return "AmplifierId: " + this.AmplifierId.ToString() + ", AmplifierName: '" + this.AmplifierName + "', ConnectionType: " + this.ConnectionType.ToString() + ", Address: " +
             this.Address + ", Address1: " + this.Address1 + ", Address2: " + this.Address2 + ", Address3: " + this.Address3 +
             ", UserId: " + this.UserId + ", SerialNumber: " + this.SerialNumber + ", HostId: " + this.HostId.ToString() + ", HostName: " + this.HostName;
    }

    /// <summary>
    /// Equals...
    /// </summary>
    /// <param name="obj">The obj.</param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
      var other = obj as AmplifierConnection;
      if (other == null) return false;

      // Only the other object's id is tested, so the Stratus branch is chosen by the argument, not
      // by this instance.
      if (AmplifierConstants.IsStratusAmplifier(other.AmplifierId))
      {
        // Stratus connections also compare the three extra addresses, serial number and host,
        // because those come from the device broadcast and can change while the id stays the same.
        return
          other.AmplifierId == this.AmplifierId &&
          other.Address == this.Address &&
          other.Address1 == this.Address1 &&
          other.Address2 == this.Address2 &&
          other.Address3 == this.Address3 &&
          other.SerialNumber == this.SerialNumber &&
          other.HostId == this.HostId &&
          other.HostName == this.HostName &&
          other.AmplifierSetupId == this.AmplifierSetupId &&
          other.ConnectionType == this.ConnectionType;
      }


      // Non-Stratus connections ignore name, secondary addresses, credentials, serial and host;
      // two such objects differing only there are equal.
      return other.AmplifierId == this.AmplifierId &&
        other.Address == this.Address &&
        other.AmplifierSetupId == this.AmplifierSetupId &&
        other.ConnectionType == this.ConnectionType;
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object"/>.
    /// </returns>
    public override int GetHashCode()
    {
      // Hashing on the id alone stays consistent with both Equals branches, since every branch
      // requires equal ids.
      return AmplifierId.GetHashCode();
    }
    #endregion // Methods 

    #region IInfoBase

    /// <summary>
    /// Gets the XML info element (generic message key).
    /// </summary>
    /// <value>
    /// The XML info element.
    /// </value>
    public Guid InfoType
    {
      get { return InfoTypes.AmplifierConnectionInfo; }
    }

    /// <summary>
    /// Gets the unique id for equals
    /// </summary>
    /// <value>
    /// The unique identifier.
    /// </value>
    public string UniqueId
    {
      // Every connection returns the same value, so anything keyed on UniqueId sees all
      // connections as one entry.
      get { return InfoTypes.AmplifierConnectionInfo.ToString(); }
    }

    #endregion
  }

  /// <summary>
  /// Amplifier status update
  /// </summary>
  [DataContract]
  public class AmplifierConnectionUpdate : IInfoBase
  {
    public Guid InfoType
    {
      get { return InfoTypes.AmplifierConnectionUpdate; }
    }

    public string UniqueId
    {
      // Empty for every update, so updates are never told apart by UniqueId.
      get { return ""; }
    }

    /// <summary>
    /// Gets or sets the name of the amplifier.
    /// </summary>
    /// <value>
    /// The name of the amplifier.
    /// </value>
    [DataMember]
    public string AmplifierName { get; set; }

    /// <summary>
    /// Gets or sets the serial number of the amplifier
    /// </summary>
    /// <value>
    /// The serial number.
    /// </value>
    [DataMember]
    public string SerialNumber { get; set; }

    /// <summary>
    /// Gets or sets the firmware version.
    /// </summary>
    /// <value>
    /// The firmware version.
    /// </value>
    [DataMember]
    public string FirmwareVersion { get; set; }

    /// <summary>
    /// Gets or sets the wifi SSID.
    /// </summary>
    /// <value>
    /// The wifi SSID.
    /// </value>
    [DataMember]
    public string WifiSSID { get; set; }

    /// <summary>
    /// Gets or sets the WiFi IPV4address.
    /// </summary>
    /// <value>
    /// The WiFi IPV4address.
    /// </value>
    [DataMember]
    public string WiFiIPV4address { get; set; }

    /// <summary>
    /// Gets or sets the WiFi MAC address
    /// </summary>
    /// <value>
    /// The WiFi MAC address.
    /// </value>
    [DataMember]
    public string WiFiMACaddress { get; set; }

    /// <summary>
    /// Gets or sets the Eth0 IPV4address.
    /// </summary>
    /// <value>
    /// The eth0 IPV4address.
    /// </value>
    [DataMember]
    public string Eth0IPV4address { get; set; }

    /// <summary>
    /// Gets or sets the Eth0 MAC address.
    /// </summary>
    /// <value>
    /// The eth0 MAC address.
    /// </value>
    [DataMember]
    public string Eth0MACaddress { get; set; }

    /// <summary>
    /// Gets or sets the Eth1 IPV4address.
    /// </summary>
    /// <value>
    /// The eth1 IPV4address.
    /// </value>
    [DataMember]
    public string Eth1IPV4address { get; set; }

    /// <summary>
    /// Gets or sets the Eth1 MAC address.
    /// </summary>
    /// <value>
    /// The eth1 MAC address.
    /// </value>
    [DataMember]
    public string Eth1MACaddress { get; set; }

    /// <summary>
    /// Gets or sets the USB IPV4address.
    /// </summary>
    /// <value>
    /// The USB IPV4address.
    /// </value>
    [DataMember]
    public string USB_IPV4address { get; set; }

    /// <summary>
    /// Gets or sets the USB MAC address.
    /// </summary>
    /// <value>
    /// The USB MAC address.
    /// </value>
    [DataMember]
    public string USB_MACaddress { get; set; }

    /// <summary>
    /// Gets or sets the wifi signal strength.
    /// </summary>
    /// <value>
    /// The wifi signal strength.
    /// </value>
    [DataMember]
    public string WifiSignalStrength { get; set; }

    /// <summary>
    /// Gets or sets the module serial.
    /// </summary>
    /// <value>
    /// The module serial.
    /// </value>
    [DataMember]
    public string ModuleSerial { get; set; }

    #region Methods 

    /// <summary>
    /// Determines whether [is any i paddress changed] [the specified conn].
    /// </summary>
    /// <param name="conn">The conn.</param>
    /// <returns></returns>
    public bool IsAnyIPaddressChanged(AmplifierConnection conn)
    {
      var output = false;
      // Maps device interfaces onto the connection slots in a fixed order: WiFi to Address, Eth0
      // to Address1, Eth1 to Address2, USB to Address3. Reordering either side breaks change
      // detection.
      output |= this.WiFiIPV4address != conn.Address;
      output |= this.Eth0IPV4address != conn.Address1;
      output |= this.Eth1IPV4address != conn.Address2;
      output |= this.USB_IPV4address != conn.Address3;
      return output;
    }

    #endregion // Methods 
  }
}
