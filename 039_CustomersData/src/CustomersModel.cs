/*
 * Defines Entity Framework entity types for membership, external-login and role rows, and complex
 * types for license usage per customer and per distributor. Each type keeps its values in private
 * fields. Every property setter calls ReportPropertyChanging, then StructuralObject.SetValidValue,
 * then ReportPropertyChanged, so change tracking sees the old value before each write and the new
 * one after it. The static Create methods fill only the non-nullable properties, and they do it
 * through those same setters. The class attributes map each type into the model namespace and mark
 * it for both binary and data contract serialization, with IsReference=true so an object reached
 * twice is serialized once.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;

    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="webpages_Membership")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class webpages_Membership : EntityObject
    {
        /// <summary>
        /// Every field starts at its CLR default: zero for the two int fields and null for the
        /// strings and Nullable values. So a new instance holds a null Password and PasswordSalt
        /// until they are assigned.
        /// </summary>
        private int _UserId;
        private Nullable<global::System.DateTime> _CreateDate;
        private string _ConfirmationToken;
        private Nullable<bool> _IsConfirmed;
        private Nullable<global::System.DateTime> _LastPasswordFailureDate;
        private int _PasswordFailuresSinceLastSuccess;
        private string _Password;
        private Nullable<global::System.DateTime> _PasswordChangedDate;
        private string _PasswordSalt;
        private string _PasswordVerificationToken;
        private Nullable<global::System.DateTime> _PasswordVerificationTokenExpirationDate;

        /// <summary>
        /// Create a new webpages_Membership object.
        /// </summary>
        /// <param name="userId">Initial value of UserId.</param>
        /// <param name="passwordFailuresSinceLastSuccess">Initial value of PasswordFailuresSinceLastSuccess.</param>
        /// <param name="password">Initial value of Password.</param>
        /// <param name="passwordSalt">Initial value of PasswordSalt.</param>
        public static webpages_Membership Createwebpages_Membership(int userId, int passwordFailuresSinceLastSuccess, string password, string passwordSalt)
        {
            // Assigning through the properties rather than the fields runs SetValidValue. A null
            // password or passwordSalt therefore throws here, not later. CreateDate, IsConfirmed,
            // the tokens and the other dates stay null.
            webpages_Membership webpages_Membership = new webpages_Membership();
            webpages_Membership.UserId = userId;
            webpages_Membership.PasswordFailuresSinceLastSuccess = passwordFailuresSinceLastSuccess;
            webpages_Membership.Password = password;
            webpages_Membership.PasswordSalt = passwordSalt;
            return webpages_Membership;
        }

        /// <summary>
        /// DataMemberAttribute puts the property in the data contract. EntityKeyProperty=true makes
        /// UserId this entity's key, and like every key property in these classes its setter is
        /// guarded against equal values.
        /// </summary>
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public int UserId
        {
            get
            {
                return this._UserId;
            }
            set
            {
                // Skips both notifications when the value is unchanged. Entity Framework refuses a
                // change report for a key property of an entity that already has a key, so
                // reassigning the same id stays harmless.
                if (this._UserId != value)
                {
                    // Changing must be reported before the field is written so the tracker can
                    // record the original value. Changed is reported after the write so the
                    // property is then seen as modified.
                    this.ReportPropertyChanging("UserId");
                    // For a value type, SetValidValue returns its argument as is, so this is
                    // effectively a plain assignment.
                    this._UserId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("UserId");
                }
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.DateTime> CreateDate
        {
            get
            {
                return this._CreateDate;
            }
            set
            {
                // Non-key setters have no equality guard: every assignment, even of the current
                // value, raises both notifications.
                this.ReportPropertyChanging("CreateDate");
                this._CreateDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CreateDate");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public string ConfirmationToken
        {
            get
            {
                return this._ConfirmationToken;
            }
            set
            {
                this.ReportPropertyChanging("ConfirmationToken");
                // The second argument true lets SetValidValue accept null, matching
                // IsNullable=true. String properties declared non-nullable pass false instead.
                this._ConfirmationToken = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("ConfirmationToken");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<bool> IsConfirmed
        {
            get
            {
                return this._IsConfirmed;
            }
            set
            {
                this.ReportPropertyChanging("IsConfirmed");
                // A Nullable<bool> has three states: null until a value is stored, then true or
                // false.
                this._IsConfirmed = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IsConfirmed");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.DateTime> LastPasswordFailureDate
        {
            get
            {
                return this._LastPasswordFailureDate;
            }
            set
            {
                this.ReportPropertyChanging("LastPasswordFailureDate");
                this._LastPasswordFailureDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("LastPasswordFailureDate");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public int PasswordFailuresSinceLastSuccess
        {
            get
            {
                return this._PasswordFailuresSinceLastSuccess;
            }
            set
            {
                this.ReportPropertyChanging("PasswordFailuresSinceLastSuccess");
                // SetValidValue accepts any int here, negatives included. Nothing in this class
                // increments or resets the count.
                this._PasswordFailuresSinceLastSuccess = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PasswordFailuresSinceLastSuccess");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string Password
        {
            get
            {
                return this._Password;
            }
            set
            {
                this.ReportPropertyChanging("Password");
                // Passing false makes SetValidValue throw ConstraintException on null, so Password
                // can never be set to null through this property.
                this._Password = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Password");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.DateTime> PasswordChangedDate
        {
            get
            {
                return this._PasswordChangedDate;
            }
            set
            {
                this.ReportPropertyChanging("PasswordChangedDate");
                this._PasswordChangedDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PasswordChangedDate");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string PasswordSalt
        {
            get
            {
                return this._PasswordSalt;
            }
            set
            {
                this.ReportPropertyChanging("PasswordSalt");
                // Same non-null rule as Password. The passwordSalt argument of
                // Createwebpages_Membership arrives here.
                this._PasswordSalt = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("PasswordSalt");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public string PasswordVerificationToken
        {
            get
            {
                return this._PasswordVerificationToken;
            }
            set
            {
                this.ReportPropertyChanging("PasswordVerificationToken");
                // Nullable string, like ConfirmationToken. It is stored separately from
                // PasswordVerificationTokenExpirationDate, and nothing here ties the two together.
                this._PasswordVerificationToken = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("PasswordVerificationToken");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.DateTime> PasswordVerificationTokenExpirationDate
        {
            get
            {
                return this._PasswordVerificationTokenExpirationDate;
            }
            set
            {
                this.ReportPropertyChanging("PasswordVerificationTokenExpirationDate");
                this._PasswordVerificationTokenExpirationDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PasswordVerificationTokenExpirationDate");
            }
        }
    }

    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="webpages_OAuthMembership")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class webpages_OAuthMembership : EntityObject
    {
        /// <summary>
        /// _Provider and _ProviderUserId together form the composite key. _UserId is an ordinary
        /// non-key column.
        /// </summary>
        private string _Provider;
        private string _ProviderUserId;
        private int _UserId;

        /// <summary>
        /// Create a new webpages_OAuthMembership object.
        /// </summary>
        /// <param name="provider">Initial value of Provider.</param>
        /// <param name="providerUserId">Initial value of ProviderUserId.</param>
        /// <param name="userId">Initial value of UserId.</param>
        public static webpages_OAuthMembership Createwebpages_OAuthMembership(string provider, string providerUserId, int userId)
        {
            // All three values are required. The two key strings go through SetValidValue with
            // isNullable false, so a null for either throws.
            webpages_OAuthMembership webpages_OAuthMembership = new webpages_OAuthMembership();
            webpages_OAuthMembership.Provider = provider;
            webpages_OAuthMembership.ProviderUserId = providerUserId;
            webpages_OAuthMembership.UserId = userId;
            return webpages_OAuthMembership;
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public string Provider
        {
            get
            {
                return this._Provider;
            }
            set
            {
                // String != compares content ordinally. Assigning an equal string is a no-op, but
                // a value that differs only in letter case counts as a change and is reported.
                if (this._Provider != value)
                {
                    this.ReportPropertyChanging("Provider");
                    this._Provider = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("Provider");
                }
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public string ProviderUserId
        {
            get
            {
                return this._ProviderUserId;
            }
            set
            {
                // Same guard as Provider. Both key parts should be set before the entity gets a
                // key, because changing either one afterwards is refused.
                if (this._ProviderUserId != value)
                {
                    this.ReportPropertyChanging("ProviderUserId");
                    this._ProviderUserId = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("ProviderUserId");
                }
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public int UserId
        {
            get
            {
                return this._UserId;
            }
            set
            {
                // Unlike the UserId of webpages_Membership, this UserId is not a key. Its setter
                // has no guard and reports every assignment.
                this.ReportPropertyChanging("UserId");
                this._UserId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("UserId");
            }
        }
    }

    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="webpages_Roles")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class webpages_Roles : EntityObject
    {
        /// <summary>
        /// _RoleId backs the key and _RoleName a required string. Both start at their defaults, 0
        /// and null.
        /// </summary>
        private int _RoleId;
        private string _RoleName;

        /// <summary>
        /// Create a new webpages_Roles object.
        /// </summary>
        /// <param name="roleId">Initial value of RoleId.</param>
        /// <param name="roleName">Initial value of RoleName.</param>
        public static webpages_Roles Createwebpages_Roles(int roleId, string roleName)
        {
            // roleName must be non-null or the RoleName setter throws. roleId goes through the
            // guarded key setter, so passing 0 on a fresh instance skips the notifications,
            // because the field already holds 0.
            webpages_Roles webpages_Roles = new webpages_Roles();
            webpages_Roles.RoleId = roleId;
            webpages_Roles.RoleName = roleName;
            return webpages_Roles;
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public int RoleId
        {
            get
            {
                return this._RoleId;
            }
            set
            {
                if (this._RoleId != value)
                {
                    this.ReportPropertyChanging("RoleId");
                    this._RoleId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("RoleId");
                }
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string RoleName
        {
            get
            {
                return this._RoleName;
            }
            set
            {
                this.ReportPropertyChanging("RoleName");
                // Required string: null throws ConstraintException, the same rule as Password.
                this._RoleName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("RoleName");
            }
        }
    }

    [EdmComplexTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="LicenseUsagePerCustomerResult")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class LicenseUsagePerCustomerResult : ComplexObject
    {
        /// <summary>
        /// All eight fields are nullable. A plain new instance already satisfies every
        /// IsNullable=true attribute, and the class has no Create method.
        /// </summary>
        private string _CustomerName;
        private Nullable<global::System.Guid> _DistributorId;
        private Nullable<int> _OrderYear;
        private Nullable<int> _OrderMonth;
        private Nullable<int> _Units;
        private Nullable<global::System.Guid> _CustomerId;
        private string _Address;
        private Nullable<double> _DiscountLevel;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public string CustomerName
        {
            get
            {
                return this._CustomerName;
            }
            set
            {
                // On a ComplexObject, the change reports are forwarded to the owning entity when
                // there is one. A standalone instance only raises its own events and updates the
                // field.
                this.ReportPropertyChanging("CustomerName");
                this._CustomerName = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("CustomerName");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Guid> DistributorId
        {
            get
            {
                return this._DistributorId;
            }
            set
            {
                this.ReportPropertyChanging("DistributorId");
                this._DistributorId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DistributorId");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<int> OrderYear
        {
            get
            {
                return this._OrderYear;
            }
            set
            {
                this.ReportPropertyChanging("OrderYear");
                this._OrderYear = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("OrderYear");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<int> OrderMonth
        {
            get
            {
                return this._OrderMonth;
            }
            set
            {
                this.ReportPropertyChanging("OrderMonth");
                this._OrderMonth = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("OrderMonth");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<int> Units
        {
            get
            {
                return this._Units;
            }
            set
            {
                this.ReportPropertyChanging("Units");
                // A null Units stays null and is kept distinct from zero.
                this._Units = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Units");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Guid> CustomerId
        {
            get
            {
                return this._CustomerId;
            }
            set
            {
                this.ReportPropertyChanging("CustomerId");
                this._CustomerId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CustomerId");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public string Address
        {
            get
            {
                return this._Address;
            }
            set
            {
                this.ReportPropertyChanging("Address");
                this._Address = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Address");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<double> DiscountLevel
        {
            get
            {
                return this._DiscountLevel;
            }
            set
            {
                this.ReportPropertyChanging("DiscountLevel");
                // Nullable double with no range check: any value, including NaN or a negative
                // number, is stored as given.
                this._DiscountLevel = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DiscountLevel");
            }
        }
    }

    [EdmComplexTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="LicenseUsagePerDistributorResult")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class LicenseUsagePerDistributorResult : ComplexObject
    {
        /// <summary>
        /// Unlike the per-customer type, this one has a required DistributorName, so it gets a
        /// Create method that takes it.
        /// </summary>
        private string _DistributorName;
        private Nullable<int> _OrderYear;
        private Nullable<int> _OrderMonth;
        private Nullable<int> _Units;
        private Nullable<global::System.Guid> _DistributorId;

        /// <summary>
        /// Create a new LicenseUsagePerDistributorResult object.
        /// </summary>
        /// <param name="distributorName">Initial value of DistributorName.</param>
        public static LicenseUsagePerDistributorResult CreateLicenseUsagePerDistributorResult(string distributorName)
        {
            // Only DistributorName is set. OrderYear, OrderMonth, Units and DistributorId stay
            // null.
            LicenseUsagePerDistributorResult licenseUsagePerDistributorResult = new LicenseUsagePerDistributorResult();
            licenseUsagePerDistributorResult.DistributorName = distributorName;
            return licenseUsagePerDistributorResult;
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string DistributorName
        {
            get
            {
                return this._DistributorName;
            }
            set
            {
                this.ReportPropertyChanging("DistributorName");
                // Passing false makes a null distributorName throw ConstraintException, whether it
                // comes through this setter directly or through
                // CreateLicenseUsagePerDistributorResult.
                this._DistributorName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("DistributorName");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<int> OrderYear
        {
            get
            {
                return this._OrderYear;
            }
            set
            {
                this.ReportPropertyChanging("OrderYear");
                this._OrderYear = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("OrderYear");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<int> OrderMonth
        {
            get
            {
                return this._OrderMonth;
            }
            set
            {
                this.ReportPropertyChanging("OrderMonth");
                this._OrderMonth = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("OrderMonth");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<int> Units
        {
            get
            {
                return this._Units;
            }
            set
            {
                this.ReportPropertyChanging("Units");
                this._Units = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Units");
            }
        }

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Guid> DistributorId
        {
            get
            {
                return this._DistributorId;
            }
            set
            {
                // Same unguarded pattern as the other non-key properties: each write raises both
                // notifications, even if the value is unchanged.
                this.ReportPropertyChanging("DistributorId");
                this._DistributorId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DistributorId");
            }
        }
    }
}
