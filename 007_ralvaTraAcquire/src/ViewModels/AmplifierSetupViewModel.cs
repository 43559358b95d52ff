/*
 * Abstract base for an amplifier tab: subclasses supply the setup view, the supported rates and
 * two hooks, and this class reloads everything when SelectedSetup changes. On the dispatcher, a
 * new selection refills the common rates and picks the setup's stored rate or the first one, which
 * writes it back and rebuilds the per-input rates; then the clear and change hooks run. Afterwards
 * the recording-mode filter is re-run and the setup id is saved. SamplingRates and
 * SamplingRatesForInputs are only cleared and refilled here, so they must be assigned before a
 * setup is selected.
 */
using Task = System.Threading.Tasks.Task;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using Label = ralvaTra.Signum.Data.Label;
using System.Windows.Data;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// View Model for the Amplifier Setup "Amplifier" tab
    /// </summary>
    public abstract class AmplifierSetupViewModel : RecorderViewModelBase, IAmplifierSetupViewModel
    {
        protected AmplifierSetupViewModel(MainViewModel main, Logics.RecorderProxy recorder) : base(main, recorder)
        {
        }

        #region IAmplifierViewModel

        public abstract AmplifierConnectionType SupportedConnectionTypes { get; }

        public abstract AmplifierConnection[] SearchForAmplifier(AmplifierConnectionType type);

        public abstract Boolean IsSearchingSupported { get; }

        public abstract AmplifierConnectionType DefaultConnectionType { get; }

        #endregion

        #region private protected members

        /// <summary>
        /// Supported Recording Modes
        /// </summary>
        private readonly RecordingModes[] _recordingModes;
        /// <summary>
        /// Built on the first read of RecordingModesViewSource and reused afterwards, so the filter
        /// handler is attached only once.
        /// </summary>
        private CollectionViewSource _recordingModesViewSource;
        /// <summary>
        /// True from the moment SelectedSetup takes a new value until the reload task has finished,
        /// including while _OnClearCollections and _OnSelectedSetupChanged run; because it is
        /// protected, subclasses can read or reset it.
        /// </summary>
        protected bool _changingSetup;

        /// <summary>
        /// Creates the view for amplifier setup
        /// </summary>
        /// <returns>Amplifier setup view</returns>
        protected abstract UserControl _CreateSetupViewControl();
        /// <summary>
        /// Gets supported sampling rates
        /// </summary>
        /// <returns>Array of supported sampling rates.</returns>
        protected abstract SamplingRateViewModel[] _GetSupportedSamplingRates();

        /// <summary>
        /// Gets supported common sampling rates
        /// </summary>
        /// <returns>Array of supported common sampling rates.</returns>
        protected abstract IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates();

        /// <summary>
        /// Invoked on clearing view collections.
        /// </summary>
        protected abstract void _OnClearCollections();

        /// <summary>
        /// Invoked when selected amplifier setup was changed.
        /// </summary>
        protected abstract void _OnSelectedSetupChanged();

        private readonly object _lockChangeSetup;
        private AmplifierSetup _selectedSetup;

        private ObservableCollection<SamplingRateViewModel> _samplingRates;
        private SamplingRateViewModel _commonSamplingRate;
        /// <summary>
        /// Per-input choices: a "Common" entry for the current common rate, followed by every
        /// supported rate.
        /// </summary>
        private ObservableCollection<SamplingRateViewModel> _samplingRatesForInputs;

        private ObservableCollection<string> _fenvezaLabels;
        private ObservableCollection<string> _otherLabels;
        private UserControl _amplifierSetupView;
        #endregion

        #region public properties
        public CollectionViewSource RecordingModesViewSource
        {
            get
            {
                if (_recordingModesViewSource == null)
                {
                    // The view wraps the _recordingModes array; which modes show is decided by the
                    // filter below.
                    _recordingModesViewSource = new CollectionViewSource { Source = _recordingModes };
                    _recordingModesViewSource.Filter += 
                        (sender, e) =>
                        {
                            // With no setup or no amplifier selected, no recording mode is offered.
                            if (SelectedSetup == null || SelectedSetup.Amplifier == null)
                            {
                                e.Accepted = false;
                                return;
                            }
                            // Flag test: a mode passes only if all of its bits are in the
                            // amplifier's supported set. With A|B supported, A passes, but A|C
                            // masks to A and is rejected.
                            e.Accepted = 
                                (((RecordingModes)e.Item) & SelectedSetup.Amplifier.SupportedRecordingModes) == (RecordingModes)e.Item;
                        };
                }
                return _recordingModesViewSource;
            }
        }
        
        public AmplifierSetup SelectedSetup
        {
            get { return _selectedSetup; }
            set
            {
                // Assigning the current setup again returns here, so no reload and no notification
                // happen.
                if (_selectedSetup == value) return;

                _changingSetup = true;

                _selectedSetup = value;
                _SendPropertyChanged("SelectedSetup");
                // The reload is not awaited, so the setter returns first. ContinueWith clears
                // _changingSetup whenever the task ends, and because the async method catches its
                // own exceptions, the flag is also cleared after failures.
                _ChangeSelectedSetupAsync().ContinueWith(t => _changingSetup = false);
            }
        }

        /// <summary>
        /// Stores the last selected setup's id as UTF-8 text in the "d" Guid format, under the
        /// local application data folder.
        /// </summary>
        public static readonly string LastUsedPath = Path.Combine(CommonPaths.LocalAppData, "lastusedampsetup");
        private static ILog _logger = LogManager.GetLogger(typeof(AmplifierSetupViewModel));
        private async Task _ChangeSelectedSetupAsync()
        {
            try
            {
                // A cleared selection triggers no reload, and the collections keep their previous
                // content.
                if (_selectedSetup == null) return;

                await _SelectedSetupChangedAsync(); 
                // The view caches its filter results, so it must be refreshed to apply the new
                // amplifier's supported modes.
                await _DispatcherInvokeAsync(() => RecordingModesViewSource.View.Refresh());
                if (RecorderProxy.IsRemoteProxy == false) _SetSignalConfigInfo();

                try
                {
                    // A failure to save the id is only logged, so it never reaches
                    // MainViewModel.Error and does not stop the reload.
                    File.WriteAllBytes(LastUsedPath, Encoding.UTF8.GetBytes(_selectedSetup.AmplifierSetupId.ToString("d")));
                }
                catch (System.Exception e)
                {
                    _logger.Error(e);
                }
            }
            catch (System.Exception excpt)
            {
                // Any other failure in the reload is reported through MainViewModel.Error instead
                // of faulting the task.
                MainViewModel.Error = excpt;
            }
        }

        /// <summary>
        /// The order matters: the common rates are refilled before the lookup, the chosen rate then
        /// writes to the setup and rebuilds the per-input rates, and only after that do the
        /// subclass hooks run. The stored rate is matched by value; if nothing matches, First is
        /// used and throws InvalidOperationException on an empty list.
        /// </summary>
        private Task _SelectedSetupChangedAsync()
        {
            return _DispatcherInvokeAsync
                (
                    () => {
                              lock (_lockChangeSetup)
                              {
                                  _SetPossibleCommonSamplingRates();
                                  SelectedCommonSamplingRate = SamplingRates.FirstOrDefault(x => x.Value == _selectedSetup.CommonSamplingRate)
                                      ?? SamplingRates.First();
                                  _OnClearCollections();
                                  _OnSelectedSetupChanged();
                              }
                          }
                );
        }

        protected virtual void _SetSignalConfigInfo()
        {
        }

        public ObservableCollection<SamplingRateViewModel> SamplingRates
        {
            get { return _samplingRates; }
            set
            {
                _samplingRates = value;
                _SendPropertyChanged("SamplingRates");
            }
        }

        public SamplingRateViewModel SelectedCommonSamplingRate
        {
            get { return _commonSamplingRate; }
            set
            {
                _commonSamplingRate = value;
                _SendPropertyChanged("SelectedCommonSamplingRate");
                // A null rate only updates the binding. A non-null rate is written into
                // SelectedSetup, which must then be set, and the per-input rates are rebuilt
                // through _OnCommonSamplingRateChanged.
                if (value == null) return;
                SelectedSetup.CommonSamplingRate = value.Value;   
                _OnCommonSamplingRateChanged();
            }
        }

        /// <summary>
        /// An override that skips the base call leaves SamplingRatesForInputs unchanged after a
        /// common-rate change.
        /// </summary>
        protected virtual void _OnCommonSamplingRateChanged()
        {
            _SetPossibleSamplingRatesForInputs();
        }

        public ObservableCollection<SamplingRateViewModel> SamplingRatesForInputs
        {
            get { return _samplingRatesForInputs; }
            set
            {
                _samplingRatesForInputs = value;
                _SendPropertyChanged("SamplingRatesForInputs");
            }
        }

        /// <summary>
        /// Finds the "Common" entry case-insensitively; Single throws InvalidOperationException if
        /// the list has no such entry, for example before any common rate has been chosen.
        /// </summary>
        protected SamplingRateViewModel _GetCommonSamplingRageForInput()
        {
            return SamplingRatesForInputs.Single(s => s.Name.Equals("common", StringComparison.OrdinalIgnoreCase));
        }

        public ObservableCollection<String> FENVEZALabels
        {
            get { return _fenvezaLabels; }
            set
            {
                _fenvezaLabels = value;
                _SendPropertyChanged("FENVEZALabels");
            }
        }

        public ObservableCollection<String> OtherLabels
        {
            get { return _otherLabels; }
            set
            {
                _otherLabels = value;
                _SendPropertyChanged("OtherLabels");
            }
        }

        #endregion

        #region Commands

        public Command ApplyAmplifierSetupCommand
        {
            // A new Command is built on every read, and it can execute only while the
            // configuration reports changes.
            get { return new Command(_CanApplyAmplifierSetup, _ExecuteApplyAmplifierSetup); }
        }

        protected virtual void _ConfigCacheStatusChanged(Object sender, ConfigCacheEventArgs e)
        {
        }

        #endregion
        #region private methods


        private void _SetPossibleCommonSamplingRates()
        {
            // Without an amplifier the previous rates stay in place, and the lookup in
            // _SelectedSetupChangedAsync runs against them.
            if (_selectedSetup.Amplifier == null)
                return;

            SamplingRates.Clear();

            foreach (var rateViewModel in _GetSupportedCommonSamplingRates())
            {
                SamplingRates.Add(rateViewModel);
            }
        }

        /// <summary>
        /// Refreshes possible sampling rates for inputs
        /// </summary>
        protected void _SetPossibleSamplingRatesForInputs()
        {
            SamplingRatesForInputs.Clear();

            // The first entry mirrors the common rate under the name "Common", which
            // LabelNameWithSamplingRate shows without a Hz suffix; SelectedCommonSamplingRate must
            // be non-null here.
            SamplingRatesForInputs.Add(new SamplingRateViewModel("Common", SelectedCommonSamplingRate.Value));

            foreach (var rateViewModel in _GetSupportedSamplingRates())
            {
                // Each supported rate gets a fresh view model named by its value's text, rather
                // than the supplier's own view model and name.
                SamplingRatesForInputs.Add(new SamplingRateViewModel(rateViewModel.Value.ToString(), rateViewModel.Value));
            }
        }

        #endregion

        #region events

        private bool _CanApplyAmplifierSetup()
        {
            return MainViewModel.Config.IsChanged;
        }

        private void _ExecuteApplyAmplifierSetup()
        {
            // Exceptions from applying the setup are shown through MainViewModel.Error instead of
            // escaping the command.
            try
            {
                _ApplySetup();
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        private void _ApplySetup()
        {
            PerspectiveSelector.SetAmplifierSetup(_selectedSetup, true);
        }

        /// <summary>
        /// Copies each field of the item's input type but replaces SamplingRate with the selected
        /// common rate, so item.AmplifierInput, its Type and SelectedCommonSamplingRate must all be
        /// non-null.
        /// </summary>
        private AmplifierInputType _GetInputType(AmplifierSetupInputDataGridItem item)
        {
            return new AmplifierInputType()
                       {
                           AcdcType = item.AmplifierInput.Type.AcdcType,
                           AmplifierInputTypeId = item.AmplifierInput.Type.AmplifierInputTypeId,
                           Bipolar = item.AmplifierInput.Type.Bipolar,
                           Name = item.AmplifierInput.Type.Name,
                           PhysicalDimension = item.AmplifierInput.Type.PhysicalDimension,
                           Resolution = item.AmplifierInput.Type.Resolution,
                           TransducerType = item.AmplifierInput.Type.TransducerType,
                           SamplingRate = SelectedCommonSamplingRate.Value
                       };
        }

        #endregion

        #region IAmplifierSetupViewModel

        public IEnumerable<Label> Labels
        {
            get { return MainViewModel.Config.Labels; }
        }

        AmplifierSetup IAmplifierSetupViewModel.Setup
        {
            get { return _selectedSetup; }
        }

        public UserControl SetupViewControl
        {
            get
            {
                if (_amplifierSetupView == null)
                {
                    // The control is created once and bound to this view model, so every later
                    // read returns the same instance.
                    _amplifierSetupView = _CreateSetupViewControl();
                    _amplifierSetupView.DataContext = this;
                    
                }

                return _amplifierSetupView;
            }
        }

        #endregion
    }
}
