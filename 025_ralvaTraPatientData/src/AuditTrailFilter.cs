/*
 * Bindable set of optional audit-trail search criteria: a day range plus a user, an action, a type
 * and a site, each raising a notification through _SendPropertyChanged when assigned. The date
 * setters widen any value to whole days, so From and To together cover complete calendar days.
 */
using System;
using System.Runtime.Serialization;
using Toolbox.Utils;


namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [DataContractAttribute()]
    public partial class AuditTrailFilter : NotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// This field is public as well as being the backing store for From; writing it directly
        /// skips both the truncation to midnight and the notification.
        /// </summary>
        public DateTime? _from;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMemberAttribute()]
        public DateTime? From
        {
            get { return _from; }
            set
            {
                _from = value;
                if (_from.HasValue)
                {
                    DateTime val = _from.Value;
                    // Drops the time of day: 14:35 on a date becomes 00:00:00 on that date, and
                    // the Kind becomes Unspecified.
                    _from = new DateTime(val.Year, val.Month, val.Day, 0, 0, 0);
                }

                _SendPropertyChanged("From");
            }
        }
        
        public DateTime? _to;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMemberAttribute()]
        public DateTime? To
        {
            get { return _to; }
            set
            {
                _to = value;
                if (_to.HasValue)
                {
                    DateTime val = _to.Value;
                    // Moves to the last whole second of the day; a time such as 23:59:59.5 on that
                    // date still falls after To.
                    _to = new DateTime(val.Year, val.Month, val.Day,23, 59, 59);
                }
                _SendPropertyChanged("To");
            }
        }

        #endregion

        private User _user;
        private AuditAction _auditAction;
        private AuditTrailType _auditTrailType;
        private Site _site;

        [DataMember]
        public User User
        {
            get { return _user; }
            set { _user = value; _SendPropertyChanged("User"); }
        }

        [DataMember]
        public AuditAction AuditAction
        {
            get { return _auditAction; }
            set { _auditAction = value; _SendPropertyChanged("AuditAction"); }
        }

        [DataMember]
        public AuditTrailType AuditTrailType
        {
            get { return _auditTrailType; }
            set { _auditTrailType = value; _SendPropertyChanged("AuditTrailType"); }
        }

        [DataMember]
        public Site Site
        {
            get { return _site; }
            set { _site = value; _SendPropertyChanged("Site"); }
        }
    }
}
