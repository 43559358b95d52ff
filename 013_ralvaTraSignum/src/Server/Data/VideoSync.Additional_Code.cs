/*
 * Entity Framework entity that links a video frame number to a timestamp identifier, with the
 * identifier as the entity key. The static factory fills both properties through their setters.
 * Each setter wraps the assignment in ReportPropertyChanging and ReportPropertyChanged so the
 * inherited EntityObject change tracking sees the edit. Only the key setter skips these
 * notifications when the value is unchanged.
 */
namespace ralvaTra.Signum.Server.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="VideoSync")]
    public class VideoSync : EntityObject
    {
        /// <summary>
        /// Create a new VideoSync object.
        /// </summary>
        /// <param name="frameNumber">Initial value of the FrameNumber property.</param>
        /// <param name="timestampId">Initial value of the TimestampId property.</param>
        public static VideoSync CreateVideoSync(global::System.Int32 frameNumber, global::System.Guid timestampId)
        {
            // The initializer runs the property setters, so even a new object raises change
            // notifications for both values.
            return new VideoSync() {FrameNumber = frameNumber, TimestampId = timestampId};
        }

        private int _FrameNumber;

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int FrameNumber
        {
            get
            {
                return _FrameNumber;
            }
            set
            {
                // Changing is reported before the field is written and Changed after it, so
                // tracking can capture the old value first; this setter reports even when the same
                // value is assigned again.
                this.ReportPropertyChanging("FrameNumber");
                this._FrameNumber = StructuralObject.SetValidValue(value, "FrameNumber");
                this.ReportPropertyChanged("FrameNumber");
            }
        }
    	
        private global::System.Guid _TimestampId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TimestampId
        {
            get
            {
                return _TimestampId;
            }
            set
            {
                if (_TimestampId != value)
                {
                    this.ReportPropertyChanging("TimestampId");
                    this._TimestampId = StructuralObject.SetValidValue(value, "TimestampId");
                    this.ReportPropertyChanged("TimestampId");
                }
            }
        }
    
        #endregion

    }
}
