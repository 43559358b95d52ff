/*
 * Carries one video-to-PC time pairing as a serialisable settings info: a video file, a position
 * in it, the PC time at that position, a quality flag and a stream number.
 * VideoSyncPointFactory.Create(pcTime, videoTime, isGood, streamId) fills every field through the
 * setters, and the remaining members answer ISettingsInfo with fixed values.
 */
using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Information about a videopoint and the corresponding PC point. The VideoMux will
    /// use this information to "move" the video forward and backwards acording to the FENVEZA.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class VideoPCSyncPoint : ISettingsInfo
    {
        /// <summary>
        /// The data contract stores each field under its own name, so renaming a field changes the
        /// serialised form. This includes the field behind VideoFileName, whose name differs from
        /// its property.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private string _VideoFilePath;
        [System.Runtime.Serialization.DataMember]
        private DateTime _PCtime;
        [System.Runtime.Serialization.DataMember]
        private TimeSpan _videoTime;
        [System.Runtime.Serialization.DataMember]
        private bool _isGood;
        [System.Runtime.Serialization.DataMember]
        private int _streamId;

        public string VideoFileName
        {
            get { return _VideoFilePath; }
            set { _VideoFilePath = value; }
        }
        public DateTime PCtime
        {
            get { return _PCtime; }
            set { _PCtime = value; }
        }
        public TimeSpan VideoTime
        {
            get { return _videoTime; }
            set { _videoTime = value; }
        }
        public bool IsGood
        {
            get { return _isGood; }
            set { _isGood = value; }
        }
        public int StreamId
        {
            get { return _streamId; }
            set { _streamId = value; }
        }
        public void SubscribeToChange()
        {
        }
        public void PreApply()
        {
            //nada
        }
        public string Name
        {
            get { return System.String.Empty; }
        }
        public Guid InfoType
        {
            get { return InfoTypes.VideoSyncPointInfo; }
        }
        /// <summary>
        /// Every instance returns the same id, the info type's Guid as text, so instances are not
        /// told apart by it.
        /// </summary>
        public string UniqueId
        {
            get { return InfoTypes.VideoSyncPointInfo.ToString(); }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// MemberwiseClone copies all five fields, and the only reference field is a string, which
        /// cannot be changed in place.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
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
}
