/*
 * Defines Entity Framework entity classes derived from EntityObject for an order view row, a
 * person with login and lockout fields, a product, and a product's price in one currency.
 * Attributes map each class to an entity type in the conceptual model and mark it for
 * data-contract serialization with object references preserved. Every mapped scalar property
 * stores into a private field through StructuralObject.SetValidValue, placed between
 * ReportPropertyChanging and ReportPropertyChanged so change tracking sees each assignment. Static
 * Create methods fill the non-nullable properties of a new instance. Navigation properties read
 * and write related entities through the RelationshipManager by relationship and role name.
 * OrderView also derives display text, a short identifier and an hour count by parsing its
 * Description, and Person checks role membership by scanning its Roles collection.
 */
namespace Customers.Data
{
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;
    using global::System;
    using global::System.ComponentModel;
    using global::System.Linq;
    using global::System.Xml.Serialization;
    
    
    
    /// <SUMMARY>
    /// No Metadata Documentation available.
    /// </SUMMARY>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="OrderView")]
    public class OrderView : EntityObject
    {
        /// <summary>
        /// Separator shared by ExamId and DescriptionString. Text is cut only at a space, hyphen
        /// and space, so a hyphen with no spaces around it, as in "A-B", stays inside one piece.
        /// </summary>
        private static string[] splitters = new string[] { " - " };

        /// <summary>
        /// Create a new OrderView object.
        /// </summary>
        /// <param name="orderNo">Initial value of the OrderNo property.</param>
        /// <param name="orderDate">Initial value of the OrderDate property.</param>
        /// <param name="currencyId">Initial value of the CurrencyId property.</param>
        /// <param name="systemId">Initial value of the SystemId property.</param>
        /// <param name="madeBy">Initial value of the MadeBy property.</param>
        /// <param name="distributorName">Initial value of the DistributorName property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="address">Initial value of the Address property.</param>
        /// <param name="certificateSubject">Initial value of the CertificateSubject property.</param>
        /// <param name="productUnitPrice">Initial value of the ProductUnitPrice property.</param>
        /// <param name="productName">Initial value of the ProductName property.</param>
        /// <param name="distributorId">Initial value of the DistributorId property.</param>
        /// <param name="customerId">Initial value of the CustomerId property.</param>
        public static OrderView CreateOrderView(int orderNo, global::System.DateTime orderDate, int currencyId, global::System.Guid systemId, string madeBy, string distributorName, string name, string address, string certificateSubject, decimal productUnitPrice, string productName, global::System.Guid distributorId, global::System.Guid customerId)
        {
            // Sets exactly the thirteen properties marked as entity key members, which are also
            // all the non-nullable ones. OrderTotal, DistributorLogo, OrderYear and Description
            // stay null, and CurrentOrderType keeps its default. Passing null for any string
            // argument fails in that property's setter, which rejects null.
            OrderView orderView = new OrderView();
            orderView.OrderNo = orderNo;
            orderView.OrderDate = orderDate;
            orderView.CurrencyId = currencyId;
            orderView.SystemId = systemId;
            orderView.MadeBy = madeBy;
            orderView.DistributorName = distributorName;
            orderView.Name = name;
            orderView.Address = address;
            orderView.CertificateSubject = certificateSubject;
            orderView.ProductUnitPrice = productUnitPrice;
            orderView.ProductName = productName;
            orderView.DistributorId = distributorId;
            orderView.CustomerId = customerId;
            return orderView;
        }

        #region Primitive Properties
    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int OrderNo
        {
            get
            {
                return _OrderNo;
            }
            set
            {
                // Key members compare before writing, so assigning the value a key already holds
                // raises no change notifications. Non-key setters such as OrderTotal below skip
                // this check and report a change on every assignment.
                if (_OrderNo != value)
                {
                    // Changing is reported before the field is overwritten and Changed after it,
                    // with the same property name both times, so change tracking can see the old
                    // value and then the new one.
                    ReportPropertyChanging("OrderNo");
                    _OrderNo = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("OrderNo");
                }
            }
        }
        private int _OrderNo;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.DateTime OrderDate
        {
            get
            {
                return _OrderDate;
            }
            set
            {
                // DateTime equality compares ticks and ignores Kind, so assigning the same instant
                // with a different Kind counts as unchanged and is not reported.
                if (_OrderDate != value)
                {
                    ReportPropertyChanging("OrderDate");
                    _OrderDate = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("OrderDate");
                }
            }
        }
        private global::System.DateTime _OrderDate;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> OrderTotal
        {
            get
            {
                return _OrderTotal;
            }
            set
            {
                // There is no equality guard, so setting OrderTotal to its current value,
                // including null to null, still reports a change.
                ReportPropertyChanging("OrderTotal");
                _OrderTotal = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OrderTotal");
            }
        }
        /// <summary>
        /// Null when no total is stored. OrderTotalString needs this to hold a value.
        /// </summary>
        private Nullable<int> _OrderTotal;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int CurrencyId
        {
            get
            {
                return _CurrencyId;
            }
            set
            {
                // CurrencyId is also read by OrderTotalString to pick the currency used to format
                // the total.
                if (_CurrencyId != value)
                {
                    ReportPropertyChanging("CurrencyId");
                    _CurrencyId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CurrencyId");
                }
            }
        }
        private int _CurrencyId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid SystemId
        {
            get
            {
                return _SystemId;
            }
            set
            {
                if (_SystemId != value)
                {
                    ReportPropertyChanging("SystemId");
                    _SystemId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SystemId");
                }
            }
        }
        private global::System.Guid _SystemId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public string MadeBy
        {
            get
            {
                return _MadeBy;
            }
            set
            {
                // Strings are compared by value with !=, so a different string instance with the
                // same characters counts as unchanged and nothing is reported.
                if (_MadeBy != value)
                {
                    ReportPropertyChanging("MadeBy");
                    // The false argument marks the property as non-nullable, so assigning null
                    // throws a ConstraintException instead of storing null.
                    _MadeBy = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("MadeBy");
                }
            }
        }
        private string _MadeBy;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public string DistributorName
        {
            get
            {
                return _DistributorName;
            }
            set
            {
                if (_DistributorName != value)
                {
                    ReportPropertyChanging("DistributorName");
                    _DistributorName = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("DistributorName");
                }
            }
        }
        private string _DistributorName;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public byte[] DistributorLogo
        {
            get
            {
                return StructuralObject.GetValidValue(_DistributorLogo);
            }
            set
            {
                ReportPropertyChanging("DistributorLogo");
                // True allows null, so the logo can be cleared. The setter reports a change even
                // when the same array is assigned again.
                _DistributorLogo = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("DistributorLogo");
            }
        }
        private byte[] _DistributorLogo;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name != value)
                {
                    ReportPropertyChanging("Name");
                    _Name = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("Name");
                }
            }
        }
        private string _Name;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public string Address
        {
            get
            {
                return _Address;
            }
            set
            {
                if (_Address != value)
                {
                    ReportPropertyChanging("Address");
                    _Address = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("Address");
                }
            }
        }
        private string _Address;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public string CertificateSubject
        {
            get
            {
                return _CertificateSubject;
            }
            set
            {
                if (_CertificateSubject != value)
                {
                    ReportPropertyChanging("CertificateSubject");
                    _CertificateSubject = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("CertificateSubject");
                }
            }
        }
        private string _CertificateSubject;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public decimal ProductUnitPrice
        {
            get
            {
                return _ProductUnitPrice;
            }
            set
            {
                // Decimal equality ignores trailing zeros, so assigning 10.00 after 10.0 counts as
                // unchanged. Nothing is reported, and the field keeps the scale of the first
                // value.
                if (_ProductUnitPrice != value)
                {
                    ReportPropertyChanging("ProductUnitPrice");
                    _ProductUnitPrice = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ProductUnitPrice");
                }
            }
        }
        private decimal _ProductUnitPrice;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                if (_ProductName != value)
                {
                    ReportPropertyChanging("ProductName");
                    _ProductName = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("ProductName");
                }
            }
        }
        private string _ProductName;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid DistributorId
        {
            get
            {
                return _DistributorId;
            }
            set
            {
                if (_DistributorId != value)
                {
                    ReportPropertyChanging("DistributorId");
                    _DistributorId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("DistributorId");
                }
            }
        }
        private global::System.Guid _DistributorId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid CustomerId
        {
            get
            {
                return _CustomerId;
            }
            set
            {
                if (_CustomerId != value)
                {
                    ReportPropertyChanging("CustomerId");
                    _CustomerId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CustomerId");
                }
            }
        }
        private global::System.Guid _CustomerId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> OrderYear
        {
            get
            {
                return _OrderYear;
            }
            set
            {
                ReportPropertyChanging("OrderYear");
                // OrderYear is nullable and unguarded like OrderTotal, so every assignment reports
                // a change.
                _OrderYear = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OrderYear");
            }
        }
        private Nullable<int> _OrderYear;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                // Nullable. ExamId, DescriptionString and Duration read it, and each returns an
                // empty string or 0 when it is null or empty.
                _Description = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Description");
            }
        }
        private string _Description;
        #endregion

        /// <summary>
        /// OrderTotalString is not mapped and has no DataMember attribute, so change tracking
        /// ignores it and the data-contract serializer does not write it. It is recomputed on every
        /// read.
        /// </summary>
        public string OrderTotalString
        {
            get
            {
                // OrderTotal.Value throws InvalidOperationException when the total is null, so
                // this should only be read for rows that have a total. CurrencyId chooses the
                // Currency that does the formatting.
                return new Currency(this.CurrencyId).GetFormattedCurrencyString(this.OrderTotal.Value);
            }
        }

        /// <summary>
        /// Builds a short identifier from the leading pieces of Description split at " - ". How
        /// many pieces are found decides which of them are used.
        /// </summary>
        public string ExamId
        {
            get
            {
                // A null or empty Description returns an empty string before any splitting
                // happens.
                if (string.IsNullOrEmpty(this.Description)) return string.Empty;

                // StringSplitOptions.None keeps empty pieces. For example, " - A" gives an empty
                // first piece and "A", and that empty piece counts toward the length tests below.
                var parts = this.Description.Split(splitters, StringSplitOptions.None);
                // Four or more pieces: the first two are joined with nothing between them. For
                // example, "A - B - C - D" splits into A, B, C and D and gives "AB". Pieces after
                // the second are dropped.
                if (parts.Length > 3)
                {
                    return parts[0] + parts[1];
                }
                // Two or three pieces give only the first. Both "A - B - C" and "A - B" give "A".
                if (parts.Length > 1)
                {
                    return parts[0];
                }
                // A single piece means the separator never occurs, so the result is empty.
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the trailing piece of Description. It needs at least three pieces separated by "
        /// - ", and anything shorter shows nothing.
        /// </summary>
        public string DescriptionString
        {
            get
            {
                if (string.IsNullOrEmpty(this.Description))
                    return string.Empty;

                var parts = this.Description.Split(splitters, StringSplitOptions.None);
                // Three or more pieces give the last one. For example, "A - B - C - D" gives "D",
                // and "A - B - C" gives "C". With one or two pieces the result is empty, so "A -
                // B" shows nothing.
                if (parts.Length > 2)
                {
                    return parts.Last();
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Shows the same trailing piece, so anything that displays an OrderView through ToString
        /// shows an empty string when Description has fewer than three pieces.
        /// </summary>
        public override string ToString()
        {
            return this.DescriptionString;
        }

        /// <summary>
        /// Finds the number of hours written just before the word "hours". For example, "Course
        /// (2.5 hours)" splits into Course, (2.5 and hours), and the result is 2.5.
        /// </summary>
        public double Duration
        {
            get
            {
                if (string.IsNullOrEmpty(this.Description))
                    return 0;

                // Splits on single spaces only. A double space adds an empty token: "2.5  hours"
                // makes the token before "hours" empty, so parsing fails and the result is 0. The
                // singular "hour" and "hours," never match.
                var parts = this.Description.Split(' ');
                double duration = 0;
                try
                {
                    for(int i = 0; i < parts.Length; i++)
                    {
                        // Only the first matching token is used, because the loop returns as soon
                        // as one parses.
                        if (parts[i] == "hours" || parts[i] == "hours)")
                        {
                            // Trim removes any run of parentheses from both ends of the previous
                            // token. If "hours" is the first token, i - 1 is -1, and the indexing
                            // exception that follows is caught below.
                            var durationString = parts[i - 1].Trim(new[] { '(', ')' });
                            // A fixed en-US culture makes the dot the decimal separator whatever
                            // the thread's current culture is, so "2.5" always reads as two and a
                            // half.
                            var provider = new global::System.Globalization.CultureInfo("en-US");
                            duration = double.Parse(durationString, provider);
                            return duration;
                        }
                    }
                }
                catch
                {
                    // Any failure, such as a bad index or unparsable text like "(two", returns 0.
                    // Duration is only assigned by a successful parse, which returns at once.
                    return duration;
                }
                // No token matched, so the result is 0.
                return duration;
            }
        }

        /// <summary>
        /// CurrentOrderType is an ordinary auto-property outside the entity model. It has no
        /// EdmScalarProperty or DataMember attribute, so change tracking ignores it, the
        /// data-contract serializer skips it, and CreateOrderView does not set it.
        /// </summary>
        public OrderType CurrentOrderType { get; set; }
    }
    
    /// <SUMMARY>
    /// No Metadata Documentation available.
    /// </SUMMARY>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="Person")]
    public class Person : EntityObject
    {
        #region Factory Method

        /// <SUMMARY>
        /// Create a new Person object.
        /// </SUMMARY>
        /// <param name="personId">Initial value of the PersonId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="email">Initial value of the Email property.</param>
        /// <param name="phone">Initial value of the Phone property.</param>
        /// <param name="login">Initial value of the Login property.</param>
        /// <param name="password">Initial value of the Password property.</param>
        /// <param name="wrongPasswordEntries">Initial value of the WrongPasswordEntries property.</param>
        /// <param name="lockedOut">Initial value of the LockedOut property.</param>
        /// <param name="userId">Initial value of the UserId property.</param>
        public static Person CreatePerson(global::System.Guid personId, string name, string email, string phone, string login, string password, int wrongPasswordEntries, bool lockedOut, int userId)
        {
            // Sets all nine non-nullable properties. DistributorId, PasswordChangeDate and Online
            // stay null, and no Distributor or Roles are attached. A null string argument fails in
            // the matching setter.
            Person person = new Person();
            person.PersonId = personId;
            person.Name = name;
            person.Email = email;
            person.Phone = phone;
            person.Login = login;
            person.Password = password;
            person.WrongPasswordEntries = wrongPasswordEntries;
            person.LockedOut = lockedOut;
            person.UserId = userId;
            return person;
        }
        #endregion
        #region Primitive Properties
    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid PersonId
        {
            get
            {
                return _PersonId;
            }
            set
            {
                // Only PersonId, the entity key, has an equality guard. Every other Person setter
                // reports a change on every assignment, even when the value is the same.
                if (_PersonId != value)
                {
                    ReportPropertyChanging("PersonId");
                    _PersonId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("PersonId");
                }
            }
        }
        private global::System.Guid _PersonId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                ReportPropertyChanging("Email");
                _Email = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Email");
            }
        }
        private string _Email;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Phone
        {
            get
            {
                return _Phone;
            }
            set
            {
                ReportPropertyChanging("Phone");
                _Phone = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Phone");
            }
        }
        private string _Phone;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.Guid> DistributorId
        {
            get
            {
                return _DistributorId;
            }
            set
            {
                // Nullable scalar kept next to the Distributor navigation property below. This
                // setter writes only the field and does not touch the navigation reference.
                ReportPropertyChanging("DistributorId");
                _DistributorId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DistributorId");
            }
        }
        private Nullable<global::System.Guid> _DistributorId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Login
        {
            get
            {
                return _Login;
            }
            set
            {
                ReportPropertyChanging("Login");
                _Login = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Login");
            }
        }
        private string _Login;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                ReportPropertyChanging("Password");
                _Password = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Password");
            }
        }
        private string _Password;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.DateTime> PasswordChangeDate
        {
            get
            {
                return _PasswordChangeDate;
            }
            set
            {
                ReportPropertyChanging("PasswordChangeDate");
                _PasswordChangeDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("PasswordChangeDate");
            }
        }
        private Nullable<global::System.DateTime> _PasswordChangeDate;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int WrongPasswordEntries
        {
            get
            {
                return _WrongPasswordEntries;
            }
            set
            {
                ReportPropertyChanging("WrongPasswordEntries");
                // Any int is accepted, including negative values. This setter applies no bounds
                // and does not update LockedOut.
                _WrongPasswordEntries = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("WrongPasswordEntries");
            }
        }
        private int _WrongPasswordEntries;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool LockedOut
        {
            get
            {
                return _LockedOut;
            }
            set
            {
                ReportPropertyChanging("LockedOut");
                _LockedOut = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LockedOut");
            }
        }
        private bool _LockedOut;
    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                ReportPropertyChanging("UserId");
                _UserId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UserId");
            }
        }
        private int _UserId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<bool> Online
        {
            get
            {
                return _Online;
            }
            set
            {
                ReportPropertyChanging("Online");
                // Has three states: null means no value is stored, which is distinct from false.
                _Online = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Online");
            }
        }
        private Nullable<bool> _Online;

        #endregion

        #region Navigation Properties
    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Person_Distributor", "Distributor")]
        public Distributor Distributor
        {
            get
            {
                // Gets the EntityReference for the Distributor end of FK_Person_Distributor and
                // returns its Value, which is null when the reference holds no entity. The
                // relationship and role names must match the model.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customers.Data.Distributor>("FENVEZACustomersModel.FK_Person_Distributor", "Distributor").Value;
            }
            // Assigning an entity replaces the one the reference held, and assigning null clears
            // this end of the relationship.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customers.Data.Distributor>("FENVEZACustomersModel.FK_Person_Distributor", "Distributor").Value = value;
            }
        }
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public EntityReference<Distributor> DistributorReference
        {
            get
            {
                // Returns the EntityReference itself, so callers can inspect it or call Load on it
                // without going through Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customers.Data.Distributor>("FENVEZACustomersModel.FK_Person_Distributor", "Distributor");
            }
            set
            {
                // A null assignment is ignored and the current reference stays in place. A
                // non-null reference is passed to InitializeRelatedReference, which installs it as
                // this relationship end.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Customers.Data.Distributor>("FENVEZACustomersModel.FK_Person_Distributor", "Distributor", value);
                }
            }
        }
    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "UsersInRoles", "Role")]
        public global::System.Data.Objects.DataClasses.EntityCollection<Role> Roles
        {
            get
            {
                // Returns the collection of Role entities on the UsersInRoles relationship.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Role>("FENVEZACustomersModel.UsersInRoles", "Role");
            }
            set
            {
                // Null is ignored here too. A non-null collection is installed through
                // InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Role>("FENVEZACustomersModel.UsersInRoles", "Role", value);
                }
            }
        }

        /// <summary>
        /// Counts matching roles with LINQ to Objects over whatever the Roles collection holds when
        /// it is enumerated, matching on RoleId alone. For example, roles with ids X and Y and a
        /// roleId of Y give a count of 1 and true. An empty collection gives 0 and false.
        /// </summary>
        public bool IsUserInRole(Guid roleId)
        {
            return Roles.Count(r => r.RoleId == roleId) > 0;
        }

        public bool IsInAdminRole
        {
            get
            {
                // The full name is needed because inside Person the bare name Roles binds to the
                // Roles collection property, not to the Roles type that holds Admin.
                return IsUserInRole(Customers.Data.Roles.Admin);
            }
        }
        #endregion

    }
    
    /// <SUMMARY>
    /// No Metadata Documentation available.
    /// </SUMMARY>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="Product")]
    public class Product : EntityObject
    {
        #region Factory Method

        /// <SUMMARY>
        /// Create a new Product object.
        /// </SUMMARY>
        /// <param name="productId">Initial value of the ProductId property.</param>
        /// <param name="productName">Initial value of the ProductName property.</param>
        /// <param name="productCode">Initial value of the ProductCode property.</param>
        /// <param name="productTypeId">Initial value of the ProductTypeId property.</param>
        /// <param name="active">Initial value of the Active property.</param>
        public static Product CreateProduct(global::System.Guid productId, string productName, string productCode, global::System.Guid productTypeId, bool active)
        {
            // Sets the five non-nullable properties. Units stays null, and no ProductType or
            // currency prices are attached.
            Product product = new Product();
            product.ProductId = productId;
            product.ProductName = productName;
            product.ProductCode = productCode;
            product.ProductTypeId = productTypeId;
            product.Active = active;
            return product;
        }
        #endregion
        #region Primitive Properties
    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid ProductId
        {
            get
            {
                return _ProductId;
            }
            set
            {
                // ProductId is the only key of Product and the only Product setter with an
                // equality guard.
                if (_ProductId != value)
                {
                    ReportPropertyChanging("ProductId");
                    _ProductId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ProductId");
                }
            }
        }
        private global::System.Guid _ProductId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                ReportPropertyChanging("ProductName");
                _ProductName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ProductName");
            }
        }
        private string _ProductName;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string ProductCode
        {
            get
            {
                return _ProductCode;
            }
            set
            {
                ReportPropertyChanging("ProductCode");
                _ProductCode = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ProductCode");
            }
        }
        private string _ProductCode;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid ProductTypeId
        {
            get
            {
                return _ProductTypeId;
            }
            set
            {
                // Scalar kept next to the ProductType navigation property below. This setter
                // writes only the field.
                ReportPropertyChanging("ProductTypeId");
                _ProductTypeId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ProductTypeId");
            }
        }
        private global::System.Guid _ProductTypeId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool Active
        {
            get
            {
                return _Active;
            }
            set
            {
                ReportPropertyChanging("Active");
                _Active = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Active");
            }
        }
        private bool _Active;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> Units
        {
            get
            {
                return _Units;
            }
            set
            {
                ReportPropertyChanging("Units");
                // Nullable and unguarded, so assigning null reports a change even when Units is
                // already null.
                _Units = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Units");
            }
        }
        private Nullable<int> _Units;

        #endregion

        #region Navigation Properties
    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Product_ProductType", "ProductType")]
        public ProductType ProductType
        {
            get
            {
                // Reads the related ProductType through the FK_Product_ProductType relationship.
                // The result is null when the reference holds no entity, and assigning null clears
                // the link.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customers.Data.ProductType>("FENVEZACustomersModel.FK_Product_ProductType", "ProductType").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customers.Data.ProductType>("FENVEZACustomersModel.FK_Product_ProductType", "ProductType").Value = value;
            }
        }
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public EntityReference<ProductType> ProductTypeReference
        {
            get
            {
                // Returns the EntityReference itself, for loading or inspecting without going
                // through Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customers.Data.ProductType>("FENVEZACustomersModel.FK_Product_ProductType", "ProductType");
            }
            set
            {
                // A null assignment leaves the existing reference untouched.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Customers.Data.ProductType>("FENVEZACustomersModel.FK_Product_ProductType", "ProductType", value);
                }
            }
        }
    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_ProductCurrencyPrice_Product", "ProductCurrencyPrice")]
        public global::System.Data.Objects.DataClasses.EntityCollection<ProductCurrencyPrice> ProductCurrencyPrices
        {
            get
            {
                // Collection of ProductCurrencyPrice rows on FK_ProductCurrencyPrice_Product. Each
                // row's key is its ProductId and CurrencyId together, so within one context a
                // product holds at most one price per CurrencyId.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Customers.Data.ProductCurrencyPrice>("FENVEZACustomersModel.FK_ProductCurrencyPrice_Product", "ProductCurrencyPrice");
            }
            set
            {
                // Null is ignored. A non-null collection is installed through
                // InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Customers.Data.ProductCurrencyPrice>("FENVEZACustomersModel.FK_ProductCurrencyPrice_Product", "ProductCurrencyPrice", value);
                }
            }
        }
        #endregion

    }
    
    /// <SUMMARY>
    /// No Metadata Documentation available.
    /// </SUMMARY>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="ProductCurrencyPrice")]
    public class ProductCurrencyPrice : EntityObject
    {
        #region Factory Method

        /// <SUMMARY>
        /// Create a new ProductCurrencyPrice object.
        /// </SUMMARY>
        /// <param name="productId">Initial value of the ProductId property.</param>
        /// <param name="currencyId">Initial value of the CurrencyId property.</param>
        /// <param name="price">Initial value of the Price property.</param>
        public static ProductCurrencyPrice CreateProductCurrencyPrice(global::System.Guid productId, int currencyId, decimal price)
        {
            // Sets both key members and the price. No Product object is attached here, only the
            // ProductId value.
            ProductCurrencyPrice productCurrencyPrice = new ProductCurrencyPrice();
            productCurrencyPrice.ProductId = productId;
            productCurrencyPrice.CurrencyId = currencyId;
            productCurrencyPrice.Price = price;
            return productCurrencyPrice;
        }
        #endregion
        #region Primitive Properties
    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid ProductId
        {
            get
            {
                return _ProductId;
            }
            set
            {
                // ProductId and CurrencyId are both marked as key members and together identify
                // one row. Each has the same equality guard as other key members, so reassigning
                // the current value reports nothing.
                if (_ProductId != value)
                {
                    ReportPropertyChanging("ProductId");
                    _ProductId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ProductId");
                }
            }
        }
        private global::System.Guid _ProductId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int CurrencyId
        {
            get
            {
                return _CurrencyId;
            }
            set
            {
                if (_CurrencyId != value)
                {
                    ReportPropertyChanging("CurrencyId");
                    _CurrencyId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CurrencyId");
                }
            }
        }
        private int _CurrencyId;

    
        /// <SUMMARY>
        /// No Metadata Documentation available.
        /// </SUMMARY>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public decimal Price
        {
            get
            {
                return _Price;
            }
            set
            {
                // Price is the only non-key member. It reports a change on every assignment and
                // accepts any decimal, including zero and negative values.
                ReportPropertyChanging("Price");
                _Price = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Price");
            }
        }
        private decimal _Price;

        #endregion

    }
}
