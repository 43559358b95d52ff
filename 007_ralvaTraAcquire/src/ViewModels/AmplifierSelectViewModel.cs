/*
 * Lets the user choose the amplifier for the current perspective and hosts an
 * AmplifierSearchViewModel for it. It registers as a post-processor on the recorder proxy, so Push
 * receives connection packets and stores the last known connection. Three sources drive changes:
 * perspective updates, applied config-cache changes, and the user moving the current item of
 * AmplifiersViewSource. A user choice builds or copies an amplifier setup from a template and
 * applies the perspective. _DisplayAmplifierSetupUI then resolves the setup, creates its
 * per-amplifier view model, hands the setup to the recorder proxy and updates the search model. A
 * device picked in the search model is sent to the recorder proxy on its own thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;
using ralvaTra.Signum.ViewModels.Logics;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

using VSHelper = ralvaTra.Signum.Data.VitalSignsHelpers.VShelper;
using log4net;
using System.Threading;

namespace ralvaTra.Acquire.ViewModels
{
    public class AmplifierSelectViewModel : RecorderViewModelBase, IProcessor
    {
        private static ILog _logger = LogManager.GetLogger(typeof(AmplifierSelectViewModel));
        /// <summary>
        /// Keeps the setups a perspective used before each amplifier switch, looked up by
        /// perspective id and amplifier id. Switching back to an amplifier can then reuse its setup
        /// instead of a fresh template. Cleared whenever config-cache changes are applied.
        /// </summary>
        protected AmplifierSetupPrevList _previousAmpSetups = new AmplifierSetupPrevList(); 
        

    #region Properties and member variables
        
        private IAmplifierSetupViewModel _selectedAmplifier;
        private AmplifierSearchViewModel _searchModel;
        /// <summary>
        /// Set in Push from the latest AmplifierConnectionPacket and passed to the search model
        /// each time that model is updated.
        /// </summary>
        private AmplifierConnection _lastKnownConnection;
       
        public ConfigCollectionViewSource AmplifiersViewSource { get; private set; }

    #endregion

        public AmplifierSelectViewModel(MainViewModel main, RecorderProxy recorder) : base(main, recorder)
        {
            // Registering as a processor is what routes recorder packets to Push. The
            // PropertyChanged subscription forwards the amplifier status to the search model.
            recorder.AddPostProcessor(this, true);            
            recorder.PropertyChanged += _ProxyPropertyChanged;
            
            // setup the local amplifier view to only show available amplifiers            
            PerspectiveSelector.PerspectiveUpdated += _OnPerspectiveUpdated;
            State.ConfigCache.ConfigCacheStatusChanged += _OnConfigCacheStatusChanged;

            // Created on the dispatcher, filtered by FilterAmplifierNotForProduction, with
            // AmplifiersViewSource_CurrentChanged as the callback for selection changes.
            _DispatcherInvoke(() => { AmplifiersViewSource = new ConfigCollectionViewSource("Name", State.ConfigCache.FilterAmplifierNotForProduction, AmplifiersViewSource_CurrentChanged, typeof(AmplifierDescription), State.ConfigCache, false, false); });

        }

        public override void Dispose()
        {
        }

        private void _OnPerspectiveUpdated(object sender, PerspectiveUpdatedEventArgs perspectiveUpdatedEventArgs)
        {
            // Only perspective updates that change AmplifierSetupId matter here.
            if (!perspectiveUpdatedEventArgs.Changed.HasFlag(PerspectiveChangedProperties.AmplifierSetupId))
            {
                return;
            }

            Perspective updatedPerspective = perspectiveUpdatedEventArgs.UpdatedPerspective;

            _DispatcherInvoke(() =>
            {
                // Moving the current item to the amplifier already in use makes
                // AmplifiersViewSource_CurrentChanged return early on its amplifier-id check, so
                // syncing the list does not start another switch.
                AmplifiersViewSource.MoveCurrentTo(updatedPerspective.AmplifierSetup.AmplifierId, false);
            });


            _DisplayAmplifierSetupUI(updatedPerspective.AmplifierSetupId);
        }

        private void _OnConfigCacheStatusChanged(object sender, ConfigCacheEventArgs configCacheEventArgs)
        {
            if (!configCacheEventArgs.Applied)
            {
                return;
            }

            Perspective perspective;
            bool change;
            try
            {
                // Remembered setups may no longer match the reloaded configuration, so they are
                // discarded.
                _previousAmpSetups.Clear();

                // must update from before checking amplifier setup, otherwise amplifier setup cache can fail when doing anything with templates
                if (configCacheEventArgs.Any(InfoTypes.AmplifierDescription))
                {
                    _DispatcherInvoke(() =>
                    {
                        AmplifiersViewSource.UpdateFrom(State.ConfigCache.Amplifiers, false, false, true);
                    });
                    
                }

                // This only runs when the applied change added or modified nothing. The editable
                // perspective with the active id is then compared to the active one. Single throws
                // if it is missing, which is caught and logged below.
                if (!configCacheEventArgs.Modified.Union(configCacheEventArgs.Added).Any())
                {
                    // AmplifierSetup moved to simple amplifier selection on 6.44
                    perspective = MainViewModel.Config.PerspectivesEditable.Single(p => p.PerspectiveId == PerspectiveSelector.Perspective.PerspectiveId);

                    change = false;
                    if (perspective.AmplifierSetup != null && PerspectiveSelector.Perspective.AmplifierSetup != null)
                    {
                        // A change is only detected when both setups exist and their amplifier ids
                        // differ.
                        change = perspective.AmplifierSetup.AmplifierId != PerspectiveSelector.Perspective.AmplifierSetup.AmplifierId;
                    }

                    if (change)
                    {
                        if (RecorderProxy.HasStartedRecording)
                        {
                            // Thrown inside the try, so it is logged by the catch below and the
                            // perspective is not applied.
                            throw new InvalidOperationException("Can't change selected amplifier setup after recording has started");
                        }

                        State.PerspectiveSelector.ApplyPerspective(perspective);
                    }
                    else
                    {
                        // Same amplifier: only the setup UI is rebuilt from the editable
                        // perspective's setup.
                        _DisplayAmplifierSetupUI(perspective.AmplifierSetupId);
                    }

                }
            }
            catch (Exception e)
            {
                _Logger.Error("_OnConfigCacheStatusChanged event handler error.", e);
            }
        }

        /// <summary>
        /// Handles the user picking another amplifier. It reuses a remembered setup for that
        /// amplifier, or takes the amplifier's default-template setup and carries over the current
        /// external vital-signs channels. It refuses a different data sample size during recording,
        /// writes the setup into the editable perspective and applies it.
        /// </summary>
        private void AmplifiersViewSource_CurrentChanged(object sender, EventArgs e)
        {
            ConfigItem selectedAmp = AmplifiersViewSource.GetCurrentItem();

            if (PerspectiveSelector == null || RecorderProxy == null || selectedAmp == null)
                return;

            if (PerspectiveSelector.Perspective.AmplifierSetup.AmplifierId == selectedAmp.Id)
                return;

            // Changes are made on the editable copy from the config cache, which is then applied,
            // not on the active perspective itself.
            Perspective oldpers = State.ConfigCache.PerspectivesEditable.Single(p =>
                p.PerspectiveId == PerspectiveSelector.Perspective.PerspectiveId);

            //just storing for backup
            Guid oldpersid = oldpers.PerspectiveId;
            AmplifierSetup oldpersampset = oldpers.AmplifierSetup;

            // Stored before the lookup, so switching A to B and back to A finds A's earlier setup.
            _previousAmpSetups.AddOrReplace(oldpersid, oldpersampset);

            AmplifierSetup ampsetup = _previousAmpSetups.FindSetup(oldpersid, selectedAmp.Id);

            if (ampsetup == null)
            {
                // not from the same amplifier
                AmplifierSetup sourceSetup = State.ConfigCache.AmplifierSetupsEditable.SingleOrDefault(s => s.AmplifierId == selectedAmp.Id && s.DefaultTemplate);
                // An amplifier without a default-template setup is ignored and the perspective
                // stays unchanged.
                if (sourceSetup == null)
                {
                    return;
                }

                List<ChannelDescription> vsChInCurSetupList = oldpersampset.Channels.Where(s => VSHelper.IsExternalVitalSignsChannel(s.HardwareChannel)).ToList();
                if (vsChInCurSetupList.Count > 0)
                {
                    // The template is cloned so adding carried-over channels does not alter the
                    // shared template setup.
                    AmplifierSetup newAmpSetupFromTemplate = sourceSetup.Clone() as AmplifierSetup;
                    AmplifierDescription newAmplifier = newAmpSetupFromTemplate.Amplifier;
                    foreach (ChannelDescription vsChInCurSetup in vsChInCurSetupList)
                    {
                        ChannelDescription vsChFromCurSetup = newAmpSetupFromTemplate.Channels.FirstOrDefault(c => c.HardwareChannel == vsChInCurSetup.HardwareChannel);
                        AmplifierInput vsChInNewAmplifier = newAmplifier.AmplifierInputs.FirstOrDefault(ai => ai.HardwareChannel == vsChInCurSetup.HardwareChannel);
                        // A channel is carried over only when the template has no channel on that
                        // hardware channel and the new amplifier has an input for it. For example,
                        // an external vital-signs channel on input X is copied when the template
                        // lacks X but the amplifier offers X. The copy is pointed at the new input
                        // and uses the template's common sampling rate.
                        if (vsChFromCurSetup == null && vsChInNewAmplifier != null)
                        {
                            ChannelDescription clonedVsChInCurSetupFromCurSetup = vsChInCurSetup.Clone<ChannelDescription>();
                            clonedVsChInCurSetupFromCurSetup.AmplifierInputId = vsChInNewAmplifier.AmplifierInputId;
                            clonedVsChInCurSetupFromCurSetup.SamplingRate = newAmpSetupFromTemplate.CommonSamplingRate;
                            // An enabled copy whose label already appears among the template's
                            // channels is switched off, so its label is not doubled among enabled
                            // channels.
                            if (clonedVsChInCurSetupFromCurSetup.On && !String.IsNullOrEmpty(clonedVsChInCurSetupFromCurSetup.LabelName) &&
                                newAmpSetupFromTemplate.Channels.Count(ch => ch.LabelName == clonedVsChInCurSetupFromCurSetup.LabelName) > 0)
                            {
                                clonedVsChInCurSetupFromCurSetup.On = false;
                            }
                            newAmpSetupFromTemplate.Channels.Add(clonedVsChInCurSetupFromCurSetup);
                        }
                    }
                    // Copied channels were appended at the end, so the list is rebuilt in
                    // ChannelIndex order.
                    newAmpSetupFromTemplate.Channels =
                        new ChannelDescriptions((newAmpSetupFromTemplate.Channels.OrderBy(ch => ch.ChannelIndex)));
                    ampsetup = newAmpSetupFromTemplate;
                }
                else
                {
                    ampsetup = sourceSetup;
                }
            }
            

            // if the setup changed sample rate
            if (RecorderProxy.HasStartedRecording && oldpersampset.DataSampleSize != ampsetup.DataSampleSize)
            {
                _GetService<IMessageBoxService>().ShowInfoMessage("INFO", _LoadString("DifferentAmpSampleSize"));
                _SendPropertyChanged(nameof(IsSearchButtonVisible));
                throw new InvalidOperationException("Can't change selected amplifier setup after recording has started");                
            }

            // if not default template then add
            if (oldpers.AmplifierSetup.TemplateFlags == 0)              
            {
                oldpersampset.CopyFromTemplate(ampsetup, oldpers.Name);
                _selectedAmplifier = null;
            }
            else
            {
                AmplifierSetup newsetup = AmplifierSetup.CreateNewFromTemplate(ampsetup, oldpers.Name);
                State.ConfigCache.AmplifierSetupsEditable.Add(newsetup);
                oldpers.AmplifierSetup = newsetup;
            }
            
            oldpers.AllChannelControl.NotchFrequencyEnum = State.ConfigCache.GlobalParametersEditable.NotchFrequency; // eliminates amplifier notch frequency flag

            State.PerspectiveSelector.ApplyPerspective(oldpers);

            _SendPropertyChanged("NonBatteryAmplifierSelected");
        }

        /// <summary>
        /// Falls back to the active perspective's setup when the id is not among the editable
        /// setups. The order matters: SelectedSetup creates the new setup view model, which the
        /// recorder proxy and then _CreateSearchModel pick up.
        /// </summary>
        private void _DisplayAmplifierSetupUI(Guid amplifierSetupId)
        {            
            AmplifierSetup newSetup = State.ConfigCache.AmplifierSetupsEditable.SingleOrDefault(s => s.AmplifierSetupId == amplifierSetupId);
            if (newSetup == null)
            {
                newSetup = State.Perspective.AmplifierSetup;
            }
            SelectedSetup = newSetup;

            RecorderProxy.AmplifierSetup = SelectedSetup;

            _CreateSearchModel();
            _SendPropertyChanged(nameof(IsSearchButtonVisible));
        }


        public AmplifierSetup SelectedSetup
        {
            get
            {
                if (_selectedAmplifier != null)
                {
                    return _selectedAmplifier.Setup; 
                }
                else
                {
                    return null;
                }
            }
            // Each assignment disposes the previous setup view model and creates a new one for the
            // amplifier of the given setup, even when the setup is the same.
            set
            {
                if (this.SelectedAmplifier != null)
                {
                    this.SelectedAmplifier.Dispose();
                }
                this.SelectedAmplifier = _CreateAmplifierViewModel(value.AmplifierId);

                if (this.SelectedAmplifier != null)
                {
                    this.SelectedAmplifier.SelectedSetup = value;
                }

                _SendPropertyChanged(nameof(SelectedSetup));
            }
        }

        public IAmplifierSetupViewModel SelectedAmplifier
        {
            get
            {
                return _selectedAmplifier;
            }
            set
            {
                _selectedAmplifier = value;
                _SendPropertyChanged(nameof(SelectedAmplifier));
            }
        }

        public bool IsSOLTEZAWiFENVEZAAmplifier
        {
            get
            {
                // False when no setup view model or setup is selected, because the null id never
                // equals the constant.
                Guid? id = this.SelectedAmplifier?.Setup?.AmplifierId;
                return id == AmplifierConstants.SOLTEZA_WiFENVEZA_100;
            }
        }

        private IAmplifierSetupViewModel _CreateAmplifierViewModel(Guid amplifierId)
        {
            return AmplifierSetupEditViewModel.CreateAmplifierSetupViewModel(amplifierId, State.ConfigCache, State.PerspectiveSelector, RecorderProxy);
        }

        private void _ProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only amplifier status changes are handled. They forward the connected flag to
                // the search model, if one exists.
                case nameof(RecorderProxy.AmplifierStatus):
                    {
                        if (SearchModel != null)
                        {
                            SearchModel.IsConnected = RecorderProxy.AmplifierConnected;
                        }

                        break;
                    }                
            }
        }

        public bool IsSearchButtonVisible
        {
            get
            {
                // Shown only when the recorder proxy and the selected setup use the same amplifier
                // and that amplifier's view model supports searching.
                return
                    RecorderProxy.AmplifierSetup != null &&
                    SelectedSetup != null &&
                    RecorderProxy.AmplifierSetup.AmplifierId == SelectedSetup.AmplifierId &&
                    SelectedAmplifier != null &&
                    SelectedAmplifier.IsSearchingSupported;
            }
        }

        public AmplifierSearchViewModel SearchModel
        {
            get
            {
                return this._searchModel;
            }
            set
            {
                this._searchModel = value;
                _SendPropertyChanged(nameof(SearchModel));
            }
        }

        /// <summary>
        /// Reuses an existing search model, passing the latest connection and setup view model;
        /// each setter refreshes only when its value changed. On first creation the
        /// FoundAmplifierSelected handler is attached once and the connected state is set from the
        /// recorder proxy.
        /// </summary>
        private void _CreateSearchModel()
        {
            if (this.SearchModel != null)
            {
                this.SearchModel.SetConnection(this._lastKnownConnection);
                this.SearchModel.SetAmplifierSetupViewModel(this.SelectedAmplifier);
                return;
            }
            
            this.SearchModel = new AmplifierSearchViewModel(MainViewModel);
            this.SearchModel.SetConnection(this._lastKnownConnection);
            this.SearchModel.SetAmplifierSetupViewModel(this.SelectedAmplifier);
            this.SearchModel.FoundAmplifierSelected += _SearchModelFoundAmplifierSelected;

            this.SearchModel.IsConnected = RecorderProxy.AmplifierConnected;

        }

        private void _SearchModelFoundAmplifierSelected(object sender, AmplifierSearchViewModel.SelectedAmplifierEventArgs e)
        {
            AmplifierConnectionPacket packet = e.SelectedAmplifierConnection;
            // SetPacket runs on a new named thread so the caller's thread is not held while the
            // packet is sent. Failures are reported through MainViewModel.Error.
            Thread thread = new Thread(() =>
            {
                try
                {
                    this.RecorderProxy.SetPacket(packet);
                }
                catch (Exception ex)
                {
                    MainViewModel.Error = ex;
                }
            });
            thread.Name = "AmplifierConnectionPacket Sent thread";
            thread.Start();
        }

        #region IProcessor Members

        public IInfoManager InfoManager
        {
            set
            {
            }
        }

        /// <summary>
        /// Packets pass through untouched and no output packets are produced.
        /// </summary>
        public bool Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            packetsOut = null;
            return true;
        }

        public IPacket[] Pull(DateTime start, TimeSpan duration, TimeSpan margin, TimeSpan delay)
        {
            // This should never happen because the M-Machine will never pass its self as an IPacket Producer
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only AmplifierConnectionPackets are used: the connection is stored, the search model is
        /// updated and the search button visibility is re-evaluated. All other packet types are
        /// ignored.
        /// </summary>
        public void Push(IPacket packet)
        {
            if (packet.PacketType == PacketTypes.AmplifierConnectionPacket)
            {
                AmplifierConnectionPacket connPacket = packet as AmplifierConnectionPacket;
                _lastKnownConnection = connPacket.Connection;
                _CreateSearchModel();
                _SendPropertyChanged(nameof(IsSearchButtonVisible));
            }
                
        }

        public void Reset()
        {
        }

        #endregion



    #region unused inherited IProcessor functions
        public string PreProcessDefault
        {
            get { return "";  }
        }

        /// <summary>
        /// No margin is added: the output time and duration equal the input.
        /// </summary>
        public void AddMargin(DateTime timeIn, TimeSpan durIn, out DateTime timeOut, out TimeSpan durOut)
        {
            timeOut = timeIn;
            durOut = durIn;
        }

        public byte[] GetData(int dataType, out int originalsize)
        {
            throw new NotImplementedException();
        }


        public TimeSpan Delay
        {
            set
            {
            }
            get
            {
                return TimeSpan.Zero;
            }
        }

        public TimeSpan LeftMargin
        {
            set
            {
                throw new NotImplementedException();
            }
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool UpdatePacketSize
        {
            set
            {
                throw new NotImplementedException();
            }
            get
            {
                throw new NotImplementedException();
            }
        }

        public IProcessor PreProcessor
        {
            set;
            get;
        }
    #endregion


    }
}
