using System;
using System.Linq;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Controller;
using ralvaTra.Signum.Data.EntityManager;

using System.Runtime.Serialization;


namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Info Type for SpectrumInfo. Only used for Spectrogram
    /// </summary>
    [DataContract]
    public class SpectrumInfo : SignumDataBase, ISettingsInfo
    {
        #region Private variables
        /// <summary>
        /// The primary key in the database, also used as the UniqueId.
        /// </summary>
        [DataMember]
        private Guid _spectrumInfoId; // The primary key in the database

        [DataMember]
        private string _name;

        [DataMember]
        private double _frequencyResolution;

        [DataMember]
        private WindowType _windowType; // Changes for different recorders

        [DataMember]
        private double _overlap;

        [DataMember]
        private Detrend _detrendType;

        #endregion

        /// <summary>
        /// Defaults are a Hamming window, 50 percent overlap, average detrend and 0.5 Hz
        /// resolution.
        /// </summary>
        public SpectrumInfo()
        {
            _spectrumInfoId = Guid.NewGuid();
            _name = "";
            // DataContract" attribute members are not initialized as original values here since all attributes excluding SpectrumInfoId and Name are 
            // loaded from the database when the SpectrogramProcessor is constructed with a specific SpectrumInfo as param (a new one, which happens being the
            // same as when constructed here.)
            // DataContract initialization values a:
            _windowType = WindowType.Hamming;
            _overlap = 0.5;
            _detrendType = Detrend.Average;
            _frequencyResolution = 0.5;
        }

        public SpectrumInfo(Guid spectrumInfoId, string name)
        {
            _spectrumInfoId = spectrumInfoId;
            _name = name;
            // DataContract" attribute members are not initialized as original values here since all attributes excluding SpectrumInfoId and Name are 
            // loaded from the database when the SpectrogramProcessor is constructed with a specific SpectrumInfo as param (a new one, which happens being the
            // same as when constructed here.)
            // DataContract initialization values a:
            _windowType = WindowType.Hamming;
            _overlap = 0.5;
            _detrendType = Detrend.Average;
            _frequencyResolution = 0.5;
        }

        public double FrequencyResolution
        {
            get
            {
                return _frequencyResolution;
            }
            set
            {
                if (value != _frequencyResolution)
                {
                    _frequencyResolution = value;
                    _SendPropertyChanged("FrequencyResolution");
                }
            }
        }

        public WindowType WindowType
        {
            get
            {
                return _windowType;
            }
            set
            {
                if (value != _windowType)
                {
                    _windowType = value;
                    _SendPropertyChanged("WindowType");
                }
            }
        }

        public double Overlap
        {
            get
            {
                return _overlap;
            }
            set
            {
                if (value != _overlap)
                {
                    _overlap = value;
                    _SendPropertyChanged("Overlap");
                }
            }
        }

        public Detrend DetrendType
        {
            get
            {
                return _detrendType;
            }
            set
            {
                if (value != _detrendType)
                {
                    _detrendType = value;
                    // The event name "Detrend" differs from the property name DetrendType, so
                    // listeners must watch for "Detrend".
                    _SendPropertyChanged("Detrend");
                }
            }
        }

        #region ISettingsInfo Implementation
        //IBaseInfo implementation
        /// <summary>
        /// The type this spectrum info belongs to
        /// </summary>
        public Guid InfoType
        {
            get
            {
                return InfoTypes.SpectrumInfo;
            }
        }

        /// <summary>
        /// ClassName SpectrumId
        /// </summary>
        public Guid SpectrumInfoId
        {
            get
            {
                return _spectrumInfoId;
            }
            // Changing the id here also changes UniqueId.
            set
            {
                _spectrumInfoId = value;
                _SendPropertyChanged("SpectrumInfoId");
            }
        }


        /// <summary>
        /// SpectrumInfoId will never change
        /// </summary>
        public string UniqueId
        {
            get
            {
                return _spectrumInfoId.ToString();
            }
        }
        /// <summary>
        /// Value from constructor. There is no setter in IBaseInfo for this
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        #endregion

        #region ISerializerSettings

        public override void SubscribeToChange()
        {
        }

        #endregion
        #region IConfigurationSettings


        public void PreApply()
        {
        }
        #endregion

        /// <summary>
        /// Any read or write of LastUpdated throws; callers must not use it for this type.
        /// </summary>
        public DateTime? LastUpdated
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
    }
}
