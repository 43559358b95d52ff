using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Used to update UG when image is recorded. Only UG will respond to this command.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class UseAsRecordedInfo : ISettingsInfo
    {
        [System.Runtime.Serialization.DataMember]
        private bool _loadAllChannelInfo;
        [System.Runtime.Serialization.DataMember]
        private bool _reset;
        [System.Runtime.Serialization.DataMember]
        private DateTime _timestamp;

        /// <summary>
        /// Creates an info telling to use the as-recorded montage.
        /// </summary>
        /// <param name="loadAllChannelInfo"></param>
        /// <param name="reset"></param>
        /// <param name="timestamp"></param>
        public UseAsRecordedInfo(bool loadAllChannelInfo, bool reset, DateTime timestamp)
        {
            _loadAllChannelInfo = loadAllChannelInfo;
            _reset = reset;
            _timestamp = timestamp;
        }

        /// <summary>
        /// Indicates that all channels should be reloaded. (This is typically recorded when a server FENVEZA has been loaded, but not all image channels loaded.)
        /// </summary>
        public bool LoadAllChannelInfo
        {
            get { return _loadAllChannelInfo; }
        }

        /// <summary>
        /// Indicates that the unit should be reset.
        /// </summary>
        public bool Reset
        {
            get { return _reset; }
        }

        public Guid InfoType
        {
            get { return InfoTypes.UseAsRecordedMontage; }
        }

        public string UniqueId
        {
            // Every instance reports the as-recorded montage id. All such messages therefore share
            // one key, whatever their flags or timestamp.
            get { return Montage.AsRecordedMontageId.ToString(); }
        }

        public DateTime Timestamp
        {
            get { return _timestamp; }
        }

        public string Name
        {
            // Always throws. Callers must not read Name from this info.
            get { throw new NotImplementedException(); }
        }

        public void SubscribeToChange()
        {
            
        }

        public void PreApply()
        {
            //nada
        }

        /// <summary>
        /// Handlers are discarded on add. The fields are fixed after construction, so there is
        /// nothing to notify.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Copies all three values, so the clone carries the same flags and timestamp.
        /// </summary>
        public object Clone()
        {
            return new UseAsRecordedInfo(LoadAllChannelInfo, Reset, Timestamp);
        }


        /// <summary>
        /// Both accessors always throw. This info carries no update time.
        /// </summary>
        public DateTime? LastUpdated
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
    }
}
