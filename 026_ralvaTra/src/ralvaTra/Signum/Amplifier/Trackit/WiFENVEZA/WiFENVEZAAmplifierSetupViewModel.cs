using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using MessageBoxResult = System.Windows.MessageBoxResult;

using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Amplifier.Trackit.Controls;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Patient.Data;
using log4net.Config;
using log4net;
using TrackIt;

namespace ralvaTra.Signum.Amplifier.Trackit.WiFENVEZA
{
    /// <summary>
    /// Kapselt die Funktionalitaet des Editierens der Verstaerkereinstellungen fuer den alleinstehenden Modus.
    /// </summary>
    public class WiFENVEZAAmplifierSetupViewModel : AmplifierSetupViewModel
    {
        private ILog _logger = LogManager.GetLogger(typeof(WiFENVEZAAmplifierSetupViewModel));

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="WiFENVEZAAmplifierSetupViewModel"/> Klasse.
        /// </summary>		
        public WiFENVEZAAmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        { }
        
        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes in connection or amplifier status can change what the bound Input1..Input8
            // properties show, so every input property is re-announced before the base class
            // handles the change.
            if (e.PropertyName == "ConnectionStatus" || e.PropertyName == "AmplifierStatus")
            {
                _SendPropertyChangedInputs();
            }
            base._OnRecorderProxyPropertyChanged(sender, e);
        }

        /// <summary>
        /// Liefert die von den Verstaerker unterstuetzte Verbindungsmoeglichkeiten.
        /// </summary>
        public override AmplifierConnectionType SupportedConnectionTypes
        {
            get
            {
                return AmplifierConnectionType.Bluetooth;
            }
        }

        /// <summary>
        /// Liefert ob die Suche ueber das CMS angeboten wird.
        /// </summary>
        public override bool IsSearchingSupported 
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Liefert den Verbindungstyp der standardmaessig verwendet werden soll.
        /// </summary>
        public override AmplifierConnectionType DefaultConnectionType
        {
            get
            {
                return AmplifierConnectionType.Bluetooth;
            }
        }

        /// <summary>
        /// Sucht nach dem Verstaerker.
        /// </summary>
        /// <param name="type">Die Art der Verbindung (z.B. USB).</param>
        /// <returns>Die gefundenen Moeglichkeiten als Array aus Strings die dem jeweilig gefundenen Verstaerkertyp entsprechen (z.B. COM4).</returns>
        public override AmplifierConnection[] SearchForAmplifier(AmplifierConnectionType type)
        {
            // The file of remembered amplifiers lives in the local application data folder and is
            // rewritten after every search, so it only ever holds the result of the last search.
            var path = Path.Combine(CommonPaths.LocalAppData, "KnownSOLTEZAAmplifiers.dat");

            if (File.Exists(path))
            {
                try
                {
                    // A missing file skips this block; an unreadable or corrupt file is logged and
                    // the search runs as if no amplifiers were remembered.
                    var amplifier = Toolbox.Utils.Tools.DataContractDeserialize<AmplifierConnection[]>(File.ReadAllBytes(path));

                    if (amplifier != null && amplifier.Length > 0)
                    {
                        // Answering No reuses the remembered list and skips the Bluetooth
                        // enumeration; Yes, or an empty remembered list, falls through to a fresh
                        // search.
                        if (MessageBox.Show(StringLoader.LoadString("AmplifierSearchQuestion"), StringLoader.LoadString("Search"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            return amplifier;
                        }
                    }
                }
                catch(Exception ex)
                {
                    _logger.Error(ex);
                }
            }

            _logger.Info("Searching for SOLTEZA: " + type.ToString());

            var amplifiers = new List<AmplifierConnection>();

            // Only Bluetooth is searched; any other connection type yields an empty list, which is
            // still written to the file and replaces the remembered amplifiers.
            if(type == AmplifierConnectionType.Bluetooth)
            {
                foreach(var item in TrackIt.BluetoothUtils.MapBluetoothToCOMPort(TrackIt.BluetoothUtils.EnumerateKnownDevices("wibn")))
                {
                    // Each found device pairs the device name with its mapped COM port, and the
                    // port becomes the connection address.
                    amplifiers.Add(new AmplifierConnection { Address = item.Item2, AmplifierName = item.Item1.DeviceName, ConnectionType = AmplifierConnectionType.Bluetooth});
                }
            }

            try
            {
                // A failed write is only logged; the found amplifiers are still returned, they
                // just are not remembered for next time.
                File.WriteAllBytes(path, Toolbox.Utils.Tools.DataContractSerialize<AmplifierConnection[]>(amplifiers.ToArray()));
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return amplifiers.ToArray();
        }

        /// <summary>
        /// Erzeugt das UserControl fuer die Darstellung des Setup-Views.
        /// </summary>
        /// <returns>Das erzeugte UserControl.</returns>
        protected override UserControl _CreateSetupViewControl()
        {
            return new WiFENVEZAAmplifierSetupView();
        }

        /// <summary>
        /// Liefert die bei diesem Verstaerker im Standardmodus auswaehlbaren Abtastraten.
        /// </summary>
        /// <returns>Die verfuegbaen Abtastraten.</returns>
        protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
        {
            // Only 250 Hz is offered, and the common sampling rate uses the same single choice.
            return
                new[]
                {
					new SamplingRateViewModel("250 Hz", new SamplingRate(250))
                };
        }

        protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
        {
            return _GetSupportedSamplingRates();
        }

        /// <summary>
        /// Wird aufgerufen, wenn sich das evtl. setBelongTo welches auch das VM beeinflusst hat.
        /// </summary>
        protected override void _OnSelectedSetupChanged()
        {
            // The label system comes from the perspective bound to the same amplifier setup; with
            // no such perspective it is null and the general label list is used instead.
            var perspective = ConfigCacheProxy.PerspectivesEditable.FirstOrDefault(p => p?.AmplifierSetupId == SelectedSetup.AmplifierSetupId);

            var labelSystem = perspective?.LabelSystem;

            // Inputs are appended to FENVEZAInputs and not cleared here, so a second call for the same
            // setup would add each input again.
            foreach (var input in from i in SelectedSetup.Amplifier.AmplifierInputs where i.Type.AmplifierInputTypeId == AmplifierInputTypes.FENVEZA select i)
            {
                this.FENVEZAInputs.Add(new SetupFENVEZAChannelViewModel
                {
                    AmplifierInputId = input.AmplifierInputId,
                    HardwareChannel = input.HardwareChannel,
                    AmplifierInputIndex = input.AmplifierInputIndex,
                    InputName = input.AmplifierInputName,
                    AmplifierInputOrder = input.AmplifierInputOrder,
                    Labels = _PrepareFENVEZAChannelLabels(labelSystem),
                    SamplingRates = SamplingRatesForInputs,
                });
            }
               
            foreach (var channel in SelectedSetup.Channels)
            {
                // Only channels with a hardware channel below 1000 are mapped onto FENVEZA inputs;
                // Single throws if no input, or more than one, has the channel's input id.
                if (channel.HardwareChannel < 1000)
                {
                    this.FENVEZAInputs.Single(i => i.AmplifierInputId == channel.AmplifierInputId).Update(channel);
                }
            }

            _SendPropertyChangedInputs();
        }

        protected override ObservableCollection<string> _PrepareFENVEZAChannelLabels(LabelSystem labelSystem)
        {
            if (labelSystem != null)
            {
                // The empty entry comes first so a channel can be left without a label.
                var labelsWithEmpty = new[] { string.Empty };
                var realLabels = labelSystem.FENVEZALabels?.OrderBy(l => l.Name).Select(l => l.Name) ?? Enumerable.Empty<string>();
                // Union removes duplicates, so a name in both the label system and the other
                // unipolar labels appears once, at its first position.
                return new ObservableCollection<string>(labelsWithEmpty.Union(realLabels).Union(from l in base.Labels where (SeriesDescriptions.IsOther(l.SeriesDescriptionId) && l.Description.Bipolar == false) orderby l.Name select l.Name));
            }
            // Without a label system, FENVEZA labels and other unipolar labels are merged into one
            // list sorted by name, after the empty entry.
            return new ObservableCollection<string>(new[] { string.Empty}.Union(from l in base.Labels where (l.SeriesDescriptionId == SeriesDescriptions.FENVEZA || (SeriesDescriptions.IsOther(l.SeriesDescriptionId) && l.Description.Bipolar == false)) orderby l.Name select l.Name));
        }

        /// <summary>
        /// Liefert das FENVEZAInputViewModel fuer Input 1.
        /// </summary>
        public SetupFENVEZAChannelViewModel Input1
        {
            // SingleOrDefault returns null when no input has this index and throws if two inputs
            // share it.
            get { return FENVEZAInputs.SingleOrDefault(c => c.AmplifierInputIndex == 1); }
        }

        /// <summary>
        /// Liefert das FENVEZAInputViewModel fuer Input 2.
        /// </summary>
        public SetupFENVEZAChannelViewModel Input2
        {
            get { return FENVEZAInputs.SingleOrDefault(c => c.AmplifierInputIndex == 2); }
        }

        /// <summary>
        /// Liefert das FENVEZAInputViewModel fuer Input 3.
        /// </summary>
        public SetupFENVEZAChannelViewModel Input3
        {
            get { return FENVEZAInputs.SingleOrDefault(c => c.AmplifierInputIndex == 3); }
        }

        /// <summary>
        /// Liefert das FENVEZAInputViewModel fuer Input 4.
        /// </summary>
        public SetupFENVEZAChannelViewModel Input4
        {
            get { return FENVEZAInputs.SingleOrDefault(c => c.AmplifierInputIndex == 4); }
        }

        /// <summary>
        ///  Liefert das FENVEZAInputViewModel fuer Input 5.
        /// </summary>
        public SetupFENVEZAChannelViewModel Input5
        {
            get { return FENVEZAInputs.SingleOrDefault(c => c.AmplifierInputIndex == 5); }
        }

        /// <summary>
        /// Liefert das FENVEZAInputViewModel fuer Input 6.
        /// </summary>
        public SetupFENVEZAChannelViewModel Input6
        {
            get { return FENVEZAInputs.SingleOrDefault(c => c.AmplifierInputIndex == 6); }
        }

        /// <summary>
        /// Liefert das FENVEZAInputViewModel fuer Input 7.
        /// </summary>
        public SetupFENVEZAChannelViewModel Input7
        {
            get { return FENVEZAInputs.SingleOrDefault(c => c.AmplifierInputIndex == 7); }
        }

        /// <summary>
        /// Liefert das FENVEZAInputViewModel fuer Input 8.
        /// </summary>
        public SetupFENVEZAChannelViewModel Input8
        {
            get { return FENVEZAInputs.SingleOrDefault(c => c.AmplifierInputIndex == 8); }
        }

        #region Update

        /// <summary>
        /// Reagiert, wenn sich das Inputs Collection geändert hat.
        /// </summary>
        /// <param name="sender">Objekt das das Event gesendet hat.</param>
        /// <param name="e">Die Argumente des Events.</param>
        protected override void _InputsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Handlers are detached from removed inputs so a removed input no longer triggers
            // setup updates.
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= _InputPropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    (newItem as INotifyPropertyChanged).PropertyChanged += _InputPropertyChanged;
                }
            }

            _SendPropertyChangedInputs();
        }

        /// <summary>
        /// Sendet Nachrichten für alle Inputs, je nach Typ.
        /// </summary>
        private void _SendPropertyChangedInputs()
        {
            foreach (var input in FENVEZAInputs)
            {
                // The property name is built from the input index, so only indexes 1 to 8 match an
                // existing InputN property.
                _SendPropertyChanged("Input" + input.AmplifierInputIndex);
            }
        }

        /// <summary>
        /// Reagiert, wenn sich das Property irgend eines Inputs geändert hat.
        /// </summary>
        /// <param name="sender">Objekt das das Event gesendet hat.</param>
        /// <param name="e">Die Argumente des Events.</param>
        protected override void _InputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "On" && sender.GetType() == typeof(SetupFENVEZAChannelViewModel))
                {
                    var fenvezaInput = sender as SetupFENVEZAChannelViewModel;

                    // Switching off the last FENVEZA input is undone at once and reported through the
                    // error handler, so at least one FENVEZA input always stays on.
                    if (fenvezaInput.On == false && FENVEZAInputs.Count(inp => inp.On == true) == 0)
                    {
                        fenvezaInput.On = true;
                        // Because of this throw, the setup is not updated for this change; the
                        // input was already switched back on.
                        throw new FenmerioException("At least one FENVEZA channel needs to be ON.");
                    }

                }

                if (e.PropertyName == "LabelName" ||
                            e.PropertyName == "SamplingRate" ||
                            e.PropertyName == "On" ||
                            e.PropertyName == "DC")
                {
                    _UpdateSetup(sender as SetupChannelViewModel);
                }
            }
            catch (Exception ex)
            {
                _GetService<IErrorHandler>().Error = ex;
            }
        }

        /// <summary>
        /// Validiert das aktuelle Setup und passt es gegebenenfalls an.
        /// </summary>
        protected override void _ValidateSelectedSetup()
        {
            // Modes the amplifier does not support are masked out; if nothing is left, FENVEZA is
            // used.
            SelectedSetup.RecordingMode = SelectedSetup.RecordingMode & SelectedSetup.Amplifier.SupportedRecordingModes;

            if (SelectedSetup.RecordingMode == (RecordingModes)0)
            {
                SelectedSetup.RecordingMode = RecordingModes.FENVEZA;
            }
        }

        /// <summary>
        /// Liefert die Union aller InputsViewModels.
        /// </summary>
        /// <returns>Die Union der InputsViewModels.</returns>
        protected override IEnumerable<SetupChannelViewModel> _UnionOfInputs()
        {
            return FENVEZAInputs.Cast<SetupChannelViewModel>();
        }

        #endregion
    }
}
