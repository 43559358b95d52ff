/*
 * Edits the display settings of the selected traces in the perspective's review montage, or in its
 * acquisition montage when constructed with acquire set, and turns list choices, checkboxes,
 * colour, polarity and baseline into per-trace values. Each setter writes its value into every
 * selected MontageTrace, records the old and new value in a MontageChanges entry for most
 * settings, and then reapplies the perspective through _UpdateMontage. The reverse path is
 * _UpdateSelectedValues, run when the selection is set: it reads the visible selected traces and
 * fills the backing fields and value lists directly rather than through the setters. A common
 * value is shown as itself, and mixed values are shown as indeterminate (null, SelectNone,
 * Polarity.Null or colour 0). _montage is a cached reference that _RefreshMontage re-reads under a
 * static lock before each use. IsOpen flushes pending montage edits and watches the trace
 * collection while the popup is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.DisplayTypes;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Signum.ViewModels.Settings;


namespace ralvaTra.Signum.ViewModels {
	public class SingleChannelControlViewModel : ViewModelBase {

		/// <summary>
		/// Source of the perspective whose Montage or AcquireMontage is read and applied; nulled in
		/// Dispose, after which _UpdateMontage does nothing.
		/// </summary>
		private PerspectiveSelector _perspectiveSelector;
		private MontageGroupViewModel _montageGroupViewModel;

		/// <summary>
		/// Stays null when only the selector constructor is used, which is why IsOpen checks it
		/// before touching configuration.
		/// </summary>
		private SignumStateManager _state;
		/// <summary>
		/// Chooses the acquisition montage and all-channel control, and keeps the selection in
		/// _selectedTraceIds instead of in the state manager.
		/// </summary>
		private bool _acquire;
		private bool _isEnabled = true;
		private bool _isMontageHeadVisible;
		private bool _isOpen;
		/// <summary>
		/// Set by Traces_CollectionChanged while the popup is open and cleared when it closes, so
		/// the montage is reapplied at most once per close.
		/// </summary>
		private bool _montageModifiedWhilePopup;

		/// <summary>
		/// Only used in acquire mode; in review mode the selection lives in
		/// _state.SelectedTraceIds.
		/// </summary>
		private Guid[] _selectedTraceIds;

		/// <summary>
		/// Holds 0 when the selected traces have different colours.
		/// </summary>
		private uint _selectedColor;

		private ValuesWithUnit _sensitivityItems;
		private ValuesWithUnit _deflectionItems;
		private ValuesWithUnit _LPFItems;
		private ValuesWithUnit _HPFItems;

		private Polarity _selectedPolarity = Polarity.Negativ;
		/// <summary>
		/// Null means the selected traces disagree, which the view can show as an indeterminate
		/// checkbox; a null value is stored but never written to traces.
		/// </summary>
		private Nullable<Boolean> _isNotchEnabled;
		private Nullable<Boolean> _isTraceEnabled;
		private Nullable<Boolean> _isNumericalEnabled;

		private Double _baseLine;

		private MontageViewModel _montageVm;
		private bool _isTransparencyEnabled = true;
		/// <summary>
		/// Static, so refreshing and applying the montage are serialized across every instance of
		/// this view model, not just within one.
		/// </summary>
		private static readonly object _lockMontage = new object();
		/// <summary>
		/// Cached montage reference, reassigned by _RefreshMontage; code that reads it without a
		/// refresh sees whatever was last loaded.
		/// </summary>
		private Montage _montage;


		#region Constructor

		/// <summary>
		/// Builds the commands, then loads the value lists and applies the user's sensitivity unit
		/// through _Initialize; _state and _acquire are not yet set at this point.
		/// </summary>
		public SingleChannelControlViewModel(PerspectiveSelector selector) {
			HideSelectedCommand = new Command(_CanHide, _ExecuteHideSelected);
			ShowAllCommand = new Command(_CanShowAll, _ExecuteShowAll);
			ShowOnlySelectedCommand = new Command(_CanShowSelectedOnly, _ExecuteShowOnlySelected);
			ResetToNormalCommand = new Command(_CanReset, _ExecuteReset);
			DuplicateMontageCommand = new Command(_canDuplicateMontage, _ExecuteDuplicateMontage);

			_perspectiveSelector = selector;
			_Initialize();

			UserConfiguration.UserSettingsLoaded += _UserConfigurationUserSettingsLoaded;
		}


		/// <summary>
		/// Reapplies the selected sensitivity unit string and multiplier when user settings are
		/// reloaded.
		/// </summary>
		private void _UserConfigurationUserSettingsLoaded() {
			var unit = UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit;
			_sensitivityItems.UpdateUnit(unit.UnitString, unit.Multiplier);
		}


		/// <summary>
		/// Makes every trace of the cached montage visible without recording changes, applies the
		/// montage and closes the popup.
		/// </summary>
		private void _ExecuteShowAll() {
			foreach(MontageTrace trace in _montage.Traces) {
				trace.Visible = true;
			}
			_UpdateMontage(null);
			IsOpen = false;
		}


		/// <summary>
		/// Enabled only when some trace is hidden; comparing with true turns a null from the
		/// null-conditional chain into false.
		/// </summary>
		private bool _CanShowAll() {
			return _montage?.Traces?.Any(x => x.Visible == false) == true;
		}


		/// <summary>
		/// Proposes "Copy Of" plus the current montage name, shows the dialog with this view model
		/// as its data context so it can edit NewMontageName, and on a true result duplicates the
		/// perspective's Montage under that name and hands it to the selector. Any exception is
		/// reported through _state.Error.
		/// </summary>
		private void _ExecuteDuplicateMontage() {
			try {
				NewMontageName = "Copy Of " + _state.Perspective.Montage.Name;
				if (_GetService<Patient.Data.IDialogService>()
					.ShowTransparentDialog("ralvaTra.Signum.Controls.Settings.NewMontageDialog",
					"ralvaTra.Signum.Controls",
					this, 0.9).Value) {
					Montage montage = _state.Perspective.Montage.Duplicate() as Montage;
					montage.Name = NewMontageName;
					_perspectiveSelector.SetMontage(montage, true);
				}
			}
			catch(Exception e) {
				_state.Error = e;
			}
		}

		private bool _canDuplicateMontage() {
			// Always allow to duplicate a montage
			return true;
		}

		#endregion

		/// <summary>
		/// Chains to the selector constructor first, so list loading and configuration
		/// subscriptions happen before _acquire and _state are assigned.
		/// </summary>
		public SingleChannelControlViewModel(SignumStateManager state, PatientStateManager proxy, bool acquire = false)
			: this(state.PerspectiveSelector) {

			_acquire = acquire;

			_state = state;

			state.ConfigLoaded += state_ConfigLoaded;
			state.PerspectiveChanged += PerspectiveSelector_PerspectiveUpdated;
		}

		public Boolean IsEnabled {
			get { return _isEnabled; }
			set {
				_isEnabled = value;
				_SendPropertyChanged("IsEnabled");
			}
		}

		/// <summary>
		/// Keeps the montage view model showing the montage this panel edits; change flags for the
		/// other montage are ignored.
		/// </summary>
		private void PerspectiveSelector_PerspectiveUpdated(object sender, PerspectiveUpdatedEventArgs e) {
			if(_acquire) {
				if(e.Changed.HasFlag(PerspectiveChangedProperties.AcquireMontage) && MontageViewModel != null) {
					MontageViewModel.SelectedMontage = _state.Perspective.AcquireMontage;
				}
			}
			else {
				if(e.Changed.HasFlag(PerspectiveChangedProperties.Montage) && MontageViewModel != null) {
					MontageViewModel.SelectedMontage = _state.Perspective.Montage;
				}
			}

		}

		/// <summary>
		/// Stays false until state_ConfigLoaded has built MontageViewModel.
		/// </summary>
		public Boolean IsMontageHeadVisible {
			get {
				return _isMontageHeadVisible;
			}
		}

		/// <summary>
		/// Rebuilds the montage group view model, picks the label system whose id matches the
		/// perspective's, or the first one when none matches. SingleOrDefault throws if two label
		/// systems share the id. It then creates MontageViewModel on top of it and reveals the
		/// montage head.
		/// </summary>
		private void state_ConfigLoaded() {
			_montageGroupViewModel = new MontageGroupViewModel(_state, null);
			_montageGroupViewModel.SelectedLabelSystem = _montageGroupViewModel.LabelSystems.SingleOrDefault(l => l.LabelSystemId == _state?.Perspective?.LabelSystemId);
			if(_montageGroupViewModel.SelectedLabelSystem == null) {
				_montageGroupViewModel.SelectedLabelSystem = _montageGroupViewModel.LabelSystems.FirstOrDefault();
			}
			MontageViewModel = new MontageViewModel(_state, null, _montageGroupViewModel);

			_isMontageHeadVisible = true;
			_SendPropertyChanged("IsMontageHeadVisible");
		}

		public Command HideSelectedCommand { get; private set; }
		public Command ShowAllCommand { get; private set; }
		public Command ShowOnlySelectedCommand { get; private set; }
		public Command ResetToNormalCommand { get; private set; }
		public Command DuplicateMontageCommand { get; private set; }

		public SolidColorBrush[] TraceColors {
			get {
				return SignumColors.TraceBrushes;
			}
		}


		/// <summary>
		/// Raises the change first, then, if a state manager exists, applies any modified editable
		/// montages from ConfigCache and reapplies the perspective flag for this mode. Opening
		/// removes the handler before adding it so repeated opens never subscribe twice. Closing
		/// unsubscribes and, if the trace collection changed meanwhile, reapplies the montage once.
		/// Exceptions go to _state.Error.
		/// </summary>
		public Boolean IsOpen {
			get { return _isOpen; }
			set {
				_isOpen = value;
				_SendPropertyChanged("IsOpen");

				if(_state == null) {
					return;
				}

				try {
					if(_state.ConfigCache.MontagesEditable.Modified.Length > 0) {
						_state.ConfigCache.Apply();

						if(_acquire) {
							_state.ApplyPerspective(PerspectiveChangedProperties.AcquireMontage);
						}
						else {
							_state.ApplyPerspective(PerspectiveChangedProperties.Montage);
						}
					}

					if(_isOpen) {
						_state.Perspective.Montage.Traces.CollectionChanged -= Traces_CollectionChanged;
						_state.Perspective.Montage.Traces.CollectionChanged += Traces_CollectionChanged;
					}
					else {
						_state.Perspective.Montage.Traces.CollectionChanged -= Traces_CollectionChanged;
						if(_montageModifiedWhilePopup) { //montage got changed while the popup was open, reset everything to make sure the changes are all applyied
							_montageModifiedWhilePopup = false;
							_UpdateMontage(null);
						}
					}
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		private void Traces_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			_montageModifiedWhilePopup = true;
		}

		/// <summary>
		/// Setting null, as hiding does, clears the selection without refreshing the displayed
		/// values; any other value reloads them through _UpdateSelectedValues.
		/// </summary>
		public Guid[] SelectedTraceIds {
			get {
				if(_acquire) {
					return _selectedTraceIds;
				}
				return _state.SelectedTraceIds;
			}
			set {
				if(_acquire) {
					_selectedTraceIds = value;
				}
				else {
					_state.SelectedTraceIds = value;
				}

				if(value != null) {
					_UpdateSelectedValues();
				}
			}
		}

		public Guid HoveringTraceId { get; set; }

		/// <summary>
		/// Writes the colour to every selected trace and applies the montage; unlike the other
		/// setters it records no change and does not mark traces special.
		/// </summary>
		public UInt32 SelectedColor {
			get { return _selectedColor; }
			set {
				try {
					_selectedColor = value;
					_UpdateChannelColor(value);
					_SendPropertyChanged("SelectedColor");
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		public ValueWithUnit[] Sensitivities {
			get {
				if(_sensitivityItems == null) {
					return new ValueWithUnit[0];
				}
				return _sensitivityItems.Items;
			}
		}

		/// <summary>
		/// Selecting a sensitivity writes it to the selected traces and refreshes the baseline
		/// limits, which are derived from it.
		/// </summary>
		public ValueWithUnit SelectedSensitivity {
			get {
				if(_sensitivityItems == null) {
					return null;
				}
				return _sensitivityItems.SelectedValue;
			}
			set {
				try {
					_sensitivityItems.Select(value.Value);
					_UpdateChannelSensitivity(value.Value);
					_SendPropertyChanged("MaximumBaseline");
					_SendPropertyChanged("MinimumBaseline");
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		public ValueWithUnit[] Deflections {
			get {
				if(_deflectionItems == null) {
					return new ValueWithUnit[0];
				}
				return _deflectionItems.Items;
			}
		}

		/// <summary>
		/// Like SelectedSensitivity, this goes through the list's Select and then writes the value
		/// to every selected trace; exceptions end in _state.Error.
		/// </summary>
		public ValueWithUnit SelectedDeflection {
			get {
				if(_deflectionItems == null) {
					return null;
				}
				return _deflectionItems.SelectedValue;
			}
			set {
				try {
					_deflectionItems.Select(value.Value);
					_UpdateChannelDeflection(value.Value);
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		public ValueWithUnit[] LPFs {
			get {
				if(_LPFItems == null) {
					return new ValueWithUnit[0];
				}
				return _LPFItems.Items;
			}
		}

		/// <summary>
		/// LowPass is backed by the high-cut list and HighPass by the low-cut list, matching the
		/// cut-off each filter sets.
		/// </summary>
		public ValueWithUnit LowPass {
			get {
				if(_LPFItems == null) {
					return null;
				}
				return _LPFItems.SelectedValue;
			}
			set {
				try {
					_LPFItems.Select(value.Value);
					_ApplyLPFFilter(value.Value);
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		public ValueWithUnit[] HPFs {
			get {
				if(_HPFItems == null) {
					return new ValueWithUnit[0];
				}
				return _HPFItems.Items;
			}
		}

		public ValueWithUnit HighPass {
			get {
				if(_HPFItems == null) {
					return null;
				}
				return _HPFItems.SelectedValue;
			}
			set {
				try {
					_HPFItems.Select(value.Value);
					_ApplyHPFFilter(value.Value);
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		/// <summary>
		/// Only a definite true or false is pushed to the traces; the indeterminate null just
		/// updates the checkbox.
		/// </summary>
		public Nullable<Boolean> IsNotchEnabled {
			get { return _isNotchEnabled; }
			set {
				try {
					_isNotchEnabled = value;
					_SendPropertyChanged("IsNotchEnabled");

					if(value.HasValue) {
						_UpdateChannelNotch(value.Value);
					}
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		public Nullable<Boolean> IsTraceEnabled {
			get { return _isTraceEnabled; }
			set {
				try {
					_isTraceEnabled = value;
					_SendPropertyChanged("IsTraceEnabled");

					if(value.HasValue) {
						_UpdateChannelTrace(value.Value);
					}
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		public Nullable<Boolean> IsNumericalEnabled {
			get { return _isNumericalEnabled; }
			set {
				try {
					_isNumericalEnabled = value;
					_SendPropertyChanged("IsNumericalEnabled");

					if(value.HasValue) {
						_UpdateChannelNumerical(value.Value);
					}
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		/// <summary>
		/// Stores and announces the polarity, then writes it to every selected trace with a change
		/// record.
		/// </summary>
		public Polarity SelectedPolarity {
			get { return _selectedPolarity; }
			set {
				try {
					_selectedPolarity = value;
					_SendPropertyChanged("SelectedPolarity");
					_UpdateChannelPolarity(value);
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		/// <summary>
		/// Baseline range is plus or minus five times the selected sensitivity, truncated toward
		/// zero by the cast: sensitivity 7.5 gives -37.5, so -37 here and 37 for the maximum. With
		/// no selection the range is -100 to 100.
		/// </summary>
		public Int32 MinimumBaseline {
			get {
				if(SelectedSensitivity == null) {
					return -100;
				}

				return (Int32)(-1 * SelectedSensitivity.Value * 5.0);
			}
		}

		public Int32 MaximumBaseline {
			get {
				if(SelectedSensitivity == null) {
					return 100;
				}

				return (Int32)(SelectedSensitivity.Value * 5.0);
			}
		}

		/// <summary>
		/// Writes the baseline to every selected trace, marking them special, with no change
		/// record.
		/// </summary>
		public Double BaseLine {
			get { return _baseLine; }
			set {
				try {
					_baseLine = value;
					_SendPropertyChanged("BaseLine");
					_UpdateChannelBaseline(value);
				}
				catch(Exception e) {
					_state.Error = e;
				}
			}
		}

		public Boolean IsTransparencyEnabled {
			get {
				return _isTransparencyEnabled;
			}
			set {
				_isTransparencyEnabled = value;
				_SendPropertyChanged("IsTransparencyEnabled");
			}
		}


		public MontageViewModel MontageViewModel {
			get { return _montageVm; }
			private set {
				_montageVm = value;
				_SendPropertyChanged("MontageViewModel");
			}
		}


		/// <summary>
		/// The lists must exist before the unit is applied; removing the handler before adding it
		/// keeps a single subscription.
		/// </summary>
		private void _Initialize() {
			_LoadItems();
			var unit = UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit;
			_sensitivityItems.UpdateUnit(unit.UnitString, unit.Multiplier);
			UserConfiguration.CurrentConfiguration.ConfigChanged -= _CurrentConfigurationConfigChanged;
			UserConfiguration.CurrentConfiguration.ConfigChanged += _CurrentConfigurationConfigChanged;
		}


		/// <summary>
		/// Only a change of sensitivity units is handled; other configuration changes are ignored.
		/// </summary>
		private void _CurrentConfigurationConfigChanged(object sender, BaseConfigChangedEventArgs<UserConfigPropertiesChanged> e) {
			if(e == null) {
				return;
			}

			if(e.Changes.ContainsKey(UserConfigPropertiesChanged.SensitivityUnits)) {
				var unit = UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit;
				_sensitivityItems.UpdateUnit(unit.UnitString, unit.Multiplier);
			}
		}


		private Boolean _CanShowSelectedOnly() {
			return _CanHide();
		}


		/// <summary>
		/// Disabled when the popup is closed, when there is no montage or selection, or when the
		/// selected count equals the visible count; with 20 visible traces and 20 selected, hiding
		/// is refused. Any exception also yields false.
		/// </summary>
		private Boolean _CanHide() {
			try {
				if(!IsOpen) {
					return false;
				}

				IEnumerable<MontageTrace> affected = _GetAffectedTracesFromMontage();
				if(affected == null || _montage == null) return false;

				if(affected.Count() == _montage.VisibleTraces.Count()) {
					return false;
				}
			}
			catch {
				return false;
			}

			return true;
		}


		/// <summary>
		/// Enabled while open when any selected trace is special or when any trace of the montage
		/// is hidden.
		/// </summary>
		private Boolean _CanReset() {
			try {
				if(!IsOpen) {
					return false;
				}

				if(_GetAffectedTracesFromMontage().Where(t => t.Special).Count() > 0
					|| _montage.VisibleTraces.Count() != _montage.Traces.Count) {
					return true;
				}
			}
			catch {
				return false;
			}

			return false;
		}


		/// <summary>
		/// The selected traces are copied to a list so the deferred query runs once before the
		/// traces are changed. Each trace's old visibility is recorded before it is hidden. The
		/// selection is cleared before the montage is applied, and the popup closes.
		/// </summary>
		private void _ExecuteHideSelected() {
			try {
				List<MontageTrace> tracesToHide = new List<MontageTrace>(_GetAffectedTracesFromMontage());

				MontageChanges changes = new MontageChanges();
				foreach(MontageTrace trace in tracesToHide) {
					changes.AddSingleChannelChange(trace.AbbreviatedName,
						Localization.Strings.VisibleString,
						trace.Visible,
						false);

					trace.Visible = false;
				}

				SelectedTraceIds = null;
				_UpdateMontage(changes);

				IsOpen = false;
			}
			catch(Exception e) {
				_state.Error = e;
			}
		}

		/// <summary>
		/// Hides every trace that is not selected and records each change; the selection and the
		/// popup stay as they are.
		/// </summary>
		private void _ExecuteShowOnlySelected() {
			try {
				List<MontageTrace> tracesToHide = new List<MontageTrace>(_GetAffectedTracesFromMontage(false));

				MontageChanges changes = new MontageChanges();
				foreach(MontageTrace trace in tracesToHide) {
					changes.AddSingleChannelChange(trace.AbbreviatedName,
						Localization.Strings.VisibleString,
						trace.Visible,
						false);

					trace.Visible = false;
				}

				_UpdateMontage(changes);
			}
			catch(Exception e) {
				_state.Error = e;
			}
		}

		/// <summary>
		/// Each selected trace first tries to reset from its copy in the editable configuration
		/// montage. When ResetToDefault returns false, it falls back to the current all-channel
		/// control. Afterwards the montage is applied with the recorded changes and the displayed
		/// values are reloaded.
		/// </summary>
		private void _ExecuteReset() {
			try {
				MontageChanges changes = new MontageChanges();
				foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
					if(!trace.ResetToDefault(_GetTraceFromConfig(_montage.MontageId, trace.TraceId))) {
						trace.ResetToACC(_GetACC(), true);
					}

					changes.AddSingleChannelChange(trace.AbbreviatedName,
						Localization.Strings.ResetToNormalString,
						false,
						true);

					_UpdateMontage(null);
				}

				_UpdateMontage(changes);

				_UpdateSelectedValues();
			}
			catch(Exception e) {
				_state.Error = e;
			}
		}


		/// <summary>
		/// Returns null when the cache, its editable montages or the montage id is missing;
		/// SingleOrDefault throws if two traces share the trace id.
		/// </summary>
		private MontageTrace _GetTraceFromConfig(Guid montageId, Guid traceId) {
			if(_state.ConfigCache == null || _state.ConfigCache.MontagesEditable == null) {
				return null;
			}

			Montage montage = _state.ConfigCache.MontagesEditable.FirstOrDefault(x => x.MontageId == montageId);
			if(montage == null) {
				return null;
			}

			return montage.Traces.SingleOrDefault(t => t.TraceId == traceId);
		}


		/// <summary>
		/// Chooses the acquisition or review all-channel control by mode and returns the result of
		/// Clone on it; callers use it as the default for non-special traces.
		/// </summary>
		private AllChannelControl _GetACC() {
			if(_acquire) {
				return _perspectiveSelector.Perspective.AcquireAllChannelControl.Clone<AllChannelControl>();
			}
			return _perspectiveSelector.Perspective.AllChannelControl.Clone<AllChannelControl>();
		}


		/// <summary>
		/// The property names passed to each list are this view model's own property names, so
		/// events forwarded by _ValuesWithUnitPropertyChanged refresh the matching bindings.
		/// </summary>
		private void _LoadItems() {
			_sensitivityItems = new ValuesWithUnit(FormatItems.Current.Sensitivities, UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit.UnitString, "Sensitivities", "SelectedSensitivity");
			_sensitivityItems.PropertyChanged += _ValuesWithUnitPropertyChanged;
			_deflectionItems = new ValuesWithUnit(FormatItems.Current.Deflections, FormatItems.Current.DeflectionUnit, "Deflections", "SelectedDeflection");
			_deflectionItems.PropertyChanged += _ValuesWithUnitPropertyChanged;
			_HPFItems = new ValuesWithUnit(FormatItems.Current.LowCuts, FormatItems.Current.FilterUnit, 3, "HPFs", "HighPass");
			_HPFItems.PropertyChanged += _ValuesWithUnitPropertyChanged;
			_LPFItems = new ValuesWithUnit(FormatItems.Current.HighCuts, FormatItems.Current.FilterUnit, "LPFs", "LowPass");
			_LPFItems.PropertyChanged += _ValuesWithUnitPropertyChanged;
		}

		/// <summary>
		/// Only visible selected traces count, and with none the previous values stay. Sensitivity
		/// follows the all-channel control when no trace is special, a shared value when all traces
		/// agree, and no selection otherwise. For example, one special trace at 10 and one normal
		/// trace at 7 give two distinct values, so nothing is selected.
		/// </summary>
		private void _UpdateSelectedValues() {
			using(var wc = new Toolbox.Utils.UITools.WaitCursor(false)) {
				_RefreshMontage();

				IEnumerable<MontageTrace> traces = _montage.VisibleTraces.Where(t => SelectedTraceIds.Contains(t.TraceId));
				if(traces.Count() == 0) {
					return;
				}

				Int32 numberOfSpecial = traces.Count(t => t.Special);
				int numberOfTraces = traces.Count();
				List<Double> sensitivities = traces.Select(t => t.MontageDisplayParameter.Sensitivity).Distinct().ToList();

				if(numberOfSpecial == 0) {
					_sensitivityItems.Select(_GetACC().Sensitivity);
				}
				else if(sensitivities.Count == 1) {
					_sensitivityItems.Select(sensitivities.First());
				}
				else {
					_sensitivityItems.SelectNone();
				}

				// A single Photic or Trigger trace gets the value 200000 added to the sensitivity
				// list if it is not already there, so it can be selected.
				if(numberOfTraces == 1) {
					if(traces.First().Name == "Photic") {
						_sensitivityItems.EnsureValueIsAvailableToSelect(200000);
					}
					else if(traces.First().Name == "Trigger") {
						_sensitivityItems.EnsureValueIsAvailableToSelect(200000);
					}
				}

				List<Double> deflections = traces.Select(t => t.MontageDisplayParameter.Deflection).Distinct().ToList();

				if(numberOfSpecial == 0) {
					_deflectionItems.Select(_GetACC().Deflection);
				}
				else if(deflections.Count == 1) {
					_deflectionItems.Select(deflections.First());
				}
				else {
					_deflectionItems.SelectNone();
				}

				// Mixed baselines show as 0; the field is set directly so the traces are not
				// rewritten.
				List<Double> baseLines = traces.Select(t => t.MontageDisplayParameter.BaseLine).Distinct().ToList();
				if(baseLines.Count == 1) {
					_baseLine = baseLines.First();
				}
				else {
					_baseLine = 0;
				}
				_SendPropertyChanged("BaseLine");

				// Filter values come from special traces that have their own filters, plus the
				// all-channel default. When every trace is special and all their filters compare
				// equal, that single filter is used. Otherwise each cut-off and the notch are
				// compared separately, with the default added if any trace is not special. For
				// example, a special trace at 1.0 and a normal trace with default 0.5 leave the
				// high-pass list unselected.
				List<FilterHelper> filters = traces.Where(t => t.Special && t.SpecialFilters != null).Select(t => new FilterHelper(t.SpecialFilters)).ToList();
				FilterHelper defaultFilter = new FilterHelper(_GetACC().Filters);
				FilterHelper filter = null;

				//Evaluate LowPass/Highpass/Notch
				if(numberOfSpecial == 0) {
					filter = defaultFilter;
				}
				else if((numberOfTraces == filters.Count) && filters.Distinct(FilterComparer.Current).Count() == 1) {
					filter = filters.Distinct(FilterComparer.Current).First();
				}
				else {
					if(numberOfTraces > numberOfSpecial) {
						filters.Add(defaultFilter);
					}

					if(filters.Select(f => f.HighPass).Distinct().Count() > 1) {
						_HPFItems.SelectNone();
					}
					else {
						_HPFItems.Select(filters.Select(f => f.HighPass).First());
					}

					if(filters.Select(f => f.LowPass).Distinct().Count() > 1) {
						_LPFItems.SelectNone();
					}
					else {
						_LPFItems.Select(filters.Select(f => f.LowPass).First());
					}

					if(filters.Select(f => f.Notch).Distinct().Count() > 1) {
						_isNotchEnabled = null;
						_SendPropertyChanged("IsNotchEnabled");
					}
					else {
						_isNotchEnabled = filters.Select(f => f.Notch).First();
						_SendPropertyChanged("IsNotchEnabled");
					}
				}

				//Override filters if needed...
				if(filter != null) {
					_HPFItems.Select(filter.HighPass);
					_LPFItems.Select(filter.LowPass);
					_isNotchEnabled = filter.Notch;
					_SendPropertyChanged("IsNotchEnabled");
				}

				// All negative gives Negativ, none negative gives Positiv, and a mix gives
				// Polarity.Null.
				IEnumerable<Polarity> negativ = traces.Where(t => t.MontageDisplayParameter.Polarity == Polarity.Negativ).Select(t => t.MontageDisplayParameter.Polarity);
				if(negativ.Count() == 0) {
					_selectedPolarity = Polarity.Positiv;
				}
				else if(negativ.Count() == numberOfTraces) {
					_selectedPolarity = Polarity.Negativ;
				}
				else {
					_selectedPolarity = Polarity.Null;
				}
				_SendPropertyChanged("SelectedPolarity");

				// When display types differ, both checkboxes start true and each one becomes null
				// if any trace lacks that flag; for example, Trace-only plus Both leaves Trace
				// true and Numerical null.
				List<DisplayTypeEnum> displayTypes = traces.Select(t => t.MontageDisplayParameter.DisplayType).Distinct().ToList();
				DisplayTypeEnum displayType = DisplayTypeEnum.Null;
				if(displayTypes.Count == 1) {
					displayType = displayTypes.First();

					_isTraceEnabled = displayType.HasFlag(DisplayTypeEnum.Trace);
					_isNumericalEnabled = displayType.HasFlag(DisplayTypeEnum.Numerical);
				}
				else {
					displayType = DisplayTypeEnum.Both;

					_isTraceEnabled = true;
					_isNumericalEnabled = true;

					foreach(DisplayTypeEnum and in displayTypes) {
						if(!and.HasFlag(DisplayTypeEnum.Numerical)) {
							displayType &= DisplayTypeEnum.Trace;

							_isNumericalEnabled = null;
						}

						if(!and.HasFlag(DisplayTypeEnum.Trace)) {
							displayType &= DisplayTypeEnum.Numerical;

							_isTraceEnabled = null;
						}
					}
				}
				_SendPropertyChanged("IsTraceEnabled");
				_SendPropertyChanged("IsNumericalEnabled");

				// Mixed colours show as 0.
				List<UInt32> colors = traces.Select(t => t.Color).Distinct().ToList();
				if(colors.Count == 1) {
					_selectedColor = colors.FirstOrDefault();
				}
				else {
					_selectedColor = 0;
				}
				_SendPropertyChanged("SelectedColor");

				_SendPropertyChanged("MaximumBaseline");
				_SendPropertyChanged("MinimumBaseline");
			}
		}

		private void _ValuesWithUnitPropertyChanged(object sender, PropertyChangedEventArgs e) {
			_SendPropertyChanged(e.PropertyName);
		}



		/// <summary>
		/// Reads the montage matching this mode from the selector each time, under the shared
		/// static lock.
		/// </summary>
		private void _RefreshMontage() {
			lock(_lockMontage) {
				if(_acquire) {
					_montage = _perspectiveSelector.Perspective.AcquireMontage;
				}
				else {
					_montage = _perspectiveSelector.Perspective.Montage;
				}
			}
		}

		/// <summary>
		/// Returns the selected traces, or with false the unselected ones, taken from all traces
		/// including hidden ones. The query is deferred, so it uses whatever SelectedTraceIds holds
		/// when it is enumerated. It is empty without a montage or a selection.
		/// </summary>
		private IEnumerable<MontageTrace> _GetAffectedTracesFromMontage(Boolean selected) {
			_RefreshMontage();

			if(_montage == null) {
				return new MontageTrace[0];
			}

			if(SelectedTraceIds == null) {
				return new MontageTrace[0];
			}

			IEnumerable<MontageTrace> mTraces = null;
			if(selected) {
				mTraces = _montage.Traces.Where(m => SelectedTraceIds.Contains(m.TraceId));
			}
			else {
				mTraces = _montage.Traces.Where(m => !SelectedTraceIds.Contains(m.TraceId));
			}

			return mTraces;
		}


		private IEnumerable<MontageTrace> _GetAffectedTracesFromMontage() {
			return _GetAffectedTracesFromMontage(true);
		}


		/// <summary>
		/// Applies the perspective under the shared lock; only the acquisition path passes the
		/// recorded changes on to the selector.
		/// </summary>
		private void _UpdateMontage(MontageChanges changes) {
			lock(_lockMontage) {

				if(_perspectiveSelector == null) {
					return;
				}

				if(_acquire) {
					_perspectiveSelector.ApplyPerspective(PerspectiveChangedProperties.AcquireMontage, changes);
				}
				else {
					_perspectiveSelector.ApplyPerspective(PerspectiveChangedProperties.Montage, null);
				}
			}
		}

		/// <summary>
		/// For each selected trace, records the old sensitivity in its display unit, marks the
		/// trace special with the current all-channel control, and only then overwrites the value.
		/// </summary>
		private void _UpdateChannelSensitivity(Double value) {
			MontageChanges changes = new MontageChanges();
			foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
				changes.AddSingleChannelChange(trace.AbbreviatedName,
					Localization.Strings.SensitivityString,
					trace.MontageDisplayParameter.SensitivityForUnit,
					value,
					trace.MontageDisplayParameter.SensitivityUnit);

				trace.SetSpecial(true, _GetACC());
				trace.MontageDisplayParameter.Sensitivity = value;
			}

			_UpdateMontage(changes);
		}

		/// <summary>
		/// Same pattern as sensitivity; deflection changes are recorded in "mm".
		/// </summary>
		private void _UpdateChannelDeflection(Double value) {
			MontageChanges changes = new MontageChanges();
			foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
				changes.AddSingleChannelChange(trace.AbbreviatedName,
					Localization.Strings.DeflectionString,
					trace.MontageDisplayParameter.Deflection,
					value,
					"mm");

				trace.SetSpecial(true, _GetACC());
				trace.MontageDisplayParameter.Deflection = value;
			}

			_UpdateMontage(changes);
		}

		/// <summary>
		/// Records and sets the low-pass cut-off on each selected trace, marking it special first.
		/// </summary>
		private void _ApplyLPFFilter(Double upper) {
			MontageChanges changes = new MontageChanges();
			foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
				changes.AddSingleChannelChange(trace.AbbreviatedName,
					Localization.Strings.LowPassFilterString,
					trace.LowPass,
					upper);

				trace.SetSpecial(true, _GetACC());
				trace.LowPass = upper;
			}

			_UpdateMontage(changes);
		}

		/// <summary>
		/// Records and sets the high-pass cut-off on each selected trace, marking it special first.
		/// </summary>
		private void _ApplyHPFFilter(Double lower) {
			MontageChanges changes = new MontageChanges();
			foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
				changes.AddSingleChannelChange(trace.AbbreviatedName,
					Localization.Strings.HighPassFilterString,
					trace.HighPass,
					lower);

				trace.SetSpecial(true, _GetACC());
				trace.HighPass = lower;
			}

			_UpdateMontage(changes);
		}

		/// <summary>
		/// Records and sets the notch flag on each selected trace, marking it special first.
		/// </summary>
		private void _UpdateChannelNotch(Boolean value) {
			MontageChanges changes = new MontageChanges();
			foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
				changes.AddSingleChannelChange(trace.AbbreviatedName,
					Localization.Strings.NotchFilterString,
					trace.Notch,
					value);

				trace.SetSpecial(true, _GetACC());
				trace.Notch = value;
			}

			_UpdateMontage(changes);
		}

		/// <summary>
		/// Polarity is recorded as strings from the enum's ToString.
		/// </summary>
		private void _UpdateChannelPolarity(Polarity value) {
			MontageChanges changes = new MontageChanges();
			foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
				changes.AddSingleChannelChange(trace.AbbreviatedName,
					Localization.Strings.PolarityString,
					trace.MontageDisplayParameter.Polarity.ToString(),
					value.ToString());

				trace.SetSpecial(true, _GetACC());
				trace.MontageDisplayParameter.Polarity = value;
			}

			_UpdateMontage(changes);
		}

		private void _UpdateChannelColor(UInt32 value) {
			foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
				trace.Color = value;
			}
			_UpdateMontage(null);
		}

		/// <summary>
		/// Marks each trace special before setting the baseline, then applies the montage with no
		/// change record.
		/// </summary>
		private void _UpdateChannelBaseline(Double value) {
			foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
				trace.SetSpecial(true, _GetACC());
				trace.MontageDisplayParameter.BaseLine = value;
			}
			_UpdateMontage(null);
		}

		/// <summary>
		/// Turning Trace off keeps only the Numerical flag. The trace's On flag then follows
		/// whether any display flag remains: Both becomes Numerical and stays on, while Trace alone
		/// becomes Null and switches off.
		/// </summary>
		private void _UpdateChannelTrace(Boolean value) {
			MontageChanges changes = new MontageChanges();
			foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
				changes.AddSingleChannelChange(trace.AbbreviatedName,
					Localization.Strings.TraceString,
					trace.MontageDisplayParameter.DisplayType.HasFlag(DisplayTypeEnum.Trace),
					value);

				trace.SetSpecial(true, _GetACC());
				if(value) {
					trace.MontageDisplayParameter.DisplayType |= DisplayTypeEnum.Trace;
				}
				else {
					trace.MontageDisplayParameter.DisplayType &= DisplayTypeEnum.Numerical;
				}

				//sync the traces + datapresentation
				if(trace.MontageDisplayParameter.DisplayType != DisplayTypeEnum.Null) {
					trace.On = true;
				}
				else {
					trace.On = false;
				}
			}

			_UpdateMontage(changes);
		}

		/// <summary>
		/// Mirror of _UpdateChannelTrace for the Numerical flag: turning it off keeps only the
		/// Trace flag.
		/// </summary>
		private void _UpdateChannelNumerical(Boolean value) {
			MontageChanges changes = new MontageChanges();
			foreach(MontageTrace trace in _GetAffectedTracesFromMontage()) {
				changes.AddSingleChannelChange(trace.AbbreviatedName,
					Localization.Strings.NumericalString,
					trace.MontageDisplayParameter.DisplayType.HasFlag(DisplayTypeEnum.Numerical),
					value);

				trace.SetSpecial(true, _GetACC());
				if(value) {
					trace.MontageDisplayParameter.DisplayType |= DisplayTypeEnum.Numerical;
				}
				else {
					trace.MontageDisplayParameter.DisplayType &= DisplayTypeEnum.Trace;
				}

				//sync the traces + datapresentation
				if(trace.MontageDisplayParameter.DisplayType != DisplayTypeEnum.Null) {
					trace.On = true;
				}
				else {
					trace.On = false;
				}
			}

			_UpdateMontage(changes);
		}

		private Boolean _CanIncreaseSensitivity() {
			if(_sensitivityItems == null) {
				return false;
			}

			return _sensitivityItems.HasPrevious;
		}

		/// <summary>
		/// Moves to the previous list item through the SelectedSensitivity setter, so the selected
		/// traces are rewritten; does nothing when there is no previous item.
		/// </summary>
		public void IncreaseSensitivity() {
			if(!_CanIncreaseSensitivity()) {
				return;
			}

			SelectedSensitivity = _sensitivityItems.Previous;
		}

		private Boolean _CanDecreaseSensitivity() {
			if(_sensitivityItems == null) {
				return false;
			}

			return _sensitivityItems.HasNext;
		}

		/// <summary>
		/// Moves to the next list item through the setter; does nothing at the end of the list.
		/// </summary>
		public void DecreaseSensitivity() {
			if(!_CanDecreaseSensitivity()) {
				return;
			}

			SelectedSensitivity = _sensitivityItems.Next;
		}

		/// <summary>
		/// Replaces the selection with this one trace, which reloads the displayed values, then
		/// resets it like the reset command.
		/// </summary>
		public void ResetTrace(MontageTrace trace) {
			SelectedTraceIds = new Guid[] { trace.TraceId };
			_ExecuteReset();
		}

		/// <summary>
		/// Edited by the new-montage dialog and read back after it closes.
		/// </summary>
		public String NewMontageName { get; set; }

		/// <summary>
		/// Unsubscribes from the state manager and the static configuration events; the static
		/// events would otherwise keep this instance reachable. Clearing the selector makes later
		/// _UpdateMontage calls return at once.
		/// </summary>
		public override void Dispose() {
			base.Dispose();

			_state.PerspectiveChanged -= PerspectiveSelector_PerspectiveUpdated;
			_state.ConfigLoaded -= state_ConfigLoaded;

			_state = null;
			_perspectiveSelector = null;

			MontageViewModel?.Dispose();
			MontageViewModel = null;

			_montageGroupViewModel?.Dispose();
			_montageGroupViewModel = null;

			UserConfiguration.UserSettingsLoaded -= _UserConfigurationUserSettingsLoaded;
			UserConfiguration.CurrentConfiguration.ConfigChanged -= _CurrentConfigurationConfigChanged;
		}

	}
}
