/*
 * Holds a user's signal display settings with change tracking: sensitivity unit, paper speed unit,
 * default paging speed, notch filter frequency and timeline position. Each Selected* setter writes
 * the value into the base class's Changes dictionary under its UserConfigPropertiesChanged key,
 * raises a notification and sets PendingChanges. One shared instance is reached through
 * CurrentConfiguration. Loading fills that shared instance from a UserSetting, mostly by writing
 * backing fields directly, and remembers the setting so Revert can load it again. CopyTo writes
 * the values back into a UserSetting as ints.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using ralvaTra.Patient.Data;
using Toolbox;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// The UserConfiguration Entity takes care of new user settings (new values in frontend config or userconfig window)
    /// </summary>
    [DataContract]
    public class UserConfiguration : ConfigurationBase<UserConfigPropertiesChanged>
    {
        #region loading
        /// <summary>
        /// Event that is send after new user settings were loaded
        /// </summary>
        public static event Action UserSettingsLoaded;

        /// <summary>
        /// Static UserConfig for easier access
        /// </summary>
        private static UserConfiguration _currentConfig = null;
        private static readonly object _currentConfigLock = new object();
        /// <summary>
        /// Creates the shared instance on first read. CloseCurrentConfig clears it, so the next
        /// read or load builds a fresh one.
        /// </summary>
        public static UserConfiguration CurrentConfiguration
        {
            get
            {
                if (_currentConfig == null)
                {
                    _currentConfig = new UserConfiguration();
                }
                return _currentConfig;
            }
        }
        #endregion

        /// <summary>
        /// Static, so it is one remembered setting for all instances; every load overwrites it.
        /// </summary>
        static UserSetting _orginalSetting;

        #region DataMembers
        /// <summary>
        /// The fields are the data members, so deserialization restores values without going
        /// through the setters or their change tracking.
        /// </summary>
        [DataMember]
        private SensitivityUnit _selectedSensitivityUnit; 
        [DataMember]
        private PaperspeedUnit _selectedPaperspeedUnit; 
        [DataMember]
        private double _selectedDefaultPagingSpeed;
        [DataMember]
        private double _selectedNotchFilterFrequency; 
        [DataMember]
        private TimelinePositions _selectedTimelinePosition; 
        #endregion

        /// <summary>
        /// Doubles are cast to int, which truncates, e.g. a paging speed of 30.7 is stored as 30;
        /// the unit objects contribute their Unit enum as an int.
        /// </summary>
        public void CopyTo(UserSetting usersetting)
        {
            usersetting.DefaultPagingSpeed=(int)SelectedDefaultPagingSpeed;
            usersetting.SensitivityUnit = (int)_selectedSensitivityUnit.Unit;
            usersetting.PaperspeedUnit = (int)SelectedPaperspeedUnit.Unit;
            usersetting.TimelinePosition = (int)SelectedTimelinePosition;
            usersetting.NotchFilterFrequency = (int)SelectedNotchFilterFrequency;
        }

        /// <summary>
        /// The setters used here add Changes entries and set PendingChanges. PendingChanges is
        /// reset at the end, though the Changes entries stay. The notch frequency is not set here
        /// and starts at 0.
        /// </summary>
        public UserConfiguration()
        {
            this.SelectedSensitivityUnit = new SensitivityUnit();
            this.SelectedSensitivityUnit.PropertyChanged += _SensitivityUnitPropertyChanged;

            this.SelectedPaperspeedUnit = new PaperspeedUnit();
            this.SelectedPaperspeedUnit.PropertyChanged += _PaperspeedUnitPropertyChanged;

            this.SelectedDefaultPagingSpeed = DefaultUserSetting.PagingSpeed;
            this.SelectedTimelinePosition = TimelinePositions.Top;

            this.PendingChanges = false;
        }



        /// <summary>
        /// Loads the given user setting into the current configuration
        /// </summary>
        public void LoadUserSetting(UserSetting setting)
        {
            _LocalLoad(setting);

            this.PendingChanges = false; 
        }

        static void _LocalLoad(UserSetting setting)
        {
            //Save the settings in orginal first, for operation Revert
            _orginalSetting = setting;
     
            if (_currentConfig == null)
            {
                _currentConfig = new UserConfiguration();
            }
             // Fields are written directly, so these values add no Changes entries. Null values
             // fall back to a paging speed of 30, mmsec and uVcm.
             _currentConfig._selectedDefaultPagingSpeed = setting.DefaultPagingSpeed.GetValueOrDefault((int)30);
             _currentConfig._selectedPaperspeedUnit = new PaperspeedUnit((PaperspeedUnits)setting.PaperspeedUnit.GetValueOrDefault((int)PaperspeedUnits.mmsec));
            _currentConfig._selectedSensitivityUnit = new SensitivityUnit((SensitivityUnits)setting.SensitivityUnit.GetValueOrDefault((int)SensitivityUnits.uVcm));
            // The unit objects are new, so the change handlers are attached again to them; without
            // this, edits to the new units would not reach UnitPropertyChanged.
            _currentConfig.SelectedSensitivityUnit.PropertyChanged += _currentConfig._SensitivityUnitPropertyChanged;
            _currentConfig.SelectedPaperspeedUnit.PropertyChanged += _currentConfig._PaperspeedUnitPropertyChanged;
            
            _currentConfig._selectedNotchFilterFrequency = setting.NotchFilterFrequency.GetValueOrDefault(DefaultUserSetting.NotchFrequency);
            // A stored 0 is treated like a missing value, so both null and 0 end up as
            // DefaultUserSetting.NotchFrequency.
            if (_currentConfig.SelectedNotchFilterFrequency == 0)
                _currentConfig._selectedNotchFilterFrequency = DefaultUserSetting.NotchFrequency;

            // Unlike the fields above, this goes through the setter. A changed value adds a
            // Changes entry and sets PendingChanges, which LoadUserSetting and Revert then clear;
            // null becomes (TimelinePositions)0.
            _currentConfig.SelectedTimelinePosition = (TimelinePositions)setting.TimelinePosition.GetValueOrDefault(0);

          
            // Raised last, after every value is in place, and handlers run synchronously before
            // the load returns.
            if (UserSettingsLoaded != null)
                UserSettingsLoaded();
        }

        /// <summary>
        /// Does nothing if no setting has been loaded yet, as there is none to load again.
        /// </summary>
        public override void Revert()
        {
            if (_orginalSetting == null)
                return;
            _LocalLoad(_orginalSetting);
            PendingChanges = false;

            _NotifyReverted();
        }

        void _SensitivityUnitPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // If the event args are not ExtendedPropertyChangedEventArgs, null is passed on in
            // their place.
            this.UnitPropertyChanged(sender, e as ExtendedPropertyChangedEventArgs, UserConfigPropertiesChanged.SensitivityUnit);
        }

        void _PaperspeedUnitPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.UnitPropertyChanged(sender, e as ExtendedPropertyChangedEventArgs, UserConfigPropertiesChanged.PaperspeedUnit);
        }
        /// <summary>
        /// SelectedSensitivityUnit
        /// </summary>
        public SensitivityUnit SelectedSensitivityUnit
        {
            get
            {
                return _selectedSensitivityUnit;
            }

            set
            {
                // An equal value returns early, so it adds no Changes entry and leaves
                // PendingChanges as it was.
                if (_selectedSensitivityUnit == value)
                    return;

                _selectedSensitivityUnit = value;
                this._UpdateChangesDictionary(UserConfigPropertiesChanged.SensitivityUnit, value);
                this.LocalSendPropertyChanged("SelectedSensitivityUnit");
                this.PendingChanges = true;
            }
        }



        /// <summary>
        /// SelectedPaperspeedUnit
        /// </summary>
        public PaperspeedUnit SelectedPaperspeedUnit
        {
            get
            {
                return _selectedPaperspeedUnit;
            }

            set
            {
                if (_selectedPaperspeedUnit == value)
                    return;

                _selectedPaperspeedUnit = value;
                this._UpdateChangesDictionary(UserConfigPropertiesChanged.PaperspeedUnit, value);
                this.LocalSendPropertyChanged("SelectedPaperspeedUnit");
                this.PendingChanges = true;
            }
        }

        /// <summary>
        /// SelectedDefaultPagingSpeed
        /// </summary>
        public double SelectedDefaultPagingSpeed
        {
            get
            {
                return _selectedDefaultPagingSpeed;
            }

            set
            {
                if (_selectedDefaultPagingSpeed == value)
                    return;

                _selectedDefaultPagingSpeed = value;
                this._UpdateChangesDictionary(UserConfigPropertiesChanged.PagingSpeed, value);
                this.LocalSendPropertyChanged("SelectedDefaultPagingSpeed");
                this.PendingChanges = true;
            }
        }

        /// <summary>
        /// Checks if the specified property has alreay been added to the changes dictionary, and update that value.
        /// Or creates the entry if it's not there yet.
        /// </summary>
        /// <param name="property">The Property that has been changed</param>
        /// <param name="value">The current value of property</param>
        void _UpdateChangesDictionary(UserConfigPropertiesChanged property, object value)
        {
            // Add or replace, so only the latest value per property is kept, e.g. setting paging
            // speed to 25 and then 40 leaves one entry holding 40.
            if (!Changes.ContainsKey(property))
                Changes.Add(property, value);
            else
                Changes[property] = value;
        }

        public TimelinePositions SelectedTimelinePosition
        {
            get
            {
                return _selectedTimelinePosition;
            }

            set
            {
                if (_selectedTimelinePosition == value)
                    return;

                _selectedTimelinePosition = value;
                this._UpdateChangesDictionary(UserConfigPropertiesChanged.SelectedTimelinePosition, value);
                this.LocalSendPropertyChanged("SelectedTimelinePosition");
                this.PendingChanges = true;
            }
        }

        public double SelectedNotchFilterFrequency
        {
            get
            {
                return _selectedNotchFilterFrequency;
            }

            set
            {
                if (_selectedNotchFilterFrequency == value)
                    return;

                _selectedNotchFilterFrequency = value;
                this._UpdateChangesDictionary(UserConfigPropertiesChanged.NotchFrequency, value);
                this.LocalSendPropertyChanged("SelectedNotchFilterFrequency");
                this.PendingChanges = true;
            }
        }

        public NotchFrequency SelectedNotchFilterFrequencyEnum
        {
            get
            {
                // The double is truncated through ushort before the enum cast, e.g. 50.0 becomes
                // NotchFrequency value 50.
                return (NotchFrequency)(ushort)this.SelectedNotchFilterFrequency;
            }
        }

        /// <summary>
        /// Only the shared instance is dropped; _orginalSetting stays, so a later Revert still has
        /// a setting to load.
        /// </summary>
        public void CloseCurrentConfig()
        {
            _currentConfig = null;
        }



    }
}
