/*
 * Entity Framework entity for a currency row: id, code and name. It also formats prices in that
 * currency. CurrencyId is read as a Currencies enum value, which picks a culture through
 * GetFormatProvider. GetFormattedCurrencyString then applies that culture to a two-decimal
 * currency format. Only USD, GBP and EUR have a culture, so formatting for any other id throws
 * NotImplementedException.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;
    using global::System.Globalization;

    #region Currency

    /// <summary>
    /// Currency
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="Currency")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Currency : EntityObject
    {
        #region Constructors

        /// <summary>
        /// Parameterless constructor; CreateCurrency's object initializer relies on it.
        /// </summary>
        public Currency()
        {
        }

        /// <summary>
        /// Assigns through the property, so the id change is reported to any tracking context.
        /// </summary>
        public Currency(int currencyId)
        {
            CurrencyId = currencyId;
        }

        #endregion

        #region Public properties
        /// <summary>
        /// The currency type given by CurrencyId.
        /// </summary>
        private Currencies _CurrencyType
        {
            // Unchecked cast; an id with no Currencies member yields an unnamed enum value, which
            // later falls to the throwing default in GetFormatProvider.
            get
            {
                return (Currencies)this.CurrencyId;
            }
        }

        /// <summary>
        /// Each read creates a new CultureInfo, because the private property calls
        /// GetFormatProvider every time.
        /// </summary>
        public IFormatProvider FormatProvider { get { return _FormatProvider; } }
        private IFormatProvider _FormatProvider { get { return Currency.GetFormatProvider(_CurrencyType); } }
        private string _FormatString
        {
            get
            {
                // The switch holds only a default, so every currency uses "{0:c2}", the culture's
                // currency format with two decimals.
                switch (_CurrencyType)
                {
                    default:
                        return "{0:c2}";
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// For price 1234.5, USD gives "$1,234.50", GBP gives "£1,234.50" and EUR, through de-DE,
        /// gives "1.234,50 €".
        /// </summary>
        public string GetFormattedCurrencyString(decimal price)
        {
            return String.Format(_FormatProvider, _FormatString, price);
        }

        public static IFormatProvider GetFormatProvider(Currencies currency)
        {
            switch (currency)
            {
                case Currencies.USD:
                    return new CultureInfo("en-US");
                case Currencies.GBP:
                    return new CultureInfo("en-GB");
                case Currencies.EUR:
                    return new CultureInfo("de-DE");
                default:
                    // Reached for every enum value other than the three above, including ids cast
                    // from numbers with no member.
                    throw new NotImplementedException();
            }
        }

        #endregion

        #region Factory Method

        /// <summary>
        /// Create a new Currency object.
        /// </summary>
        /// <param name="currencyId">Initial value of CurrencyId.</param>
        /// <param name="currencyCode">Initial value of CurrencyCode.</param>
        /// <param name="currencyName">Initial value of CurrencyName.</param>
        public static Currency CreateCurrency(int currencyId, global::System.String currencyCode, global::System.String currencyName)
        {
            return new Currency { CurrencyId = currencyId, CurrencyCode = currencyCode, CurrencyName = currencyName };
        }

        #endregion

        #region Primitive Properties

        private int _CurrencyId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int CurrencyId
        {
            get { return _CurrencyId; }
            set
            {
                if (_CurrencyId != value)
                {
                    this.ReportPropertyChanging("CurrencyId");
                    // Storing happens only when the id differs; the two text setters below report
                    // on every assignment.
                    _CurrencyId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("CurrencyId");
                }
            }
        }

        private string _CurrencyCode;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string CurrencyCode
        {
            get { return _CurrencyCode; }
            set
            {
                this.ReportPropertyChanging("CurrencyCode");
                // Passing false makes SetValidValue reject a null code.
                _CurrencyCode = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("CurrencyCode");
            }
        }

        private string _CurrencyName;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string CurrencyName
        {
            get { return _CurrencyName; }
            set
            {
                this.ReportPropertyChanging("CurrencyName");
                // Passing false makes SetValidValue reject a null name, as it does for the code.
                _CurrencyName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("CurrencyName");
            }
        }

        #endregion
    }

    #endregion
}
