/*
 * Defines two Entity Framework entity classes, OrderCloudServer and OrderRecorder, which the
 * EdmEntityType attributes map to entity types in the model and which can be serialized both as
 * data contracts and with binary serialization. Each class has a static Create method that fills
 * every non-nullable property through the public setters, so those values get the same validation
 * and change notifications as later edits. Every setter wraps its store in ReportPropertyChanging
 * and ReportPropertyChanged, which lets the EntityObject base class and any attached ObjectContext
 * record the edit. String setters pass a nullability flag to StructuralObject.SetValidValue, and
 * that flag decides whether null is refused. The two classes share no state.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;
    
    /// <summary>
    /// With IsReference=true, the DataContractSerializer writes each instance once and refers back
    /// to it, so an entity reached twice in a graph deserializes as one object rather than two
    /// copies.
    /// </summary>
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityType(NamespaceName="FENVEZACustomersModel", Name="OrderCloudServer")]
    public class OrderCloudServer : EntityObject
    {
        /// <summary>
        /// Sets the ten non-nullable properties and leaves RecordersAfter12Months, Remarks,
        /// Comment, SendToEmployee and Date at null. The object initializer runs the setters, so a
        /// null string argument throws a ConstraintException from SetValidValue here, before any
        /// save. The returned entity is detached, so the caller must add it to a context for it to
        /// be persisted.
        /// </summary>
        public static OrderCloudServer CreateOrderCloudServer(global::System.Guid id, string serverName, string customerName, string address, string contactPerson, string contactEmail, string adminUserName, string fullName, string sandS, int nrOfRecorders)
        {
            return new OrderCloudServer
				{
					ID = id, 
					ServerName = serverName, 
					CustomerName = customerName, 
					Address = address, 
					ContactPerson = contactPerson, 
					ContactEmail = contactEmail, 
					AdminUserName = adminUserName, 
					FullName = fullName,
					SandS = sandS,
					NrOfRecorders = nrOfRecorders
				};
        }

        /// <summary>
        /// Backing field for the entity key. EntityKeyProperty=true makes ID the value the context
        /// uses to identify this row, so two entities with the same Guid conflict in one context.
        /// </summary>
        private global::System.Guid _ID;
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                // Notifications fire only when the Guid actually differs. Reassigning the same
                // key, for example from a serializer or after the factory, therefore raises no
                // change against a key property, which the change tracker rejects on an attached
                // entity.
                if (this._ID != value)
                {
                    this.ReportPropertyChanging("ID");
                    this._ID = StructuralObject.SetValidValue(value, "ID");
                    this.ReportPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// Required column: the IsNullable=false attribute and the false flag passed to
        /// SetValidValue in the setter agree.
        /// </summary>
        private string _ServerName;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string ServerName
        {
            get
            {
                return this._ServerName;
            }
            set
            {
                // Unlike ID, this setter reports a change on every assignment, including one that
                // stores the value already held.
                this.ReportPropertyChanging("ServerName");
                // The false argument makes SetValidValue throw a ConstraintException for null, so
                // ServerName cannot be cleared to null. An empty string is not rejected and is
                // stored as given.
                this._ServerName = StructuralObject.SetValidValue(value, false, "ServerName");
                this.ReportPropertyChanged("ServerName");
            }
        }

        private string _CustomerName;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string CustomerName
        {
            get
            {
                return this._CustomerName;
            }
            set
            {
                // Same pattern as ServerName: null throws before _CustomerName is touched, so a
                // failed assignment leaves the old value in place, although the changing
                // notification has already been raised.
                this.ReportPropertyChanging("CustomerName");
                this._CustomerName = StructuralObject.SetValidValue(value, false, "CustomerName");
                this.ReportPropertyChanged("CustomerName");
            }
        }

        private string _Address;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Address
        {
            get
            {
                return this._Address;
            }
            set
            {
                this.ReportPropertyChanging("Address");
                // Null is refused here as for the other required strings. There is no format or
                // length check, so any non-null text is accepted.
                this._Address = StructuralObject.SetValidValue(value, false, "Address");
                this.ReportPropertyChanged("Address");
            }
        }

        private string _ContactPerson;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string ContactPerson
        {
            get
            {
                return this._ContactPerson;
            }
            set
            {
                this.ReportPropertyChanging("ContactPerson");
                // ContactPerson is required on both entity classes; each validates it separately
                // with the same non-null rule.
                this._ContactPerson = StructuralObject.SetValidValue(value, false, "ContactPerson");
                this.ReportPropertyChanged("ContactPerson");
            }
        }

        private string _ContactEmail;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string ContactEmail
        {
            get
            {
                return this._ContactEmail;
            }
            set
            {
                this.ReportPropertyChanging("ContactEmail");
                // Only null is rejected. The text is not checked as an e-mail address, so a value
                // such as "abc" is stored unchanged.
                this._ContactEmail = StructuralObject.SetValidValue(value, false, "ContactEmail");
                this.ReportPropertyChanged("ContactEmail");
            }
        }

        private string _AdminUserName;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string AdminUserName
        {
            get
            {
                return this._AdminUserName;
            }
            set
            {
                this.ReportPropertyChanging("AdminUserName");
                // Required string: null throws a ConstraintException; any other value, including
                // an empty one, is kept.
                this._AdminUserName = StructuralObject.SetValidValue(value, false, "AdminUserName");
                this.ReportPropertyChanged("AdminUserName");
            }
        }

        private string _FullName;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string FullName
        {
            get
            {
                return this._FullName;
            }
            set
            {
                this.ReportPropertyChanging("FullName");
                // Follows the same non-null rule and the changing/changed ordering as the other
                // required strings.
                this._FullName = StructuralObject.SetValidValue(value, false, "FullName");
                this.ReportPropertyChanged("FullName");
            }
        }

        private string _SandS;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string SandS
        {
            get
            {
                return this._SandS;
            }
            set
            {
                this.ReportPropertyChanging("SandS");
                // SandS is required like the other factory arguments, so CreateOrderCloudServer
                // cannot build an entity with it null.
                this._SandS = StructuralObject.SetValidValue(value, false, "SandS");
                this.ReportPropertyChanged("SandS");
            }
        }

        /// <summary>
        /// Non-nullable int. A newly constructed entity starts at 0 until a value is assigned.
        /// </summary>
        private int _NrOfRecorders;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int NrOfRecorders
        {
            get
            {
                return this._NrOfRecorders;
            }
            set
            {
                this.ReportPropertyChanging("NrOfRecorders");
                // For an int, SetValidValue applies no range check, so 0 or a negative count is
                // stored as given, e.g. -3 stays -3.
                this._NrOfRecorders = StructuralObject.SetValidValue(value, "NrOfRecorders");
                this.ReportPropertyChanged("NrOfRecorders");
            }
        }

        /// <summary>
        /// Nullable column that the factory does not set, so a fresh entity holds null here rather
        /// than 0 until a value is assigned.
        /// </summary>
        private Nullable<int> _RecordersAfter12Months;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> RecordersAfter12Months
        {
            get
            {
                return this._RecordersAfter12Months;
            }
            set
            {
                this.ReportPropertyChanging("RecordersAfter12Months");
                // Both null and any integer pass through unchanged; nothing ties this value to
                // NrOfRecorders.
                this._RecordersAfter12Months = StructuralObject.SetValidValue(value, "RecordersAfter12Months");
                this.ReportPropertyChanged("RecordersAfter12Months");
            }
        }

        private string _Remarks;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string Remarks
        {
            get
            {
                return this._Remarks;
            }
            set
            {
                this.ReportPropertyChanging("Remarks");
                // The true argument marks the column as nullable, so SetValidValue accepts null
                // and Remarks can be cleared after being set.
                this._Remarks = StructuralObject.SetValidValue(value, true, "Remarks");
                this.ReportPropertyChanged("Remarks");
            }
        }

        private string _Comment;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string Comment
        {
            get
            {
                return this._Comment;
            }
            set
            {
                this.ReportPropertyChanging("Comment");
                // Optional text, accepted when null, and left null by the factory.
                this._Comment = StructuralObject.SetValidValue(value, true, "Comment");
                this.ReportPropertyChanged("Comment");
            }
        }

        private string _SendToEmployee;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string SendToEmployee
        {
            get
            {
                return this._SendToEmployee;
            }
            set
            {
                this.ReportPropertyChanging("SendToEmployee");
                // Optional string: null is allowed, and the factory does not set it.
                this._SendToEmployee = StructuralObject.SetValidValue(value, true, "SendToEmployee");
                this.ReportPropertyChanged("SendToEmployee");
            }
        }

        /// <summary>
        /// Optional timestamp that only OrderCloudServer has; OrderRecorder has no matching
        /// property.
        /// </summary>
        private Nullable<global::System.DateTime> _Date;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.DateTime> Date
        {
            get
            {
                return this._Date;
            }
            set
            {
                this.ReportPropertyChanging("Date");
                // The value is stored as passed, with no conversion between time zones or DateTime
                // kinds.
                this._Date = StructuralObject.SetValidValue(value, "Date");
                this.ReportPropertyChanged("Date");
            }
        }
    }
    
    /// <summary>
    /// Follows the same entity pattern as OrderCloudServer: a Guid key guarded against no-op
    /// changes, required strings that throw on null, and optional nullable strings.
    /// </summary>
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityType(NamespaceName="FENVEZACustomersModel", Name="OrderRecorder")]
    public class OrderRecorder : EntityObject
    {
        /// <summary>
        /// Sets the ten non-nullable properties through their setters, so a null string argument
        /// throws a ConstraintException. Remarks, Comment and SendToEmployee are left null, and the
        /// result is detached until it is added to a context.
        /// </summary>
        public static OrderRecorder CreateOrderRecorder(global::System.Guid id, string companyName, string address, string contactPerson, string email, string location, string language, string deviceID, string wireless, int nrOfCams)
        {
            return new OrderRecorder
				{
					ID = id,
					CompanyName = companyName,
					Address = address,
					ContactPerson = contactPerson, 
					Email = email,
					Location = location,
					Language = language,
					DeviceID = deviceID,
					Wireless = wireless,
					NrOfCams = nrOfCams
				};
        }

        /// <summary>
        /// Key field. The Guid comes from the caller of CreateOrderRecorder; this class does not
        /// generate one.
        /// </summary>
        private global::System.Guid _ID;
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                // As in OrderCloudServer, skipping an unchanged key avoids reporting a key
                // modification to the change tracker.
                if (this._ID != value)
                {
                    this.ReportPropertyChanging("ID");
                    this._ID = StructuralObject.SetValidValue(value, "ID");
                    this.ReportPropertyChanged("ID");
                }
            }
        }

        private string _CompanyName;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string CompanyName
        {
            get
            {
                return this._CompanyName;
            }
            set
            {
                this.ReportPropertyChanging("CompanyName");
                // The false flag makes null throw a ConstraintException; empty text passes.
                this._CompanyName = StructuralObject.SetValidValue(value, false, "CompanyName");
                this.ReportPropertyChanged("CompanyName");
            }
        }

        private string _Address;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Address
        {
            get
            {
                return this._Address;
            }
            set
            {
                this.ReportPropertyChanging("Address");
                // Separate from OrderCloudServer.Address: the two entities store their addresses
                // independently under the same non-null rule.
                this._Address = StructuralObject.SetValidValue(value, false, "Address");
                this.ReportPropertyChanged("Address");
            }
        }

        private string _ContactPerson;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string ContactPerson
        {
            get
            {
                return this._ContactPerson;
            }
            set
            {
                this.ReportPropertyChanging("ContactPerson");
                this._ContactPerson = StructuralObject.SetValidValue(value, false, "ContactPerson");
                this.ReportPropertyChanged("ContactPerson");
            }
        }

        private string _Email;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Email
        {
            get
            {
                return this._Email;
            }
            set
            {
                this.ReportPropertyChanging("Email");
                // Only null is rejected; the text is not checked for e-mail syntax.
                this._Email = StructuralObject.SetValidValue(value, false, "Email");
                this.ReportPropertyChanged("Email");
            }
        }

        private string _Location;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Location
        {
            get
            {
                return this._Location;
            }
            set
            {
                this.ReportPropertyChanging("Location");
                // Required string; any non-null value, including an empty one, is accepted.
                this._Location = StructuralObject.SetValidValue(value, false, "Location");
                this.ReportPropertyChanged("Location");
            }
        }

        private string _Language;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Language
        {
            get
            {
                return this._Language;
            }
            set
            {
                this.ReportPropertyChanging("Language");
                // No list of allowed values is checked: any non-null string is stored.
                this._Language = StructuralObject.SetValidValue(value, false, "Language");
                this.ReportPropertyChanged("Language");
            }
        }

        private string _DeviceID;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string DeviceID
        {
            get
            {
                return this._DeviceID;
            }
            set
            {
                this.ReportPropertyChanging("DeviceID");
                // Required text with no uniqueness or format check in this class, so two recorders
                // may hold the same DeviceID.
                this._DeviceID = StructuralObject.SetValidValue(value, false, "DeviceID");
                this.ReportPropertyChanged("DeviceID");
            }
        }

        private string _Wireless;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Wireless
        {
            get
            {
                return this._Wireless;
            }
            set
            {
                this.ReportPropertyChanging("Wireless");
                // Held as a string rather than a bool, so any non-null text is kept, and this
                // class gives no meaning to particular values.
                this._Wireless = StructuralObject.SetValidValue(value, false, "Wireless");
                this.ReportPropertyChanged("Wireless");
            }
        }

        private int _NrOfCams;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int NrOfCams
        {
            get
            {
                return this._NrOfCams;
            }
            set
            {
                this.ReportPropertyChanging("NrOfCams");
                // No range check: 0 or negative camera counts pass SetValidValue unchanged.
                this._NrOfCams = StructuralObject.SetValidValue(value, "NrOfCams");
                this.ReportPropertyChanged("NrOfCams");
            }
        }

        private string _Remarks;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string Remarks
        {
            get
            {
                return this._Remarks;
            }
            set
            {
                this.ReportPropertyChanging("Remarks");
                // The true argument marks this as nullable, so null is stored and the factory
                // leaves it unset.
                this._Remarks = StructuralObject.SetValidValue(value, true, "Remarks");
                this.ReportPropertyChanged("Remarks");
            }
        }

        private string _Comment;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string Comment
        {
            get
            {
                return this._Comment;
            }
            set
            {
                this.ReportPropertyChanging("Comment");
                // Optional text; null clears it.
                this._Comment = StructuralObject.SetValidValue(value, true, "Comment");
                this.ReportPropertyChanged("Comment");
            }
        }

        private string _SendToEmployee;
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string SendToEmployee
        {
            get
            {
                return this._SendToEmployee;
            }
            set
            {
                this.ReportPropertyChanging("SendToEmployee");
                // Optional like Remarks and Comment: null is accepted, and this is the last
                // property of OrderRecorder.
                this._SendToEmployee = StructuralObject.SetValidValue(value, true, "SendToEmployee");
                this.ReportPropertyChanged("SendToEmployee");
            }
        }
    }
}
