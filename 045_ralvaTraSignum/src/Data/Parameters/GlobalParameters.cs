/*
 * Holds application-wide settings: the import behaviour for online data, the notch frequency, the
 * locked-mode visibility and a spike and seizure detection value. It exposes them as a settings
 * info and as a syncable item. Two private fields and two public properties are data members; the
 * last-updated time and the identifier are not serialized. Changes to notch frequency and
 * locked-mode visibility are reported through _SendPropertyChanged, and only when the value
 * actually differs.
 */
using System;
using model = ralvaTra.Patient.Extensions;
using data = ralvaTra.Patient.Data;

using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data.Parameters;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data.Parameters
{
    [DataContract]
    public class GlobalParameters : SignumDataBase, ISettingsInfo, ISyncable
    {
        [DataMember]
        private model.NotchFrequency _notchFrequency;

        [DataMember]
        private LockedModeVisibilityEnum _lockedModeVisibilityEnum;

        private DateTime? _lastUpdated;

        /// <summary>
        /// Each instance gets a new random identifier when it is created.
        /// </summary>
        private Guid _UniqeId = System.Guid.NewGuid();

        public GlobalParameters()
        {

        }

        /// <summary>
        /// The notch value is written straight to its field, so it raises no change notification,
        /// while the visibility goes through its setter and notifies if it differs from the field's
        /// default.
        /// </summary>
        public GlobalParameters(data.ImportBehavior online, model.NotchFrequency notch = default(model.NotchFrequency), LockedModeVisibilityEnum lockedModeVisibilityEnum = LockedModeVisibilityEnum.FENVEZAAndPatientInfo, int spikeAndSeizureDetectionEnabled = 0)
        {
            OnlineImportBehaviour = online;
            _notchFrequency = notch;
            LockedModeVisibility = lockedModeVisibilityEnum;
            SpikeAndSeizureDetectionEnabled = spikeAndSeizureDetectionEnabled;
        }

        [DataMember]
        public data.ImportBehavior OnlineImportBehaviour {get; set;}

        public model.NotchFrequency NotchFrequency
        {
            get { return _notchFrequency; }
            set
            {
                if (_notchFrequency == value)
                {
                    return;
                }

                _notchFrequency = value;
                _SendPropertyChanged("NotchFrequency");
            }
        }

        public LockedModeVisibilityEnum LockedModeVisibility
        {
            get { return _lockedModeVisibilityEnum; }
            set
            {
                if (_lockedModeVisibilityEnum == value)
                {
                    return;
                }

                _lockedModeVisibilityEnum = value;
                _SendPropertyChanged("LockedModeVisibility");
            }
        }

        [DataMember]
        public int SpikeAndSeizureDetectionEnabled { get; set; }


        public Guid InfoType
        {
            get
            {
                return InfoTypes.GlobalParameters;
            }
        }

        public string UniqueId
        {
            get { return _UniqeId.ToString(); }
        }

        public string Name
        {
            get
            {
                return "Global parameters";
            }
        }

        Guid ISyncable.UniqueId
        {
            get { return _UniqeId; }
            // Reading through ISyncable returns the same Guid that UniqueId formats as text;
            // assigning it throws NotImplementedException.
            set { throw new NotImplementedException(); }
        }

        public DateTime? LastUpdated
        {
            get
            {
                return _lastUpdated;
            }
            set
            {
                _lastUpdated = value;
            }
        }

        public void PreApply()
        {
        }

    }
}
