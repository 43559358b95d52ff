/*
 * Small info records, each identified by an InfoType Guid and a UniqueId string.
 * UseInputMontageInfo is a serializable settings entry that carries a timestamp and is keyed by
 * Montage.InputMontageId rather than by anything held per instance. The two video-file info
 * classes carry a file name and get a new Guid-based UniqueId at construction, so each instance is
 * distinct.
 */
using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;


namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class UseInputMontageInfo : ISettingsInfo
    {
        /// <summary>
        /// The only serialized state; Timestamp exposes it read-only.
        /// </summary>
        [DataMember]
        private System.DateTime _timestamp;

        public UseInputMontageInfo(DateTime timestamp)
        {
            this._timestamp = timestamp;
        }

        public void SubscribeToChange()
        {
        }

        public void PreApply()
        {
        }

        public string Name
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public Guid InfoType
        {
            get { return InfoTypes.UseInputMontage; }
        }

        public string UniqueId
        {
            get { return Montage.InputMontageId.ToString(); }
        }

        public DateTime Timestamp
        {
            get
            {
                return this._timestamp;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public object Clone()
        {
            // Shallow copy via MemberwiseClone; the timestamp is a value type, so it is copied
            // along with the instance.
            return this.MemberwiseClone();
        }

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

    public class UseAbsoluteVideoPathInfo : IInfoBase
    {
        public Guid InfoType
        {
            get { return InfoTypes.UseAbsoluteVideoPath; }
        }

        public string UniqueId
        {
            get { return ""; }
        }
    }

    public class VideoFileConvertedInfo : IInfoBase
    {
        public string VideoFileName { get; set; }
        public VideoFileConvertedInfo()
        {
            // Set once here; UniqueId is get-only, so it cannot change afterwards, and
            // VideoFileReadyInfo follows the same pattern.
            this.UniqueId = Guid.NewGuid().ToString();
        }

        public Guid InfoType
        {
            get { return InfoTypes.VideoFileConverted; }
        }

        public string UniqueId { get; }
    }


    public class VideoFileReadyInfo : IInfoBase
    {
        public string VideoFileName { get; set; }
        public VideoFileReadyInfo()
        {
            this.UniqueId = Guid.NewGuid().ToString();
        }

        public Guid InfoType
        {
            get { return InfoTypes.VideoFileReady; }
        }

        public string UniqueId { get; }
    }
}
