using ralvaTra.Patient.ViewModels.Admin.FeatureViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels.Admin
{
	/// <summary>
	/// The <see cref="LicenseViewModel2"/> refactors the <see cref="LicenseViewModelBase"/>
	/// to reflect the new manner in which the ralvaTra Patient Management Tool server licenses
	/// are managed in version 6. In version 6, all server licenses work on a monthly
	/// subscription basis. 
	/// The usage page is also adapted to relfect the evaluators and technologists with whom
	/// the user can interact as technician or administrator.
	/// </summary>
	public class LicenseViewModel2 : LicenseViewModelBase, IDataErrorInfo
	{
		#region Constructor

		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <param name="source">A patient data source that provides services on which this viewmodel depends.</param>
		/// <param name="state">A patient state manager that provides access to global states of this viewmodel.</param>
		public LicenseViewModel2(IPatientData source, PatientStateManager state) : base(source, state)
		{
			UnitsPackages = new ObservableCollection<UnitsViewModel>();
			_InitializeCommands();

			// The usage range defaults to the current month up to today. On the 14th, for example,
			// it covers the 1st to the 14th.
			UsageFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
			UsageTo = DateTime.Today;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the refresh command.
		/// </summary>
		public Command RefreshCommand { get; set; }

        /// <summary>
        /// Gets / sets the SelectedOrder property.
        /// </summary>
		public override ProductOrder SelectedOrder
		{
			get { return base.SelectedOrder; }
			set
			{
				// Assigning the same order again does nothing, so the summary is not reopened.
				if (base.SelectedOrder == value)
					return;

				base.SelectedOrder = value;

				if (value != null)
				{
					// Selecting an order opens the summary. Clearing the order leaves the summary
					// as it is.
					IsOrderSummaryVisible = true;
				}
			}
		}

		/// <summary>
		/// Gets the content to display on the toggle summary button.
		/// </summary>
		public string ToggleOrderSummaryContent
		{
			get
			{
				// The button shows ">" while the summary is collapsed and "<" while it is shown.
				if (!IsOrderSummaryVisible)
					return "\u003E";

				return "\u003C";
			}
		}

		/// <summary>
		/// Gets the tooltip of the toggle summary button.
		/// </summary>
		public string ToggleOrderSummaryTooltip
		{
			get
			{
				if (!IsOrderSummaryVisible)
					return _LoadString("OrderOverviewString");

				return _LoadString("UsageString");
			}
		}

	    /// <summary>
	    /// Gets the unit cost string in the currency of the system.
	    /// </summary>
	    /// <value>The unit cost string.</value>
	    public string UnitCostString
	    {
	        get
	        {
	            if (null == SystemVariant)
	                return String.Empty;

	            // The cast relies on SystemVariant being a ServerSystemViewModel, which is what
	            // _Refresh assigns.
	            return (SystemVariant as ServerSystemViewModel).UnitCostString;
	        }
	    }

		private bool _isUpdateLicenseEnabled;
		/// <summary>
		/// Gets / sets the IsUpdateLicenseEnabled property.
		/// </summary>
		public bool IsUpdateLicenseEnabled
		{
			get { return _isUpdateLicenseEnabled; }
			set
			{
				_isUpdateLicenseEnabled = value;
				_SendPropertyChanged("IsUpdateLicenseEnabled");
			}
		}

		private bool _isOrderSummaryVisible;
		/// <summary>
		/// Gets / sets whether the order summary is visible.
		/// </summary>
		public bool IsOrderSummaryVisible
		{
			get { return _isOrderSummaryVisible; }
			set
			{
				// The equality check avoids raising redundant notifications for the two toggle
				// properties that are derived from this flag.
				if (_isOrderSummaryVisible == value)
					return;

				_isOrderSummaryVisible = value;
				_SendPropertyChanged("IsOrderSummaryVisible");
				_SendPropertyChanged("ToggleOrderSummaryContent");
				_SendPropertyChanged("ToggleOrderSummaryTooltip");
			}
		}

		private UnitsViewModel _systemVariant;
		/// <summary>
		/// Gets / sets the SystemVariant property.
		/// </summary>
		public UnitsViewModel SystemVariant
		{
			get { return _systemVariant; }
			set
			{
				_systemVariant = value;
				_SendPropertyChanged("SystemVariant");
				// The order totals and the unit cost are computed from this value and have no
				// setters of their own, so their notifications are raised here.
				_SendPropertyChanged("OrderTotalString");
				_SendPropertyChanged("OrderTotalText");
			    _SendPropertyChanged("UnitCostString");
			}
		}

        private ObservableCollection<UnitsViewModel> _unitsPackages;
		/// <summary>
		/// Gets / sets the UnitsPackages property.
		/// </summary>
        public ObservableCollection<UnitsViewModel> UnitsPackages
		{
			get { return _unitsPackages; }
			set
			{
				_unitsPackages = value;
				_SendPropertyChanged("UnitsPackages");
			}
		}

        private UnitsViewModel _selectedMonthlyUnitsPackage;
		/// <summary>
		/// Gets / sets the SelectedMonthlyUnitsPackage property.
		/// </summary>
        public UnitsViewModel SelectedMonthlyUnitsPackage
		{
			get { return _selectedMonthlyUnitsPackage; }
			set
			{
				_selectedMonthlyUnitsPackage = value;
				_SendPropertyChanged("SelectedMonthlyUnitsPackage");
				_SendPropertyChanged("OrderTotalString");
				_SendPropertyChanged("OrderTotalText");
			}
		}

        private int _unitsPackageQuantity;
		/// <summary>
		/// Gets / sets how many units packages need be purchased.
		/// </summary>
        public int UnitsPackageQuantity
		{
			get { return _unitsPackageQuantity; }
			set
			{
				_unitsPackageQuantity = value;
				_SendPropertyChanged("UnitsPackageQuantity");
				// The price and total strings depend on the quantity, so their bindings are
				// notified here.
				_SendPropertyChanged("UnitsPackagePriceString");
				_SendPropertyChanged("OrderTotalString");
				_SendPropertyChanged("OrderTotalText");
			}
		}

        private int _currencyId;
		/// <summary>
		/// Gets / sets the CurrencyId property.
		/// </summary>
		public int CurrencyId
		{
			get { return _currencyId; }
			set
			{
				_currencyId = value;
                _SendPropertyChanged("CurrencyId");
                _SendPropertyChanged("UnitsPackagePriceString");
                _SendPropertyChanged("OrderTotalString");
			}
		}

		/// <summary>
		/// Gets the units package string in the currency of the system.
		/// </summary>
		public string UnitsPackagePriceString
		{
			get
			{
				if (null == SelectedMonthlyUnitsPackage)
					return String.Empty;

                // The decimal cast keeps the money arithmetic in decimal. For example, a quantity
                // of 3 at a price of 50 gives 150, formatted in the system currency and followed
                // by the per-month text.
                return string.Format(CurrencyFormatProvider.GetFormatProvider(_currencyId), "{0:c2} {1}", (Decimal)UnitsPackageQuantity * SelectedMonthlyUnitsPackage.Price, _LoadString("PerMonthString"));
			}
		}

        /// <summary>
        /// Gets the total units.
        /// </summary>
        public Int32 TotalUnits
        {
            get
            {
                if (null == SelectedMonthlyUnitsPackage) return 0;
                if (null == SystemVariant) return 0;

                // For example, a system variant of 500 units plus 3 packages of 100 units gives
                // 800 units. The total is 0 while either the package or the variant is missing.
                return SystemVariant.NumberOfUnits + (SelectedMonthlyUnitsPackage.NumberOfUnits * UnitsPackageQuantity);
            }
        }

        /// <summary>
        /// Gets the order total.
        /// </summary>
        public Decimal OrderTotal
        {
            get
            {
                if (null == SelectedMonthlyUnitsPackage)
                    return Decimal.Zero;

                // For example, a variant price of 200 plus 3 packages at 50 gives 350 per month.
                return SystemVariant.Price + (SelectedMonthlyUnitsPackage.Price * UnitsPackageQuantity);
            }
        }

		/// <summary>
		/// Gets the order total string in the currency of the system.
		/// </summary>
		public string OrderTotalString
		{
			get
			{
                return string.Format(CurrencyFormatProvider.GetFormatProvider(_currencyId), "{0:c2} {1}", OrderTotal, _LoadString("PerMonthString"));
			}
		}

		/// <summary>
		/// Gets the order total text.
		/// </summary>
		public string OrderTotalText
		{
			get { return String.Format("New plan total ({0} {1})", TotalUnits, _LoadString("UnitsPerMonthString")); }
		}

		/// <summary>
		/// Gets the current number of units per month.
		/// </summary>
		private int _currentCapacity;
		/// <summary>
		/// Gets / sets the CurrentCapacity property.
		/// </summary>
		public int CurrentCapacity
		{
			get { return _currentCapacity; }
			set
			{
				_currentCapacity = value;
				_SendPropertyChanged("CurrentCapacity");
			}
		}

		private int _nextMonthCapacity;
		/// <summary>
		/// Gets / sets the NextMonthCapacity property.
		/// </summary>
		public int NextMonthCapacity
		{
			get { return _nextMonthCapacity; }
			set
			{
				_nextMonthCapacity = value;
				_SendPropertyChanged("NextMonthCapacity");
			}
		}

		private int _totalLicenseUsage;
		/// <summary>
		/// Gets / sets the TotalLicenseUsage property.
		/// </summary>
		public int TotalLicenseUsage
		{
			get { return _totalLicenseUsage; }
			set
			{
				_totalLicenseUsage = value;
				_SendPropertyChanged("TotalLicenseUsage");
			}
		}

		private int _totalArchiveUsage;
		/// <summary>
		/// Gets / sets the TotalArchiveUsage property.
		/// </summary>
		public int TotalArchiveUsage
		{
			get { return _totalArchiveUsage; }
			set
			{
				_totalArchiveUsage = value;
				_SendPropertyChanged("TotalArchiveUsage");
			}
		}

		private DateTime _usageFrom;
		/// <summary>
		/// Gets / sets the UsageFrom property.
		/// </summary>
		public DateTime UsageFrom
		{
			get { return _usageFrom; }
			set
			{
				_usageFrom = value;
				_SendPropertyChanged("UsageFrom");
			}
		}

		private DateTime _usageTo;
		/// <summary>
		/// Gets / sets the UsageTo property.
		/// </summary>
		public DateTime UsageTo
		{
			get { return _usageTo; }
			set
			{
				_usageTo = value;
				_SendPropertyChanged("UsageTo");
			}
		}

		private LicenseUsageView[] _usage;
		/// <summary>
		/// Gets / sets the Usage property.
		/// </summary>
		public LicenseUsageView[] Usage
		{
			get { return _usage; }
			protected set
			{
				_usage = value;
				_SendPropertyChanged("Usage");
			}
		}

		private LicenseUsageView[] _archiveUsage;
		/// <summary>
		/// Gets / sets the ArchiveUsage property.
		/// </summary>
		public LicenseUsageView[] ArchiveUsage
		{
			get { return _archiveUsage; }
			set
			{
				_archiveUsage = value;
				_SendPropertyChanged("ArchiveUsage");
			}
		}

		private TariffItem[] _tariffItems;
		/// <summary>
		/// Gets / sets the TariffItems property.
		/// </summary>
		public TariffItem[] TariffItems
		{
			get { return _tariffItems; }
			set
			{
				_tariffItems = value;
				_SendPropertyChanged("TariffItems");
			}
		}

		private int _requestedCapacity;
		/// <summary>
		/// Gets / sets the RequestedCapacity property.
		/// </summary>
		public int RequestedCapacity
		{
			get { return _requestedCapacity; }
			set
			{
				_requestedCapacity = value;
				_SendPropertyChanged("RequestedCapacity");
			}
		}

		private LicenseQuote _quote;
		/// <summary>
		/// Gets / sets the Quote property.
		/// </summary>
		public LicenseQuote Quote
		{
			get { return _quote; }
			set
			{
				_quote = value;
				_SendPropertyChanged("Quote");
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Called when central data is refreshed, either through a background refresh or through a user/system action.
		/// </summary>
		/// <param name="hint">Hint that indicates to this viewmodel which static data needs be refreshed.</param>
		protected override void _StaticDataRefreshed(RefreshHint hint)
		{
			// Not used
		}

		/// <summary>
		/// Called when central data is refreshed, either through a background refresh or through a user/system action.
		/// Also implements a refresh for specific views.
		/// </summary>
		protected override void _OnRefreshLicenseData()
		{
			_Refresh();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Called to initialize commands used by this viewmodel.
		/// </summary>
		protected override void _InitializeCommands()
		{
			RefreshCommand = new Command(_CanRefresh, _ExecuteRefresh);

			base._InitializeCommands();
		}

		#endregion

		#region Command Execution Methods

		/// <summary>
		/// Determines whether the Refresh command can be executed.
		/// </summary>
		/// <returns>Boolean</returns>
		protected bool _CanRefresh()
		{
			return true;
		}

		/// <summary>
		/// Function for executing all refresh commands (Manual refresh, User logged in, First time load)
		/// </summary>
		protected void _ExecuteRefresh()
		{
			try
			{
				_Refresh();
			}
			catch (Exception e)
			{
				State.Error = e;
			}
		}

		#endregion

		#region Overridden Methods

		/// <summary>
		/// Determines whether the purchase license command can be executed or not.
		/// A purchase is only possible when the new plan differs from next month's capacity
		/// and there are no validation errors.
		/// </summary>
		protected override bool _OnCanPurchase()
		{
			// Retrieve current error status
			if (TotalUnits == NextMonthCapacity || !string.IsNullOrEmpty(Error))
				return false;

			// Execution reaches this point only when the new plan differs from next month's
			// capacity and there is no validation error.
			return base._OnCanPurchase();
		}

		/// <summary>
		/// Executes the purchase license command.
		/// </summary>
		protected override void _OnExecutePurchase()
		{
			try
			{
				using (new WaitCursor(false))
				{
					_PatientDataSource.UpdateMonthlyUnitsPlan(SelectedMonthlyUnitsPackage.ProductCode, UnitsPackageQuantity);
					// Refreshing after the update reloads the capacities, so the can-purchase
					// check compares against the new plan.
					_Refresh();
				}
			}
			catch (Exception e)
			{
				State.Error = e;
			}
		}

		/// <summary>
		/// Handles the event for after a purchase was successfully completed.
		/// </summary>
		protected override void _OnPostExecutePurchase()
		{
			base._OnPostExecutePurchase();
		}

		/// <summary>
		/// Returns the message to display on the purchase license confirmation dialog.
		/// </summary>
		protected override string _GetConfirmPurchaseMessage()
		{
            // The localized format string receives three arguments: {0} is the current capacity,
            // {1} is the new total in units per month, and {2} is the order total string.
            return string.Format
                (
                    _LoadString("ConfirmUnitsPurchaseQuestionString"),

                    String.Format("{0} {1}", CurrentCapacity, _LoadString("UnitsPerMonthString")),
                    String.Format("{0} {1}", TotalUnits, _LoadString("UnitsPerMonthString")),
                    OrderTotalString
                );
		}

		#endregion

		#region Abstract Methods

		/// <summary>
		/// Refreshes license data.
		/// </summary>
		private void _Refresh()
		{
			using (new WaitCursor(false))
			{
				// When nobody is logged in, nothing is loaded and every displayed value keeps its
				// previous state.
				if (!State.LoginViewModel.IsLoggedIn)
					return;

				// Usage and ArchiveUsage must be loaded before the totals below are summed from
				// them.
				_GetLicenseUsage();
				_GetArchiveUsage();

				CurrentCapacity = _PatientDataSource.GetCurrentLicenseCapacity();
				NextMonthCapacity = _PatientDataSource.GetNextMonthLicenseCapacity();
				
                TotalLicenseUsage = Usage.Sum(u => u.Units);
                // A null or empty archive usage gives a total of zero.
                TotalArchiveUsage = ArchiveUsage != null && ArchiveUsage.Length>0 ? ArchiveUsage.Sum(x => x.Units) : 0;

				TariffItems = _PatientDataSource.GetTariff();

				var sv = _PatientDataSource.GetSystemVariant();
                // A ServerSystemViewModel is created here because UnitCostString casts
                // SystemVariant to that type.
                SystemVariant = new ServerSystemViewModel(sv.ProductName, sv.ProductCode, CurrencyFormatProvider.GetFormatProvider(sv.CurrencyId), sv.Price, true, false, true, sv.Units, sv.OneTimeUnitPrice);

                // The currency of the system variant is used for all price strings, including
                // those of the packages.
                CurrencyId = sv.CurrencyId;

                UnitsPackages.Clear();
				foreach (var up in _PatientDataSource.GetAvailableUnitsPackages())
				{
					UnitsPackages.Add(new UnitsViewModel(up.ProductName, up.ProductCode, CurrencyFormatProvider.GetFormatProvider(up.CurrencyId), up.Price, false, true, true, up.Units));
				}

				// Buying extra units is enabled only when at least one package is offered.
				IsUpdateLicenseEnabled = UnitsPackages.Count > 0;

				// Each refresh resets the selection to the first package. With no packages the
				// selection becomes null, and the totals fall back to their empty values.
				SelectedMonthlyUnitsPackage = UnitsPackages.FirstOrDefault();

				_GetMyOrders();
			}
		}

		/// <summary>
		/// Gets the an archive usage display.
		/// </summary>
		protected virtual void _GetArchiveUsage()
		{
			// Records are requested from UsageFrom onwards. The filter keeps everything before
			// midnight following UsageTo, so the whole UsageTo day is included; for UsageTo on the
			// 14th, Date must be earlier than the 15th at 00:00.
			ArchiveUsage = _PatientDataSource
                .GetArchiveUsage(UsageFrom)
                .Where(a => a.Date < UsageTo.AddDays(1))
                .ToArray();
		}

		/// <summary>
		/// Gets the license usage display.
		/// </summary>
		protected virtual void _GetLicenseUsage()
		{
            // This uses the same inclusive end-of-day filter as the archive usage.
            Usage = _PatientDataSource
                .GetLicenseUsage(UsageFrom)
                .Where(u => u.Date < UsageTo.AddDays(1))
                .ToArray();
		}
		#endregion

		#region IDataErrorInfo Members

		/// <summary>
		/// Error in checking the packages overall.
		/// </summary>
		public string Error
		{
			get
			{
				StringBuilder errorMessage = new StringBuilder();

				// Only the quantity is validated. An empty Error means the input is valid, and the
				// purchase check relies on that.
				if (this["UnitsPackageQuantity"].Length > 0)
				{
					errorMessage.Append(this["UnitsPackageQuantity"]);
				}

				return errorMessage.ToString();
			}
		}

		/// <summary>
		/// Validate a specific property.
		/// </summary>
		/// <param name="columnName">The property to check.</param>
		/// <returns>The error message, or an empty string if valid.</returns>
		public string this[string columnName]
		{
			get
			{
				string result = String.Empty;

				// Zero packages is accepted; only negative quantities are rejected.
				if (columnName == "UnitsPackageQuantity" && UnitsPackageQuantity < 0)
				{
					result = "The number of units packages can't be less than zero";
				}

				return result;
			}
		}
		#endregion

	}
}
