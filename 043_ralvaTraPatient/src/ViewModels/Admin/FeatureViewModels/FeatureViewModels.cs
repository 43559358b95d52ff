/*
 * Feature view models for the admin screens: FeatureViewModel holds name, product code, price and
 * selection flags and formats the price as currency through a stored format provider,
 * UnitsViewModel adds a unit count that decides whether the price text carries a per-month label,
 * and ServerSystemViewModel adds a separately formatted unit cost. Setters pass the changed
 * property's name, and for amounts also the name of the derived string, to _SendPropertyChanged.
 * All constructors chain down to the seven-argument FeatureViewModel constructor.
 */
using System;
using System.Globalization;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels.Admin.FeatureViewModels
{

    public class FeatureViewModel : ViewModelBase
    {
        bool _isSelected;
        bool _isEnabled;
        bool _displayPrice;
        string _name;
        /// <summary>
        /// Protected so that derived PriceString overrides can format the stored amount with the
        /// same provider.
        /// </summary>
        protected decimal _price;
        protected IFormatProvider _formatProvider;
        string _productCode;

        public bool IsSelected
        {
            get { return _isSelected; }
            set {

                // Assigning the current value again returns here without a notification; the other
                // setters in this file notify on every assignment, even when the value is
                // unchanged.
                if(_isSelected==value)
                {
                    return;                    
                }

                    _isSelected = value;
                    _SendPropertyChanged("IsSelected"); 
                }
        }
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; _SendPropertyChanged("IsEnabled"); }
        }
        public bool DisplayPrice
        {
            get { return _displayPrice; }
            set { _displayPrice = value; _SendPropertyChanged("DisplayPrice"); }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; _SendPropertyChanged("Name"); }
        }
        public decimal Price
        {
            get { return _price; }
            set {
                _price = value; 
                _SendPropertyChanged("Price");
                // PriceString has no field or setter and is computed from _price on each read, so
                // its name is sent here alongside Price.
                _SendPropertyChanged("PriceString");
            }
        }
        
        /// <summary>
        /// This is virtual because derived classes might want 
        /// to change the format of this string
        /// </summary>
        public virtual string PriceString {
            // Format "c2" is currency with two decimals; with the en-US culture the shorter
            // constructors supply, a price of 12.5 reads "$12.50".
            get{ return _price.ToString("c2", _formatProvider); }
        }
        public string ProductCode
        {
            get { return _productCode; }
            set { _productCode = value; _SendPropertyChanged("ProductCode"); }
        }
        /// <summary>
        /// Defaults displayPrice to true; the next constructor then supplies the en-US culture and
        /// an unselected state.
        /// </summary>
        public FeatureViewModel(string name, string productCode, decimal price, bool isEnabled)
            : this(name, productCode, price, isEnabled, true)
        {}
        public FeatureViewModel(string name, string productCode, decimal price, bool isEnabled, bool displayPrice)
            : this(name,productCode,CultureInfo.CreateSpecificCulture("en-US"),price,false,isEnabled,displayPrice)
        { }
        public FeatureViewModel(string name, string productCode, IFormatProvider formatProvider, decimal price, bool isSelected, bool isEnabled, bool displayPrice)
        {
            // Stored before the setters below run, so a PriceString read prompted by the Price
            // notification already has a provider.
            _formatProvider = formatProvider;
            Name = name;
            ProductCode = productCode;
            Price = price;
            IsSelected = isSelected;
            IsEnabled = isEnabled;
            DisplayPrice = displayPrice;
        }
    }

    /// <summary>
    /// Keeps the unit-based price text of UnitsViewModel and adds a unit cost with its own currency
    /// string.
    /// </summary>
    public class ServerSystemViewModel : UnitsViewModel
    {
        decimal _unitCost;

        public decimal UnitCost
        {
            get { return _unitCost; }
            set
            {
                _unitCost = value;
                _SendPropertyChanged("UnitCost");
                _SendPropertyChanged("UnitCostString");
            }
        }
        public string UnitCostString
        {
            // Same "c2" currency format as PriceString, applied to _unitCost; under en-US a cost
            // of 3 gives "$3.00".
            get { return String.Format(_formatProvider, "{0:c2}", _unitCost); }
        }
        public ServerSystemViewModel(string name, string productCode, IFormatProvider formatProvider, decimal price, bool isSelected, bool isEnabled, bool displayPrice, int numberOfUnits, decimal unitCost)
            :base(name,productCode,formatProvider,price,isSelected,isEnabled,displayPrice,numberOfUnits)
        {
            UnitCost = unitCost;
        }
    }

    /// <summary>
    /// Instances of this class can either have a set number of units, 
    /// or it is unlimited (in which case NumberOfUnits==-1)
    /// </summary>
    public class UnitsViewModel : FeatureViewModel
    {
        int _numberOfUnits;
        public int NumberOfUnits
        {
            get { return _numberOfUnits; }
            set { _numberOfUnits = value; _SendPropertyChanged("NumberOfUnits"); }
        }

        public override string PriceString
        {
            get
            {
                // Any negative count, not only -1, gives the plain amount; zero or more appends a
                // space and the text _LoadString returns for "PerMonthString", so 12.5 under en-US
                // becomes "$12.50 " followed by that text.
                if (NumberOfUnits < 0) return _price.ToString("c2", _formatProvider);
                else return string.Format(_formatProvider, "{0:c2} {1}", _price, _LoadString("PerMonthString"));
            }
        }
        public UnitsViewModel(string name, string productCode, IFormatProvider formatProvider, decimal price, bool isSelected, bool isEnabled, bool displayPrice, int numberOfUnits)
            : base(name, productCode, formatProvider, price, isSelected, isEnabled, displayPrice)
        {
            // Set after the base constructor, so the Price notification raised during base
            // construction happens while the count is still zero.
            NumberOfUnits = numberOfUnits;
        }
    }
}
