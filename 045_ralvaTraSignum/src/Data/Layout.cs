/*
 * Holds the serializable settings of one layout: visibility of the live, dead, video and overview
 * panels, their widths and heights, and toolbar and label bar options. Each setting is nullable,
 * so an unset setting stays distinct from a set one. The view settings raise a property change
 * notification only when the new value differs, while Name, LayoutId and LastUpdated are plain
 * stores. LayoutId backs both forms of the ISyncable id and the hash code, and Equals compares it
 * together with most settings. Duplicate and CreateDefaultLayout create new instances, each with a
 * chosen identity.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.CMS;
using ralvaTra.Signum.Data.Managers;
using ralvaTra.Signum.Videos;
using Toolbox.Common;
using ralvaTra.Patient.Data;
using Toolbox.FileFormats;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    #region Layouts

    /// <summary>
    /// Layout describes what of the data should be used and how. One could think 2 Layout as 2 independent
    /// panels of work (container)
    /// </summary>
    [DataContract] 
    public class Layout : SignumDataBase, ISettingsInfo, ISyncable
    {
        /// <summary>Deep copy (SignumDataBase.Clone) typed as Layout.</summary>
        public new Layout Clone() { return (Layout)base.Clone(); }

        /// <summary>
        /// Identity of the layout: it serves as both ISyncable ids, as the hash code and as the
        /// first check in Equals; Duplicate replaces it and CreateDefaultLayout fixes it.
        /// </summary>
        [DataMember]
        public Guid LayoutId { get; set; }

        /// <summary>
        /// Always InfoTypes.LayoutInfo; it carries no DataMember, so it is not serialized and needs
        /// no setter.
        /// </summary>
        public Guid InfoType { get { return InfoTypes.LayoutInfo; } }

        /// <summary>
        /// With EmitDefaultValue false, a null value is left out of the serialized form rather than
        /// written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private DateTime? _lastUpdated;
        public DateTime? LastUpdated
        {
            get { return _lastUpdated; }
            // Unlike the view settings, setting this raises no change notification.
            set { _lastUpdated = value;}
        }

        /// <summary>
        /// Equals does not compare Name, so two layouts that differ only in name are equal.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
        #region To use...

        /// <summary>
        /// The DataMember sits on the private field, so the field name is the serialized member
        /// name; renaming a field changes the stored form, and older data would no longer map to
        /// it.
        /// </summary>
        [DataMember]
        private bool? _lockedViewLiveVisibility;

        public bool? LockedViewLiveVisibility
        {
            get { return _lockedViewLiveVisibility; }
            set
            {
                // Lifted nullable comparison: null to null counts as no change, while null to a
                // value or back counts as a change, so only real changes notify.
                if (_lockedViewLiveVisibility != value)
                {
                    _lockedViewLiveVisibility = value;
                    _SendPropertyChanged("LockedViewLiveVisibility");
                }
            }
        }

        [DataMember]
        private bool? _lockedViewDeadVisibility;

        public bool? LockedViewDeadVisibility
        {
            get { return _lockedViewDeadVisibility; }
            set { if (_lockedViewDeadVisibility != value)
                {
                    _lockedViewDeadVisibility = value;
                    _SendPropertyChanged("LockedViewDeadVisibility");
                }
            }
        }

        [DataMember]
        private bool? _lockedViewVideo1Visibility;

        public bool? LockedViewVideo1Visibility
        {
            get { return _lockedViewVideo1Visibility; }
            set
            {
                if (_lockedViewVideo1Visibility != value)
                {
                    _lockedViewVideo1Visibility = value;
                    _SendPropertyChanged("LockedViewVideo1Visibility");
                }
            }
        }

        [DataMember]
        private bool? _lockedViewVideo2Visibility;

        public bool? LockedViewVideo2Visibility
        {
            get { return _lockedViewVideo2Visibility; }
            set
            {
                if (_lockedViewVideo2Visibility != value)
                {
                    _lockedViewVideo2Visibility = value;
                    _SendPropertyChanged("LockedViewVideo2Visibility");
                }
            }
        }

        [DataMember]
        private bool? _lockedViewOverviweVisibility;

        /// <summary>
        /// Backed by _lockedViewOverviweVisibility; the property and notification name differ from
        /// the field name, and it is the field name that is serialized.
        /// </summary>
        public bool? LockedViewOverviewVisibility
        {
            get { return _lockedViewOverviweVisibility; }
            set
            {
                if (_lockedViewOverviweVisibility != value)
                {
                    _lockedViewOverviweVisibility = value;
                    _SendPropertyChanged("LockedViewOverviewVisibility");
                }
            }
        }

        [DataMember]
        private double? _lockedViewLiveWidth;

        public double? LockedViewLiveWidth
        {
            get { return _lockedViewLiveWidth; }
            set
            {
                if (_lockedViewLiveWidth != value)
                {
                    _lockedViewLiveWidth = value;
                    _SendPropertyChanged("LockedViewLiveWidth");
                }
            }
        }

        [DataMember]
        private double? _lockedViewDeadWidth;

        public double? LockedViewDeadWidth
        {
            get { return _lockedViewDeadWidth; }
            set
            {
                if (_lockedViewDeadWidth != value)
                {
                    _lockedViewDeadWidth = value;
                    _SendPropertyChanged("LockedViewDeadWidth");
                }
            }
        }

        [DataMember]
        private double? _lockedViewVideoWidth;

        public double? LockedViewVideoWidth
        {
            get { return _lockedViewVideoWidth; }
            set
            {
                if (_lockedViewVideoWidth != value)
                {
                    _lockedViewVideoWidth = value;
                    _SendPropertyChanged("LockedViewVideoWidth");
                }
            }
        }

        [DataMember]
        private double? _lockedLiveDeadVideoHeight;

        public double? LockedLiveDeadVideoHeight
        {
            get { return _lockedLiveDeadVideoHeight; }
            set
            {
                if (_lockedLiveDeadVideoHeight != value)
                {
                    _lockedLiveDeadVideoHeight = value;
                    _SendPropertyChanged("LockedLiveDeadVideoHeight");
                }
            }
        }
        
        [DataMember]
        private double? _lockedOverviewHeight;

        public double? LockedOverviewHeight
        {
            get { return _lockedOverviewHeight; }
            set
            {
                if (_lockedOverviewHeight != value)
                {
                    _lockedOverviewHeight = value;
                    _SendPropertyChanged("LockedOverviewHeight");
                }
            }
        }


        #endregion

        #region Not in use at the moment
        /// <summary>
        /// Of the settings from here on, DeadViewVisibility, the widths and heights,
        /// VisibleRightToolbarButtons and LiveLabelBarWidth take part in Equals; Video1Visibility,
        /// Video2Visibility, EventListVisibility and IsTimelineAtTop do not, so changing only those
        /// leaves a layout equal to its former state.
        /// </summary>
        [DataMember]
        private bool? _deadViewVisibility;

        public bool? DeadViewVisibility
        {
            get { return _deadViewVisibility; }
            set
            {
                if (_deadViewVisibility != value)
                {
                    _deadViewVisibility = value;
                    _SendPropertyChanged("DeadViewVisibility");
                }
            }
        }

        [DataMember]
        private bool? _video1Visibility;

        public bool? Video1Visibility
        {
            get { return _video1Visibility; }
            set
            {
                if (_video1Visibility != value)
                {
                    _video1Visibility = value;
                    _SendPropertyChanged("Video1Visibility");
                }
            }
        }

        [DataMember]
        private bool? _video2Visibility;

        public bool? Video2Visibility
        {
            get { return _video2Visibility; }
            set
            {
                if (_video2Visibility != value)
                {
                    _video2Visibility = value;
                    _SendPropertyChanged("Video2Visibility");
                }
            }
        }

        [DataMember]
        private bool? _eventListVisibility;

        public bool? EventListVisibility
        {
            get { return _eventListVisibility; }
            set
            {
                if (_eventListVisibility != value)
                {
                    _eventListVisibility = value;
                    _SendPropertyChanged("EventListVisibility");
                }
            }
        }

        [DataMember]
        private bool? _isTimelineAtTop;

        public bool? IsTimelineAtTop
        {
            get { return _isTimelineAtTop; }
            set
            {
                if (_isTimelineAtTop != value)
                {
                    _isTimelineAtTop = value;
                    _SendPropertyChanged("IsTimelineAtTop");
                }
            }
        }

        [DataMember]
        private double? _liveViewWidth;

        public double? LiveViewWidth
        {
            get { return _liveViewWidth; }
            set
            {
                if (_liveViewWidth != value)
                {
                    _liveViewWidth = value;
                    _SendPropertyChanged("LiveViewWidth");
                }
            }
        }

        [DataMember]
        private double? _deadViewWidth;

        public double? DeadViewWidth
        {
            get { return _deadViewWidth; }
            set
            {
                if (_deadViewWidth != value)
                {
                    _deadViewWidth = value;
                    _SendPropertyChanged("DeadViewWidth");
                }
            }
        }

        [DataMember]
        private double? _overviewHeight;

        public double? OverviewHeight
        {
            get { return _overviewHeight; }
            set
            {
                if (_overviewHeight != value)
                {
                    _overviewHeight = value;
                    _SendPropertyChanged("OverviewHeight");
                }
            }
        }

        [DataMember]
        private double? _liveDeadHeight;

        public double? LiveDeadHeight
        {
            get { return _liveDeadHeight; }
            set
            {
                if (_liveDeadHeight != value)
                {
                    _liveDeadHeight = value;
                    _SendPropertyChanged("LiveDeadHeight");
                }
            }
        }

        [DataMember]
        private int? _visibleRightToolbarButtons;

        public int? VisibleRightToolbarButtons
        {
            get { return _visibleRightToolbarButtons; }
            set
            {
                if (_visibleRightToolbarButtons != value)
                {
                    _visibleRightToolbarButtons = value;
                    _SendPropertyChanged("VisibleRightToolbarButtons");
                }
            }
        }

        [DataMember]
        private double? _liveLabelBarWidth;

        public double? LiveLabelBarWidth
        {
            get { return _liveLabelBarWidth; }
            set
            {
                if (_liveLabelBarWidth != value)
                {
                    _liveLabelBarWidth = value;
                    _SendPropertyChanged("LiveLabelBarWidth");
                }
            }
        }
        #endregion

        #region ISyncable

        /// <summary>
        /// String form of LayoutId for callers using the class type; the Guid form below is the
        /// ISyncable member.
        /// </summary>
        public string UniqueId
        {
            get { return LayoutId.ToString(); }
        }

        Guid ISyncable.UniqueId
        {
            get { return LayoutId; }
            // Through the interface the id can only be read; assigning it throws, so LayoutId must
            // be set directly.
            set { throw new NotSupportedException();}
        }


        #endregion


        /// <summary>
        /// Has no body, so calling it changes no state.
        /// </summary>
        public void PreApply()
        {
        }

        /// <summary>
        /// Copies through the base Duplicate, then gives the copy a new LayoutId, which makes it
        /// unequal to the source and gives it a different hash code, plus a copy name that
        /// NamingHelper makes from the old one.
        /// </summary>
        public override object Duplicate()
        {
            var newlayout = base.Duplicate() as Layout;
            newlayout.LayoutId = Guid.NewGuid();
            newlayout.Name = NamingHelper.CreateCopyOfName(newlayout.Name);
            return newlayout;
        }

        public override bool Equals(object obj)
        {
            // Null and non-Layout objects return false before anything else, and the same
            // reference returns true.
            Layout other = obj as Layout;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means a subclass instance is never equal to a plain Layout,
            // even when all fields match.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // True only when none of the listed fields differ. Name, Video1Visibility,
            // Video2Visibility, EventListVisibility and IsTimelineAtTop are left out and do not
            // affect equality. Because LastUpdated is compared, two otherwise identical layouts
            // stamped at different times are unequal.
            if (!(
                (LayoutId != other.LayoutId) ||
                (LockedViewDeadVisibility != other.LockedViewDeadVisibility) ||
                (LockedViewLiveVisibility != other.LockedViewLiveVisibility) ||
                (LockedViewVideo1Visibility != other.LockedViewVideo1Visibility) ||
                (LockedViewVideo2Visibility != other.LockedViewVideo2Visibility) ||
                (LockedViewOverviewVisibility != other.LockedViewOverviewVisibility) ||
                (LockedViewDeadWidth != other.LockedViewDeadWidth) ||
                (LockedViewLiveWidth != other.LockedViewLiveWidth) ||
                (LockedViewVideoWidth != other.LockedViewVideoWidth) ||
                (LockedOverviewHeight != other.LockedOverviewHeight) ||
                (LockedLiveDeadVideoHeight != other.LockedLiveDeadVideoHeight) ||
                (DeadViewVisibility != other.DeadViewVisibility) ||
                (DeadViewWidth != other.DeadViewWidth) ||
                (LiveViewWidth != other.LiveViewWidth) ||
                (OverviewHeight != other.OverviewHeight) ||
                (LiveDeadHeight != other.LiveDeadHeight) ||
                (VisibleRightToolbarButtons != other.VisibleRightToolbarButtons) ||
                (LiveLabelBarWidth != other.LiveLabelBarWidth) ||
                (LastUpdated != other.LastUpdated)
                ))
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Only LayoutId is hashed; equal layouts always share it, so the hash stays consistent
            // with Equals, though unequal layouts with the same id collide.
            return LayoutId.GetHashCode();
        }

        /// <summary>
        /// Every call returns a layout with the same fixed LayoutId, so all defaults share one
        /// identity and hash; LastUpdated is set to the current local time, so two defaults made at
        /// different moments are not Equal.
        /// </summary>
        public static Layout CreateDefaultLayout()
        {
            return new Layout()
            {
                LayoutId = new Guid("C2FBA624-4F74-4BA9-B14D-5F1D6ED40C36"),
                Name = "DefaultLayout",
                LockedViewLiveVisibility = true,
                LockedViewDeadVisibility = true,      
                LockedViewOverviewVisibility = true,
                LockedViewLiveWidth = 800.0,
                LockedViewDeadWidth = 800.0,
                LockedViewVideoWidth = 500.0,
                LockedLiveDeadVideoHeight = 800.0,
                LockedOverviewHeight = 200.0,
                LockedViewVideo1Visibility = true,
                LockedViewVideo2Visibility = true,
                DeadViewVisibility = true,
                DeadViewWidth = 900.0,
                LiveViewWidth = 1100.0,
                OverviewHeight = 200.0,
                LiveDeadHeight = 800.0,
                VisibleRightToolbarButtons = 1023,
                Video1Visibility = false,
                Video2Visibility = false,
                EventListVisibility = false,
                IsTimelineAtTop = true,
                LiveLabelBarWidth = 60,

                LastUpdated = DateTime.Now
            };
        }

        #endregion

    }
}
