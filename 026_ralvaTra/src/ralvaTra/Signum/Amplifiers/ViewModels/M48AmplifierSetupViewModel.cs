/*
 * Extends the Mxx-family setup view model for a five-module amplifier with an ECG mode. The
 * constructor builds four fixed ECG inputs. Each time the possible inputs are set, ECG output
 * channels are added from the amplifier's ECG-combination inputs, and ECGMode is then derived from
 * the channels currently on. Switching ECGMode trades three poly AC/DC inputs for four
 * ECG-combination outputs. Turning it on removes those inputs and switches the outputs on; turning
 * it off restores the inputs and switches the outputs off. Each channel whose state flips is
 * pushed through _UpdateSetup.
 */
using System;
using Toolbox.PellaNix;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Amplifier;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using ralvaTra.Signum.Amplifiers.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace ralvaTra.Signum.Amplifiers.ViewModels
{
    public class M48AmplifierSetupViewModel : MxxAmplifierSetupViewModelBase
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(M48AmplifierSetupViewModel));
        private CollectionViewSource _ecgInputsViewSource;
        private ObservableCollection<SetupChannelViewModel> _ecgOutputs;
        private ObservableCollection<SetupChannelViewModel> _ecgInputs;
        private bool _ecgMode;

        /// <summary>
        /// These are the hardware channels of the four ECG-combination outputs. Index i pairs with
        /// _ecg5Point_labelNames[i], so both arrays must keep the same length and order.
        /// </summary>
        private int[] _ecg5Point_UsedHWCH = { 12592, 12593, 12594, 12595 };
        private string[] _ecg5Point_labelNames = { "LA-RA", "LL-RA", "LL-LA", "C-WCT" };
        /// <summary>
        /// Hardware channels of the poly AC/DC inputs that are taken away while ECGMode is on.
        /// </summary>
        private int[] _polyRemovedForECG_HWCH = { 12584, 12585, 12586 };

        public M48AmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        {
            _moduleCount = 5;
            // The ECG collections are built once, here; later setup passes only add outputs to
            // them.
            _CreateECGmodeInputsAndOutputs();
        }

        protected override UserControl _CreateSetupViewControl()
        {
            return new M48AmplifierSetupView();
        }

        protected override void _SetPossibleInputs()
        {
            // Order matters here: base inputs come first, then the ECG outputs, and only then is
            // ECGMode derived. Switching the mode reads both ECGOutputs and PolyAcDcInputs.
            base._SetPossibleInputs();
            _AddECGOutputChannels();
            _SetECGModeFlag();
        }

        protected override void _OnSendPropertyChanged(string name)
        {
            // Only an "ECGMode" change triggers work in this hook; any other name does nothing
            // here.
            if (name == "ECGMode")
            {
                _OnECGmodeChanged();
            }
        }

        private void _CreateECGmodeInputsAndOutputs()
        {
            ECGInputs = new ObservableCollection<SetupChannelViewModel>();
            ECGInputs.CollectionChanged += _InputsCollectionChanged;
            // Input names and label names are parallel arrays of four, and element i of each forms
            // one channel; for example, 41- goes with RA.
            var inputs = new[] { "41+", "41-", "42+", "43+" };
            var inputNames = new[] { "LA", "RA", "LL", "C" };
            for (var i = 0; i < 4; i++)
            {
                var input = new SetupChannelViewModel {InputName = inputs[i], LabelName = inputNames[i]};
                ECGInputs.Add(input);
            }
            _ecgInputsViewSource = new CollectionViewSource { Source = ECGInputs };

            // The outputs start empty, and _AddECGOutputChannels fills them.
            ECGOutputs = new ObservableCollection<SetupChannelViewModel>();
            ECGOutputs.CollectionChanged += _InputsCollectionChanged;
        }

        public CollectionViewSource ECGInputsViewSource
        {
            get { return _ecgInputsViewSource; }
            set { _ecgInputsViewSource = value; }
        }

        public ObservableCollection<SetupChannelViewModel> ECGOutputs
        {
            get { return _ecgOutputs; }
            set
            {
                _ecgOutputs = value;
                _SendPropertyChanged("ECGOutputs");
            }
        }

        public ObservableCollection<SetupChannelViewModel> ECGInputs
        {
            get { return _ecgInputs; }
            set
            {
                _ecgInputs = value;
                _SendPropertyChanged("ECGInputs");
            }
        }

        public bool ECGMode
        {
            get { return _ecgMode; }
            set
            {
                _ecgMode = value;
                // The change is raised on every set, even when the value is unchanged, so the swap
                // can run again. Its per-channel checks make a repeat change nothing.
                _SendPropertyChanged("ECGMode");
                // PolyAlternationCount depends on ECGMode, so its change is announced too.
                _SendPropertyChanged("PolyAlternationCount");
            }
        }

        private void _OnECGmodeChanged()
        {
            if (ECGMode)
            {
                _RemovePolyUsedForECG();
                for (var i = 0; i < ECGOutputs.Count; i++)
                {
                    if (Array.IndexOf(_ecg5Point_UsedHWCH, ECGOutputs[i].HardwareChannel) >= 0)
                    {
                        // Only outputs that are actually off are switched on and pushed through
                        // _UpdateSetup; outputs already on are left alone.
                        if (!ECGOutputs[i].On)
                        {
                            ECGOutputs[i].On = true;
                            _UpdateSetup(ECGOutputs[i]);
                        }
                    }
                }

            }
            else
            {
                _AddPolyUsedForECG();
                for (var i = 0; i < ECGOutputs.Count; i++)
                {
                    // This mirrors the branch above: the poly inputs come back first, then only
                    // the ECG outputs still on are switched off and updated.
                    if (_ecg5Point_UsedHWCH.Contains(ECGOutputs[i].HardwareChannel))
                    {
                        if (ECGOutputs[i].On)
                        {
                            ECGOutputs[i].On = false;
                            _UpdateSetup(ECGOutputs[i]);
                        }
                    }
                }
            }
        }

        public int PolyAlternationCount
        {
            get
            {
                return ECGMode ? 29 : 8;
            }
        }

        private void _SetECGModeFlag()
        {
            var ecgChannelOn = false;
            // Any on channel with one of the four ECG hardware channels turns ECGMode on. With
            // none, including when OnChannels is empty, it goes off.
            foreach (var ch in SelectedSetup.OnChannels)
            {
                if (_ecg5Point_UsedHWCH.Contains(ch.HardwareChannel))
                    ecgChannelOn = true;
            }
            ECGMode = ecgChannelOn;
        }

        private void _RemovePolyUsedForECG()
        {
            // Walks backwards so that RemoveAt does not shift an unvisited element into an index
            // already passed.
            for (var i = PolyAcDcInputs.Count - 1; i >= 0; i--)
            {
                var input = PolyAcDcInputs[i];
                if (Array.IndexOf(_polyRemovedForECG_HWCH, input.HardwareChannel) >= 0)
                {
                    // The input is switched off before removal, so _UpdateSetup receives it as
                    // off.
                    input.On = false;
                    PolyAcDcInputs.RemoveAt(i);
                    _UpdateSetup(input);
                }
            }
        }

        private void _AddPolyUsedForECG()
        {
            foreach (var hw_ch in _polyRemovedForECG_HWCH)
            {
                var aInput = SelectedSetup.Amplifier.AmplifierInputs.FirstOrDefault(ai => ai.HardwareChannel == hw_ch);
                // An input is added only if the amplifier has that hardware channel and
                // PolyAcDcInputs lacks it, so a repeated switch-off never duplicates inputs.
                if(aInput != null && PolyAcDcInputs.Count( inp => inp.HardwareChannel == hw_ch) == 0)
                    _AddPolyAcDcChannelVM(aInput);
            }
        }

        private void _AddECGOutputChannels()
        {
            foreach (var aInput in SelectedSetup.Amplifier.AmplifierInputs.Where(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.ECGCombination))
            {
                var labelName = "";
                // The label comes from the parallel array by position: hardware channel 12593 is
                // index 1 and gets LL-RA. Any other ECG-combination input gets an empty label.
                var idx = Array.IndexOf(_ecg5Point_UsedHWCH, aInput.HardwareChannel);

                if (idx >= 0)
                {
                    labelName = _ecg5Point_labelNames[idx];
                }
                ECGOutputs.Add(new SetupECGChannelViewModel
                {
                    AmplifierInputId = aInput.AmplifierInputId,
                    HardwareChannel = aInput.HardwareChannel,
                    AmplifierInputIndex = aInput.AmplifierInputIndex,
                    Labels = _PrepareECGChannelLabels(aInput.HardwareChannel),
                    SamplingRates = SamplingRatesForInputs,
                    InputName = aInput.AmplifierInputName,
                    AmplifierInputOrder = aInput.AmplifierInputOrder,
                    LabelName = labelName
                });
            }
        }

        private ObservableCollection<string> _PrepareECGChannelLabels(int hwch)
        {
            // The empty string comes first as the no-label choice. After it come the
            // ECG-combination label names sorted by name, and Union drops any duplicate names.
            return new ObservableCollection<string>(new[] { string.Empty }.Union
                                                        (Labels.Where(l => l.SeriesDescriptionId == SeriesDescriptions.ECGCombination)
                                                            .OrderBy(l => l.Name)
                                                            .Select(l => l.Name)
                                                        ));
        }

        protected bool _IsPolyChannel7_8(int hardwareChannel)
        {
            // Only the low byte counts: 12590 is 0x312E, whose low byte 0x2E is 46, so it matches.
            hardwareChannel &= 0xFF;
            return hardwareChannel == 46 || hardwareChannel == 47;
        }

        protected override bool _IsDescriptionValidForPolyChannel(SeriesDescription description, AmplifierInput input)
        {

            // A poly input accepts any description when the low byte of its channel is 46 or 47;
            // every other poly input accepts only non-invasive descriptions.
            return _IsPolyChannel7_8(input.HardwareChannel) || description.TypeAcquisition == SeriesDescription.AcquisitionType.Non_invasive;
        }
    }
}
