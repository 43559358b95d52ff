/*
 * Stores a screen layout as a ConfigModel entity and converts it in both directions with the
 * runtime Layout type. The Layout constructor and Update copy every setting in through the
 * property setters, so each copy is reported to the Entity Framework change tracker. ConvertToInfo
 * reads the backing fields straight into a new Layout. LayoutId is the entity key and also backs
 * UniqueId for ISyncable. Apart from the key and Name, all settings are nullable booleans, doubles
 * or one integer, so a null in a Layout stays null here and comes back as null.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using ralvaTra.Patient.Data;
    using ralvaTra.Signum.Data;
    using ICfgBase = ralvaTra.Signum.Data.ICfgBase;

    /// <summary>
    /// Implements ICfgBase through ConvertToInfo and ISyncable through UniqueId. IsReference on the
    /// data contract keeps object identity during serialization.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName = "ConfigModel", Name = "CfgLayout")]
    public class CfgLayout : EntityObject, ICfgBase, ISyncable
    {
        /// <summary>
        /// Leaves Name and every nullable setting null and LayoutId at its default until they are
        /// assigned.
        /// </summary>
        public CfgLayout()
        {
        }

        /// <summary>
        /// Builds an entity from a runtime layout by running Update, so the copy rules live in one
        /// place. layout must not be null, because Update reads its members at once.
        /// </summary>
        public CfgLayout(Layout layout)
        {
            Update(layout);
        }

        #region ICfgBase Members

        /// <summary>
        /// Builds a new Layout from the backing fields. The getters only return those fields, so
        /// the values are the same ones the properties expose. Nulls pass through unchanged. The
        /// field _LockedLiveDeadViedoHeight feeds the Layout property LockedLiveDeadVideoHeight.
        /// This pairing must match the one in Update, or that height is lost on a round trip
        /// through the entity.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            return new Layout
                   {
                       Name = _Name,
                       LayoutId = _LayoutId,
                       LockedViewDeadVisibility = _LockedViewDeadVisibility,
                       LockedViewLiveVisibility = _LockedViewLiveVisibility,
                       LockedViewVideo1Visibility = _LockedViewVideo1Visibility,
                       LockedViewVideo2Visibility = _LockedViewVideo2Visibility,
                       LockedViewOverviewVisibility = _LockedViewOverviewVisibility,

                       LockedViewDeadWidth = _LockedViewDeadWidth,
                       LockedViewLiveWidth = _LockedViewLiveWidth,
                       LockedViewVideoWidth = _LockedViewVideoWidth,
                       LockedOverviewHeight = _LockedOverviewHeight,

                       LockedLiveDeadVideoHeight = _LockedLiveDeadViedoHeight,



                       LiveViewWidth = _LiveViewWidth,
                       DeadViewWidth = _DeadViewWidth,
                       DeadViewVisibility = _DeadViewVisibility,
                       Video1Visibility = _Video1Visibility,
                       Video2Visibility = _Video2Visibility,
                       EventListVisibility = _EventListVisibility,

                       LiveDeadHeight = _LiveDeadHeight,
                       OverviewHeight = _OverviewHeight,
                       VisibleRightToolbarButtons = _VisibleRightToolbarButtons,
                       IsTimelineAtTop = _IsTimelineAtTop,
                       LiveLabelBarWidth = _LiveLabelBarWidth,
                       LastUpdated = _LastUpdated
                   };
        }

        /// <summary>
        /// Reads LayoutId, so the entity key is also the identity this object offers as ISyncable.
        /// </summary>
        public Guid UniqueId
        {
            get { return LayoutId; }
            set { throw new NotImplementedException(); }
        }

        #endregion

        /// <summary>
        /// Copies every setting from layout through the property setters, so each assignment goes
        /// through change tracking. The LayoutId setter stays quiet when the key is equal. Every
        /// other setter reports a change even for an identical value, so calling Update with
        /// unchanged data still produces a full set of change reports. A setting added to Layout
        /// must be copied here and in ConvertToInfo, or it is dropped in one direction.
        /// </summary>
        public void Update(Layout layout)
        {
            Name = layout.Name;
            // Copying the key lets Update point this entity at a different LayoutId. The setter
            // reports only when the value actually differs.
            LayoutId = layout.LayoutId;
            // LastUpdated is copied as given; nothing in this class stamps it with the current
            // time.
            LastUpdated = layout.LastUpdated;

            LockedViewDeadVisibility = layout.LockedViewDeadVisibility;
            LockedViewLiveVisibility = layout.LockedViewLiveVisibility;
            LockedViewVideo1Visibility = layout.LockedViewVideo1Visibility;
            LockedViewVideo2Visibility = layout.LockedViewVideo2Visibility;
            LockedViewOverviewVisibility = layout.LockedViewOverviewVisibility;


            LockedViewDeadWidth = layout.LockedViewDeadWidth;
            LockedViewLiveWidth = layout.LockedViewLiveWidth;
            LockedViewVideoWidth = layout.LockedViewVideoWidth;
            LockedOverviewHeight = layout.LockedOverviewHeight;
            // The Layout property LockedLiveDeadVideoHeight maps to this entity's
            // LockedLiveDeadViedoHeight, the reverse of the pairing in ConvertToInfo.
            LockedLiveDeadViedoHeight = layout.LockedLiveDeadVideoHeight;

            LiveViewWidth = layout.LiveViewWidth;
            DeadViewWidth = layout.DeadViewWidth;
            DeadViewVisibility = layout.DeadViewVisibility;
            Video1Visibility = layout.Video1Visibility;
            Video2Visibility = layout.Video2Visibility;
            EventListVisibility = layout.EventListVisibility;

            LiveDeadHeight = layout.LiveDeadHeight;
            OverviewHeight = layout.OverviewHeight;
            VisibleRightToolbarButtons = layout.VisibleRightToolbarButtons;
            IsTimelineAtTop = layout.IsTimelineAtTop;
            LiveLabelBarWidth = layout.LiveLabelBarWidth;
        }

        /// <summary>
        /// Create a new CfgLayout object.
        /// </summary>
        /// <param name="layoutId">Initial value of the LayoutId property.</param>
        public static CfgLayout CreateCfgLayout(Guid layoutId)
        {
            // Only the key is set; every other setting stays null until it is assigned or Update
            // runs.
            return new CfgLayout {LayoutId = layoutId};
        }

        #region Primitive Properties

        /// <summary>
        /// This is the entity key. It has the only setter that compares the new value with the
        /// stored one and skips both change reports when they are equal.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public Guid LayoutId
        {
            get { return _LayoutId; }
            set
            {
                if (_LayoutId != value)
                {
                    ReportPropertyChanging("LayoutId");
                    _LayoutId = StructuralObject.SetValidValue(value, "LayoutId");
                    ReportPropertyChanged("LayoutId");
                }
            }
        }

        private Guid _LayoutId;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set
            {
                ReportPropertyChanging("Name");
                // The true argument to SetValidValue declares the value nullable, so a null Name
                // is accepted and stored as null.
                _Name = StructuralObject.SetValidValue(value, true, "Name");
                ReportPropertyChanged("Name");
            }
        }

        private string _Name;

        /// <summary>
        /// The visibility flags are nullable, so a Layout without a value is stored as null rather
        /// than false. ConvertToInfo hands that null back unchanged.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? LockedViewLiveVisibility
        {
            get { return _LockedViewLiveVisibility; }
            set
            {
                ReportPropertyChanging("LockedViewLiveVisibility");
                _LockedViewLiveVisibility = StructuralObject.SetValidValue(value, "LockedViewLiveVisibility");
                ReportPropertyChanged("LockedViewLiveVisibility");
            }
        }

        private bool? _LockedViewLiveVisibility;

        /// <summary>
        /// Like every setter except LayoutId's, this one calls ReportPropertyChanging before and
        /// ReportPropertyChanged after the assignment, whatever the old value was.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? LockedViewDeadVisibility
        {
            get { return _LockedViewDeadVisibility; }
            set
            {
                ReportPropertyChanging("LockedViewDeadVisibility");
                _LockedViewDeadVisibility = StructuralObject.SetValidValue(value, "LockedViewDeadVisibility");
                ReportPropertyChanged("LockedViewDeadVisibility");
            }
        }

        private bool? _LockedViewDeadVisibility;

        /// <summary>
        /// Widths and heights are nullable doubles, and no range check is made in this class.
        /// Whatever double the Layout carries is stored as given.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? LockedViewLiveWidth
        {
            get { return _LockedViewLiveWidth; }
            set
            {
                ReportPropertyChanging("LockedViewLiveWidth");
                _LockedViewLiveWidth = StructuralObject.SetValidValue(value, "LockedViewLiveWidth");
                ReportPropertyChanged("LockedViewLiveWidth");
            }
        }

        private double? _LockedViewLiveWidth;

        /// <summary>
        /// Copied to and from the Layout property of the same name in both Update and
        /// ConvertToInfo.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? LockedViewDeadWidth
        {
            get { return _LockedViewDeadWidth; }
            set
            {
                ReportPropertyChanging("LockedViewDeadWidth");
                _LockedViewDeadWidth = StructuralObject.SetValidValue(value, "LockedViewDeadWidth");
                ReportPropertyChanged("LockedViewDeadWidth");
            }
        }

        private double? _LockedViewDeadWidth;

        /// <summary>
        /// A single video width is kept for the locked view, while visibility is stored per video
        /// through LockedViewVideo1Visibility and LockedViewVideo2Visibility.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? LockedViewVideoWidth
        {
            get { return _LockedViewVideoWidth; }
            set
            {
                ReportPropertyChanging("LockedViewVideoWidth");
                _LockedViewVideoWidth = StructuralObject.SetValidValue(value, "LockedViewVideoWidth");
                ReportPropertyChanged("LockedViewVideoWidth");
            }
        }

        private double? _LockedViewVideoWidth;

        /// <summary>
        /// The strings passed to the change reports spell the name exactly as the property does.
        /// Renaming the property without changing them would desynchronize the reported name.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? LockedLiveDeadViedoHeight
        {
            get { return _LockedLiveDeadViedoHeight; }
            set
            {
                ReportPropertyChanging("LockedLiveDeadViedoHeight");
                _LockedLiveDeadViedoHeight = StructuralObject.SetValidValue(value, "LockedLiveDeadViedoHeight");
                ReportPropertyChanged("LockedLiveDeadViedoHeight");
            }
        }

        private double? _LockedLiveDeadViedoHeight;

        /// <summary>
        /// Holds whatever time the runtime layout carried. Both Update and ConvertToInfo pass it
        /// through without comparing or adjusting it.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? LastUpdated
        {
            get { return _LastUpdated; }
            set
            {
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
            }
        }

        private DateTime? _LastUpdated;

        /// <summary>
        /// Copied to and from the Layout property of the same name. Like the other locked values,
        /// it is independent of the OverviewHeight setting.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? LockedOverviewHeight
        {
            get { return _LockedOverviewHeight; }
            set
            {
                ReportPropertyChanging("LockedOverviewHeight");
                _LockedOverviewHeight = StructuralObject.SetValidValue(value, "LockedOverviewHeight");
                ReportPropertyChanged("LockedOverviewHeight");
            }
        }

        private double? _LockedOverviewHeight;

        /// <summary>
        /// Copied as is in both directions; null is kept.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? LockedViewOverviewVisibility
        {
            get { return _LockedViewOverviewVisibility; }
            set
            {
                ReportPropertyChanging("LockedViewOverviewVisibility");
                _LockedViewOverviewVisibility = StructuralObject.SetValidValue(value, "LockedViewOverviewVisibility");
                ReportPropertyChanged("LockedViewOverviewVisibility");
            }
        }

        private bool? _LockedViewOverviewVisibility;

        /// <summary>
        /// The first of the two per-video visibility flags of the locked view; it is copied
        /// independently of LockedViewVideo2Visibility.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? LockedViewVideo1Visibility
        {
            get { return _LockedViewVideo1Visibility; }
            set
            {
                ReportPropertyChanging("LockedViewVideo1Visibility");
                _LockedViewVideo1Visibility = StructuralObject.SetValidValue(value, "LockedViewVideo1Visibility");
                ReportPropertyChanged("LockedViewVideo1Visibility");
            }
        }

        private bool? _LockedViewVideo1Visibility;

        /// <summary>
        /// The second per-video flag of the locked view; it follows the same copy rules as
        /// LockedViewVideo1Visibility.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? LockedViewVideo2Visibility
        {
            get { return _LockedViewVideo2Visibility; }
            set
            {
                ReportPropertyChanging("LockedViewVideo2Visibility");
                _LockedViewVideo2Visibility = StructuralObject.SetValidValue(value, "LockedViewVideo2Visibility");
                ReportPropertyChanged("LockedViewVideo2Visibility");
            }
        }

        private bool? _LockedViewVideo2Visibility;

        /// <summary>
        /// This is the DeadViewVisibility setting, distinct from LockedViewDeadVisibility. Update
        /// and ConvertToInfo copy the two independently, so changing one never touches the other.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? DeadViewVisibility
        {
            get { return _DeadViewVisibility; }
            set
            {
                ReportPropertyChanging("DeadViewVisibility");
                _DeadViewVisibility = StructuralObject.SetValidValue(value, "DeadViewVisibility");
                ReportPropertyChanged("DeadViewVisibility");
            }
        }

        private bool? _DeadViewVisibility;

        /// <summary>
        /// Stored separately from LockedViewDeadWidth; both are mapped one to one with the Layout
        /// properties of the same names.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? DeadViewWidth
        {
            get { return _DeadViewWidth; }
            set
            {
                ReportPropertyChanging("DeadViewWidth");
                _DeadViewWidth = StructuralObject.SetValidValue(value, "DeadViewWidth");
                ReportPropertyChanged("DeadViewWidth");
            }
        }

        private double? _DeadViewWidth;

        /// <summary>
        /// Mapped one to one with Layout.LiveViewWidth; a null width stays null.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? LiveViewWidth
        {
            get { return _LiveViewWidth; }
            set
            {
                ReportPropertyChanging("LiveViewWidth");
                _LiveViewWidth = StructuralObject.SetValidValue(value, "LiveViewWidth");
                ReportPropertyChanged("LiveViewWidth");
            }
        }

        private double? _LiveViewWidth;

        /// <summary>
        /// Stored separately from LockedOverviewHeight and mapped to Layout.OverviewHeight.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? OverviewHeight
        {
            get { return _OverviewHeight; }
            set
            {
                ReportPropertyChanging("OverviewHeight");
                _OverviewHeight = StructuralObject.SetValidValue(value, "OverviewHeight");
                ReportPropertyChanged("OverviewHeight");
            }
        }

        private double? _OverviewHeight;

        /// <summary>
        /// Mapped to Layout.LiveDeadHeight. It is distinct from LockedLiveDeadViedoHeight, which
        /// maps to a differently spelled Layout property.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? LiveDeadHeight
        {
            get { return _LiveDeadHeight; }
            set
            {
                ReportPropertyChanging("LiveDeadHeight");
                _LiveDeadHeight = StructuralObject.SetValidValue(value, "LiveDeadHeight");
                ReportPropertyChanged("LiveDeadHeight");
            }
        }

        private double? _LiveDeadHeight;

        /// <summary>
        /// The only integer setting. Update and ConvertToInfo pass it through without interpreting
        /// or validating it.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? VisibleRightToolbarButtons
        {
            get { return _VisibleRightToolbarButtons; }
            set
            {
                ReportPropertyChanging("VisibleRightToolbarButtons");
                _VisibleRightToolbarButtons = StructuralObject.SetValidValue(value, "VisibleRightToolbarButtons");
                ReportPropertyChanged("VisibleRightToolbarButtons");
            }
        }

        private int? _VisibleRightToolbarButtons;

        /// <summary>
        /// Copied independently of LockedViewVideo1Visibility; null is kept.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? Video1Visibility
        {
            get { return _Video1Visibility; }
            set
            {
                ReportPropertyChanging("Video1Visibility");
                _Video1Visibility = StructuralObject.SetValidValue(value, "Video1Visibility");
                ReportPropertyChanged("Video1Visibility");
            }
        }

        private bool? _Video1Visibility;

        /// <summary>
        /// Copied independently of LockedViewVideo2Visibility; null is kept.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? Video2Visibility
        {
            get { return _Video2Visibility; }
            set
            {
                ReportPropertyChanging("Video2Visibility");
                _Video2Visibility = StructuralObject.SetValidValue(value, "Video2Visibility");
                ReportPropertyChanged("Video2Visibility");
            }
        }

        private bool? _Video2Visibility;

        /// <summary>
        /// Mapped to Layout.EventListVisibility; null is kept in both directions.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? EventListVisibility
        {
            get { return _EventListVisibility; }
            set
            {
                ReportPropertyChanging("EventListVisibility");
                _EventListVisibility = StructuralObject.SetValidValue(value, "EventListVisibility");
                ReportPropertyChanged("EventListVisibility");
            }
        }

        private bool? _EventListVisibility;

        /// <summary>
        /// A nullable flag, so a layout can leave the timeline position unset instead of forcing
        /// false.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? IsTimelineAtTop
        {
            get { return _IsTimelineAtTop; }
            set
            {
                ReportPropertyChanging("IsTimelineAtTop");
                _IsTimelineAtTop = StructuralObject.SetValidValue(value, "IsTimelineAtTop");
                ReportPropertyChanged("IsTimelineAtTop");
            }
        }

        private bool? _IsTimelineAtTop;

        /// <summary>
        /// The last setting copied by Update. Like the other widths, it is passed through in both
        /// directions without a range check.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? LiveLabelBarWidth
        {
            get { return _LiveLabelBarWidth; }
            set
            {
                ReportPropertyChanging("LiveLabelBarWidth");
                _LiveLabelBarWidth = StructuralObject.SetValidValue(value, "LiveLabelBarWidth");
                ReportPropertyChanged("LiveLabelBarWidth");
            }
        }

        private double? _LiveLabelBarWidth;

        #endregion
    }
}
