/*
 * Lets the user add weighted label entries to the combination of the reference selected in the
 * shared FENVEZA references view model, and remove the selected entry. It reads the selected
 * reference and its Items collection from that shared view model. It listens for SelectedReference
 * changes and for changes to that collection, and re-announces the available labels whenever
 * either changes. An add builds a LabelCombinationItem from the reference name, the chosen label
 * and its weight, then clears the chosen label so the weight returns to 1.
 */
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using System.ComponentModel;
using Toolbox.Utils.ExtensionMethods;
using System.Collections.Specialized;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Settings
{
	public class AddCombinationItemViewModel : SensorsViewModelBase
	{
		#region fields
		private FENVEZAReferencesViewModel _fenvezaReferencesViewModel;
		private LabelCombinationItem _combinationItem;
		private bool _isAddCombinationViewVisible;
		private double _newLabelWeight;
        #endregion fields

        #region Public Interface

        public Label SelectedReference { get { return _fenvezaReferencesViewModel.SelectedReference; } }

        /// <summary>
        /// Showing the view creates a fresh label to edit, while hiding it keeps the current one.
        /// The constructor sets this to true, so a label exists from the start.
        /// </summary>
        public bool IsAddCombinationViewVisible
		{
			get { return _isAddCombinationViewVisible; }
			set
			{
				_isAddCombinationViewVisible = value;
				if(_isAddCombinationViewVisible)
				{
					_CreateNewLabel();
				}
				_SendPropertyChanged("IsAddCombinationViewVisible");
			}
		}

		public double NewLabelWeight
		{
			get { return _newLabelWeight; }
			set
			{
				_newLabelWeight = value;
				_SendPropertyChanged("NewLabelWeight");
			}
		}

		/// <summary>
		/// Clearing the label resets the weight to 1, which is how the weight returns to its
		/// default after an add or an applied configuration.
		/// </summary>
		public Label NewLabel
		{
			get { return _newLabel; }
			set
			{
				_newLabel = value;
				_SendPropertyChanged("NewLabel");
				if(value == null)
				{
					NewLabelWeight = 1;
				}
			}
		}

        #endregion Public Interface

		#region Constructor
		public AddCombinationItemViewModel( SignumStateManager state, 
											MontageGroupViewModel groupVm, 
											FENVEZAReferencesViewModel fenvezaReferencesViewModel ) : base(state, groupVm)
		{
			this._fenvezaReferencesViewModel = fenvezaReferencesViewModel;
			this._fenvezaReferencesViewModel.PropertyChanged += _FENVEZAReferencesViewModelPropertyChanged;

			IsAddCombinationViewVisible = true;
		}
        #endregion Constructor

        #region Event Handlers
        /// <summary>
        /// Unsubscribing before subscribing keeps the handler attached only once to the Items
        /// collection, even when the same reference is selected again. The property name is
        /// re-raised so bindings to SelectedReference here pick up the new value.
        /// </summary>
        private void _FENVEZAReferencesViewModelPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if(e.PropertyName == nameof(FENVEZAReferencesViewModel.SelectedReference))
			{
				if(_fenvezaReferencesViewModel.SelectedReference != null && _fenvezaReferencesViewModel.Items != null)
				{
					_fenvezaReferencesViewModel.Items.CollectionChanged -= _CombinationItemsCollectionChanged;
					_fenvezaReferencesViewModel.Items.CollectionChanged += _CombinationItemsCollectionChanged;
				}

				_NotifyAvailableLabelsChanged();

				_SendPropertyChanged(e.PropertyName);
			}
		}

		private void _CombinationItemsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			_NotifyAvailableLabelsChanged();
		}

		/// <summary>
		/// When the cache reports its changes as applied, the half-entered label is dropped.
		/// </summary>
		protected override void _ConfigCacheStatusChanged( object sender, ConfigCacheEventArgs e )
		{
			base._ConfigCacheStatusChanged( sender, e );
			if(e.Applied)
			{
				NewLabel = null;
			}
		}
		#endregion Event Handlers

		#region SensorsViewModelBase Overrides
		/// <summary>
		/// An add needs four things: a selected reference with a combination, a chosen label, no
		/// existing entry with that label name (compared ignoring case), and a non-zero weight.
		/// Negative weights pass this check.
		/// </summary>
		protected override bool CanAddItem() {
			if (_fenvezaReferencesViewModel.SelectedReference == null ||
				_fenvezaReferencesViewModel.SelectedReference.LabelCombination == null ||
				_newLabel == null)
			{
				return false;
			}
			else if(_fenvezaReferencesViewModel.Items.FirstOrDefault(i => i.LabelName.EqualsOrdinalIgnoreCase(NewLabelName)) != null)
			{
				return false; //combination item already exists in the reference to this label is already covered
			}
			else if(_newLabelWeight == 0)
			{
				return false;
			}
			return true;
		}

		protected override void ExecuteAddItem()
		{
			_combinationItem = new LabelCombinationItem(
				_fenvezaReferencesViewModel.SelectedReference.Name,
				_newLabel.Name,
				_newLabelWeight );
			_fenvezaReferencesViewModel.Items.Add( _combinationItem );
			NewLabel = null;
			_combinationItem = null;
			_NotifyAvailableLabelsChanged();
		}

		protected override bool CanDeleteItem()
		{
			return _fenvezaReferencesViewModel.SelectedCombinationItem != null;
		}

		protected override void ExecuteDeleteItem()
		{
			_fenvezaReferencesViewModel.Items.Remove( _fenvezaReferencesViewModel.SelectedCombinationItem );
			_NotifyAvailableLabelsChanged();
		}

		#endregion SensorsViewModelBase Overrides

		#region IExistingAndAvailableLabelsViewModelBase
		public override IEnumerable<Label> AvailableLabels
		{
			get {
				if(SelectedLabelSystem == null)
				{
					return new Label[0];
				}
				// Existing labels are removed from the head's FENVEZA labels; with no label system the
				// list is empty.
				return SelectedLabelSystem.FENVEZALabels.Except( ExistingLabels ).ToList();
			}
		}

		public override IEnumerable<Label> ExistingLabels
		{
			get {
				if(_fenvezaReferencesViewModel.Items == null)
				{ //happens when remotely switching between fenveza montage and sleep montage groups
					// With no Items, every FENVEZA label counts as existing, so AvailableLabels
					// returns an empty list.
					return SelectedLabelSystem.FENVEZALabels.ToList();
				}
				// Each entry maps to the label in AllLabels whose name matches ignoring case.
				// First throws InvalidOperationException when an entry names no known label.
				return _fenvezaReferencesViewModel.Items.Select( i => AllLabels.First( l => l.Name.EqualsOrdinalIgnoreCase( i.LabelName ) ) ).ToList();
			}
		}
		#endregion IExistingAndAvailableLabelsViewModelBase
	}
}
