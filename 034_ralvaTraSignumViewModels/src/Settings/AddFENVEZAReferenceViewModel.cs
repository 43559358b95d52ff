/*
 * Creates a new FENVEZA reference label and adds it to References in the way SelectedGenerateType
 * picks: an empty combination, an average over all head labels, or a copy of the reference
 * selected in the shared references view model. After the add, the new label becomes the selected
 * reference, a fresh label is prepared, and the shared view model leaves adding mode. Cancel
 * prepares a fresh label and leaves adding mode without adding anything.
 */
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Settings
{
	public class AddFENVEZAReferenceViewModel : SensorsViewModelBase
	{
		#region fields
		private bool _isAddReferenceViewVisible = false;
		private ReferenceGenerationType _selectedGenerateType;
		private FENVEZAReferencesViewModel _fenvezaReferencesViewModel;
		#endregion fields

		#region LabelBinding Overrides
		/// <summary>
		/// Fixed at -1 for every reference label this view model creates, as is the longitude
		/// below.
		/// </summary>
		protected override double _NewLabelAzimuth
		{
			get { return -1; }
		}

		protected override double _NewLabelLongitude
		{
			get { return -1; }
		}

		protected override SeriesDescription _NewLabelDescription
		{
			get { return _SeriesDescriptionHelper.FENVEZACombinationSeriesDescription; }
		}
		#endregion LabelBinding Overrides

		#region Public Interface
		/// <summary>
		/// Showing the view starts with a fresh label to edit.
		/// </summary>
		public bool IsAddReferenceViewVisible
		{
			get { return _isAddReferenceViewVisible; }
			set
			{
				_isAddReferenceViewVisible = value;
				if(_isAddReferenceViewVisible)
				{
					_CreateNewLabel();
				}
				_SendPropertyChanged("IsAddReferenceViewVisible");
			}
		}

		public ReferenceGenerationType SelectedGenerateType
		{
			get { return _selectedGenerateType; }
			set
			{
				_selectedGenerateType = value;
				_SendPropertyChanged("SelectedGenerateType");
			}
		}

		public Command CancelCommand { get; private set; }
		#endregion Public Interface

		#region Constructor
		public AddFENVEZAReferenceViewModel(SignumStateManager state,
										MontageGroupViewModel groupVm,
										FENVEZAReferencesViewModel fenvezaReferencesViewModel) : base(state, groupVm)
		{
			this._fenvezaReferencesViewModel = fenvezaReferencesViewModel;

			this.CancelCommand = new Command(this._CanCancel, this._ExecuteCancel);
		}
		#endregion Constructor

		#region LabelBinding Overrides
		/// <summary>
		/// Announcing SelectedGenerateType together with the new label keeps the type selector in
		/// step when the label is replaced.
		/// </summary>
		protected override void _NotifyNewLabel()
		{
			base._NotifyNewLabel();
			_SendPropertyChanged( "SelectedGenerateType" );
		}
		#endregion LabelBinding Overrides

		#region Commands
		private bool _CanCancel()
		{
			return IsAddReferenceViewVisible;
		}

		private void _ExecuteCancel()
		{
			_CreateNewLabel();
			_fenvezaReferencesViewModel.IsAddingReference = false;
		}
		#endregion Commands

		#region SensorsViewModelBase Overrides
		/// <summary>
		/// For New, Average and Duplicate the name must be non-empty and unique, and Duplicate also
		/// needs a selected reference to copy. When References is null, nothing can be added.
		/// </summary>
		protected override bool CanAddItem()
		{
			if(References == null)
			{
				return false;
			}

			switch(SelectedGenerateType)
			{
			case ReferenceGenerationType.New: {
				return _IsNameNonEmptyAndUnique(NewLabelName);
			}
			case ReferenceGenerationType.Average: {
				return _IsNameNonEmptyAndUnique(NewLabelName);
			}
			case ReferenceGenerationType.Laplace: {
					return false;
			}
			case ReferenceGenerationType.Duplicate: {
				return _fenvezaReferencesViewModel.SelectedReference != null && _IsNameNonEmptyAndUnique(NewLabelName);
			}
			}

			return false;
		}

		protected override void ExecuteAddItem()
		{
			switch(SelectedGenerateType)
			{
			case ReferenceGenerationType.New: {
				_newLabel.LabelCombination = new LabelCombination( NewLabelName );
				_newLabel.SubscribeToChange();
				break;
			}
			case ReferenceGenerationType.Average: {
				// Builds one combination item per head label, each linking the new reference name
				// to that label's name.
				_newLabel.LabelCombination = new LabelCombination(
					NewLabelName,
					HeadLabels.Select( l => new LabelCombinationItem( NewLabelName, l.Name ) )
				);
				_newLabel.SubscribeToChange();
				break;
			}
			case ReferenceGenerationType.Laplace: {
				throw new System.NotImplementedException();
			}
			case ReferenceGenerationType.Duplicate: {
				// The name is read before _newLabel is replaced by the copy, and is then written
				// onto the copy.
				var name = NewLabelName;
				_newLabel = _fenvezaReferencesViewModel.SelectedReference.Duplicate() as Label;
				_newLabel.Name = name;
				break;
			}
			}

			References.Add( _newLabel );

			_fenvezaReferencesViewModel.SelectedReference = _newLabel;

			_CreateNewLabel();
			_fenvezaReferencesViewModel.IsAddingReference = false;
		}
		#endregion SensorsViewModelBase Overrides

		#region IExistingAndAvailableLabelsViewModelBase
		/// <summary>
		/// No labels are offered for selection while a reference is being added.
		/// </summary>
		public override IEnumerable<Label> AvailableLabels
		{
			get { return new Label[0]; }
		}
		#endregion IExistingAndAvailableLabelsViewModelBase

	}
}
