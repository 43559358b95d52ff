/*
 * Presents a ConnectedAmplifierInfo for display by turning its raw fields into view-ready values,
 * each read through ConnectedAmpInfo. Assigning a different info object raises change
 * notifications for every property, so bound views refresh together. The isAcquire flag, fixed at
 * construction, decides whether a missing firmware version or name shows as "N/A" or stays null.
 */
#region Using Directives

using ralvaTra.Localization;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

#endregion Using Directives

namespace ralvaTra.Signum.ViewModels
{
    public class ConnectedAmplifierInfoViewModel : NotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// When false, a null firmware version or name is shown as "N/A" and a null connection type
        /// as Unknown.
        /// </summary>
        private bool _isAcquire;

        private ConnectedAmplifierInfo _connectedAmplifierInfo;

        #endregion Private Fields

        #region Ctor

        public ConnectedAmplifierInfoViewModel(bool isAcquire)
        {
            _isAcquire = isAcquire;
        }

        #endregion Ctor

        public ConnectedAmplifierInfo ConnectedAmpInfo
        {
            get { return _connectedAmplifierInfo; }
            set
            {
                // Assigning a value that compares equal to the current one raises no
                // notifications.
                if (_connectedAmplifierInfo != value)
                {
                    _connectedAmplifierInfo = value;
                    _SendPropertyChangedForAll();
                }
            }
        }

        /// <summary>
        /// Every public property derives from ConnectedAmpInfo, so each one must be re-announced
        /// when it changes; a property added later needs an entry here or bound views keep showing
        /// the old value.
        /// </summary>
        private void _SendPropertyChangedForAll()
        {
            _SendPropertyChanged(nameof(ConnectedAmpInfo));
            _SendPropertyChanged(nameof(FirmwareVersion));
            _SendPropertyChanged(nameof(Name));
            _SendPropertyChanged(nameof(Id));
            _SendPropertyChanged(nameof(LocId));
            _SendPropertyChanged(nameof(ConnectionType));
            _SendPropertyChanged(nameof(PCUType));
            _SendPropertyChanged(nameof(ModuleSerialNo));
            _SendPropertyChanged(nameof(VersionsFPGAs));
            _SendPropertyChanged(nameof(SerialNo));
            _SendPropertyChanged(nameof(SerialNumberHeaderString));
        }

        public string FirmwareVersion 
        {
            get 
            {
                // A six-character version is split into dotted pairs, e.g. "010203" becomes
                // "01.02.03".
                if (ConnectedAmpInfo?.FirmwareVersion?.Length == 6)
                {
                    return ConnectedAmpInfo.FirmwareVersion.Substring(0, 2) + "." + ConnectedAmpInfo.FirmwareVersion.Substring(2, 2) + "." + ConnectedAmpInfo.FirmwareVersion.Substring(4, 2);
                }
                else if (!_isAcquire && ConnectedAmpInfo?.FirmwareVersion == null)
                {
                    return "N/A";
                }
                else
                {
                    // Any other length, or null while isAcquire is true, is passed through
                    // unchanged.
                    return ConnectedAmpInfo?.FirmwareVersion;
                }
            }
        }

        public string SerialNo 
        { 
            get => ConnectedAmpInfo?.SerialNo;
        }

        public string SerialNumberHeaderString
        {
            get
            {
                // A present module serial number selects the alternate header text.
                return ModuleSerialNo != null ? Strings.ConnAmpInfoMsgBoxSerialNumberStratusString : Strings.ConnAmpInfoMsgBoxSerialNumberString;
            }
        }

        public string Name 
        { 
            get 
            {
                if (!_isAcquire && ConnectedAmpInfo?.Name == null)
                {
                    return "N/A";
                }
                else
                {
                    // The substring "NewAmp 1" is shown as "R40" wherever it appears in the name.
                    return ConnectedAmpInfo?.Name?.Replace("NewAmp 1", "R40");
                }
            } 
        }

        public int? Id
        {
            get { return ConnectedAmpInfo?.Id; }
        }

        public int? LocId
        {
            get { return ConnectedAmpInfo?.LocId; }
        }
        
        public AmplifierConnectionType ConnectionType 
        {
            get 
            {
                if (!_isAcquire && ConnectedAmpInfo?.ConnectionType == null)
                {
                    return AmplifierConnectionType.Unknown;
                }
                else
                {
                    // A null info object or connection type also falls back to Unknown here, so
                    // both branches give Unknown for missing data.
                    return ConnectedAmpInfo?.ConnectionType ?? AmplifierConnectionType.Unknown;
                }
            }
        }

        public string PCUType
        {
            get
            {
                // A PCUType of "None" in any letter case is treated like a missing one and yields
                // null.
                return ConnectedAmpInfo?.PCUType == null || ConnectedAmpInfo.PCUType.Equals("None", System.StringComparison.InvariantCultureIgnoreCase) ? null : ConnectedAmpInfo.PCUType;
            }
        }

        public string ModuleSerialNo
        {
            get { return ConnectedAmpInfo?.ModuleSerialNo; }
        }

        public string VersionsFPGAs
        {
            get { return ConnectedAmpInfo?.VersionsFPGAs; }
        }
    }
}
