/*
 * Shows whether the system is activated and, once it is, lists the licensed features that can be
 * bought and totals the selected ones. A refresh asks the data source about activation, then loads
 * features on a background thread and fills Features through the UI dispatcher. Each feature's
 * PropertyChanged is hooked as the feature is added, so changes to price or selection refresh
 * OrderTotalString. Purchasing runs through base-class hooks: they check there is something to
 * buy, build the confirm text, send the product codes, then mark those features as taken and
 * refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Toolbox.Utils;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Admin.FeatureViewModels;
using ralvaTra.Patient.ViewModels.Properties;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels.Admin
{
	//======================================================================
	public class DesktopLicenseViewModel : LicenseViewModelBase
	{
		#region Fields

		private string _activationMessageString;
		private bool _isActivated;
		/// <summary>
		/// Features offered for purchase, rebuilt on each refresh.
		/// </summary>
		private ObservableCollection<FeatureViewModel> _features;
		/// <summary>
		/// Taken from the currency of the first available feature; null until features have loaded.
		/// </summary>
		private IFormatProvider _formatProvider;
        #endregion Fields

        //====================================================================== 
        public DesktopLicenseViewModel(PatientStateManager state,
                                       IPatientData source)
            : base(source, state)
        {
            // Subscribing here keeps item handlers wired as the collection changes.
            Features = new ObservableCollection<FeatureViewModel>();
            Features.CollectionChanged += _FeaturesCollectionChanged;
        }

        //======================================================================
        public string ActivationMessageString
        {
        	get { return _activationMessageString; }
        	set
        	{
        		_activationMessageString = value;
        		_SendPropertyChanged("ActivationMessageString");
        	}
        }

		//------------------------------------------------------------------
		public bool IsActivated
		{
			get { return _isActivated; }
			set
			{
				_isActivated = value;
				_SendPropertyChanged("IsActivated");
				// Only the not-activated case sets a message; becoming activated leaves the last
				// message as it was.
				if (!_isActivated)
				{
					ActivationMessageString = _LoadString("EvaluationStartedDescriptionString");
				}
			}
		}

		public ObservableCollection<FeatureViewModel> Features
		{
			get { return _features; }
			set 
			{ 
				_features = value;
				_SendPropertyChanged("Features");
			}
		}

		public IEnumerable<FeatureViewModel> NewFeatures
		{
			get
			{
				// A feature counts as new only when it is both selected and enabled.
				return Features.Where(f => f.IsSelected && f.IsEnabled);
			}
		}

		public string OrderTotalString
		{
			get
			{
				// Sums the new features' prices and formats them as currency with two decimals;
				// for example prices 10 and 5.5 give 15.5, shown as 15.50 in the chosen currency.
				// While the provider is null, the current culture's currency format is used.
				return NewFeatures.Sum(f => f.Price).ToString(@"c2", _formatProvider);
			}
		}

		//------------------------------------------------------------------
        protected override void _OnRefreshLicenseData()
        {
            IsActivated = _PatientDataSource.IsActivated();
            if (IsActivated)
            {
                // Features and orders are fetched only for an activated system.
                _GetAllFeatures();
                _GetMyOrders();
            }
        }

		//------------------------------------------------------------------
		private void _GetAllFeatures()
		{
		    try
		    {
                ThreadStart ts = delegate
                {
                    try
                    {
                    using (new WaitCursor())
                    {
                        // Runs on the new thread, so this call does not block the UI.
                        LicensedFeature[] availableFeatures = _PatientDataSource.GetAvailableFeatures();


                        if (availableFeatures.Any())
                        {
                            // Every price in the list is formatted with this one provider.
                            _formatProvider = CurrencyFormatProvider.GetFormatProvider(availableFeatures.First().CurrencyId);
                            _SendPropertyChanged("OrderTotalString");
                        }

                        // Features is changed through the UI dispatcher because views bound to an
                        // ObservableCollection expect changes on their own thread.
                        Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Cleared before the refill, so repeated refreshes do not
                                // duplicate entries.
                                Features.Clear();
                                foreach (var f in availableFeatures.Select(f => new FeatureViewModel(
                                                                 f.ProductName, f.ProductCode, _formatProvider, f.Price,
                                                                 f.IsFeatureOwned, !f.IsFeatureOwned && f.IsActive,
                                                                 f.IsActive)))
                                {
                                    Features.Add(f);
                                }
                            });
                    }
                    }
                    catch
                    {
                        // Any failure while loading leaves Features as it was and is not reported.
                        return;
                    }
                };
                // Starts the load and returns at once; the collection fills later.
                new Thread(ts).Start();
		    }
		    catch 
		    {
		        return;
		    }
		}

		//-----------------------------------------------------------------------
		private void _FeaturesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Each added feature is hooked so that changes to it update the order total.
					if (e.NewItems != null)
					{
						foreach (INotifyPropertyChanged item in e.NewItems)
						{
							item.PropertyChanged += _FeaturePropertyChanged;
						}
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					if (e.OldItems != null)
					{
						foreach (INotifyPropertyChanged item in e.OldItems)
						{
							item.PropertyChanged -= _FeaturePropertyChanged;
						}
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					// A reset unhooks and hooks whatever item lists the event carries.
					if (e.OldItems != null)
					{
						foreach (INotifyPropertyChanged item in e.OldItems)
						{
							item.PropertyChanged -= _FeaturePropertyChanged;
						}
					}
					if (e.NewItems != null)
					{
						foreach (INotifyPropertyChanged item in e.NewItems)
						{
							item.PropertyChanged += _FeaturePropertyChanged;
						}
					}
					break;
				default:
					break;
			}
		}

		//-----------------------------------------------------------------------
		private void _FeaturePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these three properties can change the total, so other property changes are
			// ignored.
			if (e.PropertyName == "Price" ||
				e.PropertyName == "IsSelected" ||
				e.PropertyName == "IsEnabled")
			{
				_SendPropertyChanged("OrderTotalString");
			}
		}
		//------------------------------------------------------------------
		protected override bool _OnCanPurchase()
		{
			// Nothing can be bought before activation, whatever the base class allows.
			if (!IsActivated)
			{ 
				return false;
			}
			return 
				NewFeatures != null &&
				NewFeatures.Count() > 0 &&
				base._OnCanPurchase();
		}

        //------------------------------------------------------------------
		protected override void _OnExecutePurchase()
		{
            _UpdateLicensedFeatures();
        }
        //------------------------------------------------------------------
        protected override void _OnPostExecutePurchase()
        {
			// Disabling the bought features first empties NewFeatures so the total drops to zero;
			// then the refresh reloads from the data source, and the base hook runs last.
			_SetNewFeaturesOwned();
			_OnRefreshLicenseData();
			base._OnPostExecutePurchase();
        }

		//------------------------------------------------------------------
		protected override string _GetConfirmPurchaseMessage()
		{
			var product = new StringBuilder();
			foreach (var item in NewFeatures.Select(f => f.Name))
			{
				// Names are joined as "A, B, " and the trailing comma and space are trimmed,
				// giving "A, B".
				product.AppendFormat("{0}, ", item);
			}
			return string.Format(_LoadString("ConfirmPurchaseQuestionString"), OrderTotalString, product.ToString().TrimEnd(new[] { ' ', ',' }));
		}
        #region Private Methods

        private void _UpdateLicensedFeatures()
        {
            if (!IsActivated)
            {
                // Guards the purchase call itself, separately from the CanPurchase check.
                throw new InvalidOperationException("the system must be activated first");
            }
            // Sends only the product codes of the selected, enabled features.
            _PatientDataSource.UpdateLicensedFeatures(NewFeatures.Select(f => f.ProductCode).ToArray());
        }

        private void _SetNewFeaturesOwned()
        {
			// Takes a snapshot of the set first, since disabling an item removes it from the
			// lazily evaluated NewFeatures.
			foreach (var item in NewFeatures.ToArray())
			{
				item.IsEnabled = false;
			}
        }

        #endregion Private Methods

        //------------------------------------------------------------------
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
        }
    }
}
