/*
 * Defines Site as an Entity Framework entity keyed by SiteId, carrying a required Name, an
 * optional update time, optional customer and domain fields, four required URL strings and a
 * boolean flag. Every mapped setter follows the same pattern: partial Changing hook,
 * change-tracker report, SetValidValue check, report, then Changed hook, and only the key skips
 * reassigning the same value. The class also implements ISyncable and exposes SiteId as the
 * read-only UniqueId. CreateSite sets only the key and Name; the URL fields start as empty
 * strings, so a new Site already holds non-null values for them.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    [EdmEntityType(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "Site")]
    [global::System.Serializable]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Diagnostics.DebuggerDisplay("Name = {Name}, SiteId = {SiteId}")]
    public partial class Site : EntityObject, ISyncable
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Site object.
        /// </summary>
        /// <param name="siteId">Initial value of the SiteId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static Site CreateSite(System.Guid siteId, string name)
        {
            // CreateSite leaves LastUpdated and the customer and domain fields null and keeps the
            // URL fields at their initial values; a null name throws ConstraintException in the
            // Name setter.
            Site site = new Site();
            site.SiteId = siteId;
            site.Name = name;
            return site;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public System.Guid SiteId
        {
            get
            {
                return _SiteId;
            }
            set
            {
                // Equality guard: the key is reported as changing only when it really differs.
                if (_SiteId != value)
                {
                    OnSiteIdChanging(value);
                    ReportPropertyChanging("SiteId");
                    _SiteId = StructuralObject.SetValidValue(value, "SiteId");
                    ReportPropertyChanged("SiteId");
                    OnSiteIdChanged();
                }
            }
        }
        private System.Guid _SiteId;
        partial void OnSiteIdChanging(System.Guid value);
        partial void OnSiteIdChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // Passing false here rejects null with ConstraintException; empty strings pass.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            set
            {
                OnLastUpdatedChanging(value);
                ReportPropertyChanging("LastUpdated");
                // LastUpdated is never stamped by this class itself; it changes only when a caller
                // assigns it.
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
                OnLastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        partial void OnLastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void OnLastUpdatedChanged();

        /// <summary>
        /// CustomerId and CustomerName are set independently; no setter keeps the two consistent
        /// with each other.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<Guid> CustomerId
        {
            get
            {
                return _CustomerId;
            }
            set
            {
                OnCustomerIdChanging(value);
                ReportPropertyChanging("CustomerId");
                _CustomerId = StructuralObject.SetValidValue(value, "CustomerId");
                ReportPropertyChanged("CustomerId");
                OnCustomerIdChanged();
            }
        }
        private Nullable<Guid> _CustomerId;
        partial void OnCustomerIdChanging(Nullable<Guid> value);
        partial void OnCustomerIdChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string CustomerName
        {
            get
            {
                return _CustomerName;
            }
            set
            {
                OnCustomerNameChanging(value);
                ReportPropertyChanging("CustomerName");
                _CustomerName = StructuralObject.SetValidValue(value, true, "CustomerName");
                ReportPropertyChanged("CustomerName");
                OnCustomerNameChanged();
            }
        }
        private string _CustomerName;
        partial void OnCustomerNameChanging(string value);
        partial void OnCustomerNameChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string DomainName
        {
            get
            {
                return _DomainName;
            }
            set
            {
                OnDomainNameChanging(value);
                ReportPropertyChanging("DomainName");
                // DomainName, like CustomerName and DomainConnectionString, is a nullable string,
                // so null is stored as given.
                _DomainName = StructuralObject.SetValidValue(value, true, "DomainName");
                ReportPropertyChanged("DomainName");
                OnDomainNameChanged();
            }
        }
        private string _DomainName;
        partial void OnDomainNameChanging(string value);
        partial void OnDomainNameChanged();
    
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string DomainConnectionString
        {
            get
            {
                return _DomainConnectionString;
            }
            set
            {
                OnDomainConnectionStringChanging(value);
                ReportPropertyChanging("DomainConnectionString");
                // DomainConnectionString carries a DataMember attribute, so it is written out by
                // data contract serialization like every other mapped member.
                _DomainConnectionString = StructuralObject.SetValidValue(value, true, "DomainConnectionString");
                ReportPropertyChanged("DomainConnectionString");
                OnDomainConnectionStringChanged();
            }
        }
        private string _DomainConnectionString;
        partial void OnDomainConnectionStringChanging(string value);
        partial void OnDomainConnectionStringChanged();

        /// <summary>
        /// UiUrl and the next three URL properties are mapped as non-nullable; assigning null
        /// throws ConstraintException after the Changing hook and ReportPropertyChanging have run,
        /// and the old value stays in the field.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string UiUrl
        {
            get
            {
                return _UiUrl;
            }
            set
            {
                OnUiUrlChanging(value);
                ReportPropertyChanging("UiUrl");
                // Only null is rejected; the text is not checked as a well-formed URL.
                _UiUrl = StructuralObject.SetValidValue(value, false, "UiUrl");
                ReportPropertyChanged("UiUrl");
                OnUiUrlChanged();
            }
        }
        /// <summary>
        /// Starts as an empty string so a Site created without setting this member already holds a
        /// non-null value; the field initializer writes directly, so no hook or change report runs
        /// for it.
        /// </summary>
        private string _UiUrl = "";
        partial void OnUiUrlChanging(string value);
        partial void OnUiUrlChanged();

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string CentrumApiUrl
        {
            get
            {
                return _CentrumApiUrl;
            }
            set
            {
                OnCentrumApiUrlChanging(value);
                ReportPropertyChanging("CentrumApiUrl");
                _CentrumApiUrl = StructuralObject.SetValidValue(value, false, "CentrumApiUrl");
                ReportPropertyChanged("CentrumApiUrl");
                OnCentrumApiUrlChanged();
            }
        }

        /// <summary>
        /// Same non-null initial value as _UiUrl, for the same reason.
        /// </summary>
        private string _CentrumApiUrl = "";
        partial void OnCentrumApiUrlChanging(string value);
        partial void OnCentrumApiUrlChanged();

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string ReviewApiUrl
        {
            get
            {
                return _ReviewApiUrl;
            }
            set
            {
                OnReviewApiUrlChanging(value);
                ReportPropertyChanging("ReviewApiUrl");
                _ReviewApiUrl = StructuralObject.SetValidValue(value, false, "ReviewApiUrl");
                ReportPropertyChanged("ReviewApiUrl");
                OnReviewApiUrlChanged();
            }
        }
        /// <summary>
        /// Same non-null initial value as _UiUrl.
        /// </summary>
        private string _ReviewApiUrl = "";
        partial void OnReviewApiUrlChanging(string value);
        partial void OnReviewApiUrlChanged();

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string AuthorityUrl
        {
            get
            {
                return _AuthorityUrl;
            }
            set
            {
                OnAuthorityUrlChanging(value);
                ReportPropertyChanging("AuthorityUrl");
                _AuthorityUrl = StructuralObject.SetValidValue(value, false, "AuthorityUrl");
                ReportPropertyChanged("AuthorityUrl");
                OnAuthorityUrlChanged();
            }
        }
        /// <summary>
        /// Same non-null initial value as _UiUrl.
        /// </summary>
        private string _AuthorityUrl = "";
        partial void OnAuthorityUrlChanging(string value);
        partial void OnAuthorityUrlChanged();

        /// <summary>
        /// Non-nullable bool that starts false on a new instance; the value-type SetValidValue
        /// overload just returns it.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool IsActiveSwagger
        {
            get
            {
                return _IsActiveSwagger;
            }
            set
            {
                OnIsActiveSwaggerChanging(value);
                ReportPropertyChanging("IsActiveSwagger");
                _IsActiveSwagger = StructuralObject.SetValidValue(value, "IsActiveSwagger");
                ReportPropertyChanged("IsActiveSwagger");
                OnIsActiveSwaggerChanged();
            }
        }
        private bool _IsActiveSwagger;
        partial void OnIsActiveSwaggerChanging(bool value);
        partial void OnIsActiveSwaggerChanged();
        #endregion

        /// <summary>
        /// UniqueId mirrors SiteId and has no EdmScalarProperty or DataMember attribute, so it is
        /// neither mapped to a column nor included in data contract serialization.
        /// </summary>
        public Guid UniqueId
        {
            get { return SiteId; }
            // Assignment is refused with NotSupportedException; changing SiteId is the only way to
            // change the value read back here.
            set { throw new NotSupportedException(); }
        }
    }
}
