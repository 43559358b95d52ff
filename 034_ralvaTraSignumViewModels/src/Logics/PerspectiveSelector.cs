/*
 * Keeps one working copy of a Perspective and routes changes to it through lock-guarded Set
 * methods, most of which then raise PerspectiveUpdated with flags naming what changed.
 * ApplyPerspective clones an incoming perspective, fills in missing acquire montage, acquire
 * timebase, panel items and acquire channel control, then watches the copy so that any property
 * change made outside the private _Set helpers throws. The config cache proxy drives the reverse
 * direction: its status-changed handler reapplies or replaces the perspective and feeds montage,
 * amplifier, palette and layout updates back through the same setters. The _Set...IntoCache
 * helpers write overview setups and layouts into the proxy's editable lists. Special trace
 * settings that differ from the cached montage are remembered and reapplied each time a montage is
 * set, and a perspective must be applied before any setter is called.
 */
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Toolbox.Utils.Interfaces;
using ralvaTra.Localization;

namespace ralvaTra.Signum.ViewModels.Logics
{
    /// <summary>
    /// This enables you to select a perspective and event palette and just ask this class for the current montage.
    /// The perspective type defaults to Review.
    /// </summary>
    public class PerspectiveSelector : NotifyPropertyChanged //PerspectiveSelector
    {
        #region Properties, Fields and Constructor

        /// <summary>
        /// Used only by the cache status handler, to log the exceptions it swallows.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(PerspectiveSelector));

        private IConfigCacheProxy _cacheProxy;
        /// <summary>
        /// Replacing the proxy moves the ConfigCacheStatusChanged subscription with it. Setters,
        /// the save methods and the _Set...IntoCache helpers all dereference _cacheProxy, so it
        /// must be assigned before they run.
        /// </summary>
        public IConfigCacheProxy CacheProxy
        {
            get => _cacheProxy;
            set {

                // Detaching from the old proxy first means the selector never listens to two
                // caches at once. Assigning the same proxy again does -= then +=, which still
                // leaves exactly one subscription, and assigning null only detaches.
                if(_cacheProxy != null)
                    _cacheProxy.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;

                _cacheProxy = value;

                if(_cacheProxy != null)
                    _cacheProxy.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;
            }
        }

        #region driven Setting Members

        /// <summary>
        /// Depth counter of running _Set helpers, not a flag, because the helpers nest. For example
        /// _SetAmplifierSetup calls SetAcquireMontage, which calls _SetMontage, so the counter goes
        /// 1, 2, back to 1 and then 0. _PerspectivePropertyChanged throws only at 0, so the inner
        /// decrement must not close the guard while the outer helper is still writing.
        /// </summary>
        private int _usingSetMethod = 0;

        /// <summary>
        /// Monitor locks are re-entrant on the same thread, which is what lets public setters call
        /// private helpers, and helpers call public setters, while the lock is held.
        /// </summary>
        private readonly object _perspectiveLock = new object();

        /// <summary>
        /// Decides which perspective type to fall back to when the active one is deleted, and
        /// whether a reloaded montage goes to the review or the acquire slot.
        /// </summary>
        private readonly Guid _perspectiveType;

        //Single lock prevents some dead locks. On examples possible when using all settings at once.

        private Perspective _perspective;

        /// <summary>
        /// The current selected perspective. 
        /// Use the Set... Methods to interact with it.
        /// </summary>
        public Perspective Perspective
        {
            get
            {
                // Returns the live working copy, not a clone. Writing to its watched members
                // outside the Set methods hits the read-only guard in _PerspectivePropertyChanged.
                lock(_perspectiveLock)
                {
                    return _perspective;
                }
            }
        }

        /// <summary>
        /// True only while SaveCurrentPerspective saves. It makes _ConfigCacheStatusChanged return
        /// before touching anything.
        /// </summary>
        private bool _donotApply;

        /// <summary>
        /// Clones of special traces whose settings differ from the cache's editable montage,
        /// matched by Name, ActiveName and ReferenceName. The list holds at most one entry per such
        /// triple and is cleared on every applied cache status change.
        /// </summary>
        private List<MontageTrace> _storedspecialTraces = new List<MontageTrace>();

        #endregion driven Setting Members

        /// <summary>
        /// Create a new instance of the perspective selector class
        /// </summary>
        public PerspectiveSelector(Guid perspectiveType = default(Guid))
        {
            // default(Guid) is Guid.Empty, so passing Guid.Empty explicitly also selects the
            // Review type.
            if(perspectiveType == default(Guid))
                perspectiveType = PerspectiveTypes.Review;
            _perspectiveType = perspectiveType;
        }
        #endregion Properties, Fields and Constructor

        #region Reset Methods
        public bool CanResetMontage()
        {
            // Reads _perspective without taking the lock and checks only the review montage.
            // ResetMontage applies its own checks on the acquire montage and the acquire channel
            // control.
            return _perspective != null && _perspective.Montage != null;
        }

        /// <summary>
        /// Sets the original montage, overriding any traces that have been changed, position, size etc
        /// </summary>
        public void ResetMontage()
        {
            // Reapplies the current acquire montage and then the current acquire channel control
            // through the public setters. Each setter re-enters the lock and raises its own event
            // while this lock is still held. Going through _SetMontage reapplies the stored
            // special trace settings and stamps the acquire channel control onto the montage.
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting montage");
                }

                if(_perspective.AcquireMontage == null)
                {
                    throw new InvalidOperationException("must set montage before resetting montage");
                }

                if(_perspective.AcquireAllChannelControl == null)
                {
                    throw new InvalidOperationException("must set all channel control before resetting montage");
                }
                // The montage goes first, so that the channel control event that follows reports
                // the state after the montage reset.
                SetAcquireMontage(_perspective.AcquireMontage, true);
                SetAcquireACC(_perspective.AcquireAllChannelControl, true);
            }
        }
        #endregion Reset Methods

        #region Set Methods

        /// <summary>
        /// Sets the amplifier setup
        /// </summary>
        /// <param name="selectedSetup">The setup to set to the currently applied perspective</param>
        /// <param name="sendChangedEvent">Send out new Perspective Changed event after method is executed. Set to false and handle the event in client code if your method ends with more update events.</param>
        public void SetAmplifierSetup(AmplifierSetup selectedSetup, bool sendChangedEvent = true)
        {
            // _SetAmplifierSetup may itself call SetAcquireMontage. In that case an AcquireMontage
            // event fires inside this lock, before the AmplifierSetup event raised below.
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting amplifier setup");
                }

                _SetAmplifierSetup(selectedSetup);
                // The new setup is also pushed to the cache proxy, so CacheProxy must be set at
                // this point.
                _cacheProxy.Update(selectedSetup, false);
            }
            if(sendChangedEvent)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AmplifierSetup);
            }
        }

        /// <summary>
        /// Sets the montage to the acquire montage
        /// </summary>
        /// <param name="montage">The montage that should become the new acquire montage setting</param>
        /// <param name="sendChangedEvent">Send out new Perspective Changed event after method is executed. Set to false and handle the event in client code if your method ends with more update events.</param>
        public void SetAcquireMontage(Montage montage, bool sendChangedEvent = true)
        {
            // The change record is built before the montage is swapped, so it captures the old
            // name. It dereferences the current acquire montage, which ApplyPerspective always
            // assigns.
            var changes = new MontageChanges();
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting montage");
                }
                changes.AddChange(Strings.MontageString, _perspective.AcquireMontage.Name, montage.Name);
                // With acquire set, an input montage is replaced by the amplifier's input montage
                // and receives the acquire channel control.
                _SetMontage(montage, true);
            }
            if(sendChangedEvent)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AcquireMontage, changes);
            }
        }


        /// <summary>
        /// Sets the montage
        /// </summary>
        /// <param name="montage">The montage that should become the new montage setting</param>
        /// <param name="sendChangedEvent">Send out new Perspective Changed event after method is executed. Set to false and handle the event in client code if your method ends with more update events.</param>
        public void SetMontage(Montage montage, bool sendChangedEvent = true)
        {
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting montage");
                }
                // Unlike SetAcquireMontage, no change record is produced, and the input montage is
                // not swapped for the amplifier's one.
                _SetMontage(montage);
            }
            if(sendChangedEvent)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.Montage);
            }
        }

        /// <summary>
        /// Sets the panel items
        /// </summary>
        /// <param name="panelItems">The panel items that should be the Review Screen panel item setting</param>
        /// <param name="sendChangedEvent">currently not used</param>
        public void SetPanelItem(IEnumerable<PanelItem> panelItems, bool sendChangedEvent = true)
        {
            // Raises no PerspectiveUpdated event, whatever sendChangedEvent says.
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply perspective before setting panel items");
                }
                _SetPanelItem(panelItems);
            }
        }

        /// <summary>
        /// The kinds of event palette a perspective holds
        /// </summary>
        public enum EventPaletteTypes
        {
            /// <summary>
            /// Review mode
            /// </summary>
            Review,
            /// <summary>
            /// Acquire mode with operator hint.
            /// </summary>
            AcquireOperator,
            /// <summary>
            /// Acquire mode with patient hint.
            /// </summary>
            AcquirePatient
        }
        /// <summary>
        /// Sets the event palette
        /// </summary>
        /// <param name="palette">the event palette to apply</param>
        /// <param name="type">Review mode or one of the invisible patient/method hints in Acquire mode</param>
        public void SetEventPalette(EventPalette palette, EventPaletteTypes type = EventPaletteTypes.Review)
        {
            // There is no sendChangedEvent option here, so an event is always raised.
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting montage");
                }
                // An undefined enum value throws inside _SetEventPalette, before any event can be
                // raised.
                _SetEventPalette(palette, type);
            }
            // Operator and patient palettes share the AcquireEventPalette flag, so subscribers
            // cannot tell them apart by the flag alone.
            switch(type)
            {
                case EventPaletteTypes.Review:
                    _NotifyPerspectiveUpdated( PerspectiveChangedProperties.EventPalette);
                    break;
                case EventPaletteTypes.AcquireOperator:
                case EventPaletteTypes.AcquirePatient:
                    _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AcquireEventPalette);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        #region ACC Settings
        /// <summary>
        /// Sets the all channel control setting
        /// </summary>
        /// <param name="acc">The acc that should becom the all channel control setting going forward</param>
        /// <param name="sendChangedEvent">Send out new Perspective Changed event after method is executed. Set to false and handle the event in client code if your method ends with more update events.</param>
        public void SetACC(AllChannelControl acc, bool sendChangedEvent = true)
        {
            // Replaces the review channel control object itself. The current montage is left
            // untouched.
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting sensitivity");
                }
                _SetACC(acc);
            }
            if(sendChangedEvent)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AllChannelControl);
            }
        }

        /// <summary>
        /// Replaces the acquire channel control object and raises the AcquireAllChannelControl
        /// flag. The acquire montage gets a channel control stamped only when it passes through
        /// _SetMontage.
        /// </summary>
        public void SetAcquireACC(AllChannelControl acc, bool sendChangedEvent = true)
        {
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting sensitivity");
                }
                _SetACC(acc, acquire:true);
            }
            if(sendChangedEvent)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AcquireAllChannelControl);
            }
        }

        /// <summary>
        /// Sets the sensitivity setting
        /// </summary>
        /// <param name="sensitivity">The sensitivity to apply</param>
        /// <param name="acquire">If acquire montage should be changed or not</param>
        public void SetSensitivity(double sensitivity, bool acquire = false)
        {
            // Changes the Sensitivity of the existing channel control object in place. The old
            // value in the change record always comes from the acquire channel control, labelled
            // µV/cm. The record travels only with the acquire event. For example, acquire
            // sensitivity 7 set to 10 yields the record 7 → 10 µV/cm, while a review change is
            // announced with no record.
            var changes = new MontageChanges();
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting sensitivity");
                }
                changes.AddChange(Strings.SensitivityString, _perspective.AcquireAllChannelControl.Sensitivity, sensitivity, "µV/cm");
                _SetSensitivity(sensitivity, acquire);
            }
            if(acquire)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AcquireAllChannelControl, changes);
            }
            else
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AllChannelControl);
            }
        }

        /// <summary>
        /// Sets the timebase settings
        /// </summary>
        /// <param name="timebase">The timebase to applay</param>
        /// <param name="acquire">If acquire montage should be changed or not</param>
        public void SetTimebase(Timebase timebase, bool acquire = false)
        {
            var changes = new MontageChanges();
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting timebase");
                }

                // Old and new values are both scaled by the current acquire timebase's paperspeed
                // multiplier and labelled with its unit string, so the record compares them in one
                // display unit. With a multiplier of 10, stored values 3 and 6 appear as 30 and
                // 60. The new timebase is scaled by the old timebase's multiplier, not its own.
                var multiplier = _perspective.AcquireTimebase.PaperspeedUnit.Multiplier;
                changes.AddChange(Strings.TimebaseString, _perspective.AcquireTimebase.Value * multiplier, timebase.Value * multiplier, _perspective.AcquireTimebase.UnitString);
                _SetTimebase(timebase, acquire);
            }
            if(acquire)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AcquireTimebase, changes);
            }
            else
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.Timebase);
            }
        }

        /// <summary>
        /// Sets the low cut frequency setting
        /// </summary>
        /// <param name="lowCut">The low cut to apply</param>
        /// <param name="acquire">If acquire montage should be changed or not</param>
        public void SetLowCutFrequency(double lowCut, bool acquire = false)
        {
            var changes = new MontageChanges();
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting low cut");
                }
                // A low cut is stored in the HighPass property, so the record uses the high-pass
                // label. Setting lowCut 0.5 writes HighPass = 0.5 on the chosen channel control.
                changes.AddChange(Strings.HighPassFilterString, _perspective.AcquireAllChannelControl.HighPass, lowCut);
                _SetLowCut(lowCut, acquire);
            }
            if(acquire)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AcquireAllChannelControl, changes);
            }
            else
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AllChannelControl);
            }
        }

        /// <summary>
        /// Sets the high cut frequency setting
        /// </summary>
        /// <param name="highCut">The high cut to apply</param>
        /// <param name="acquire">If acquire montage should be changed or not</param>
        public void SetHighCutFrequency(double highCut, bool acquire = false)
        {
            var changes = new MontageChanges();
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting High Cut");
                }
                // A high cut is stored in the LowPass property, and the record's old value is the
                // acquire LowPass.
                changes.AddChange(Strings.LowPassFilterString, _perspective.AcquireAllChannelControl.LowPass, highCut);
                _SetHighCut(highCut, acquire);
            }
            if(acquire)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AcquireAllChannelControl, changes);
            }
            else
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AllChannelControl);
            }
        }

        /// <summary>
        /// Sets the notch filter
        /// </summary>
        /// <param name="frequency">The notch frequency to set</param>
        /// <param name="acquire">If acquire montage should be changed or not</param>
        public void SetNotchFilter(NotchFrequency frequency, bool acquire = false, bool isNotchOn = false)
        {
            var changes = new MontageChanges();
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting notch filter");
                }
                // The record's old value is taken as the opposite of the new state. Turning the
                // notch on records false → true, turning it off records true → false.
                changes.AddChange(Strings.NotchFilterString, !isNotchOn, isNotchOn);
               
                // _SetNotch writes both the review and the acquire channel control. The acquire
                // flag here only chooses which event is raised.
                _SetNotch(frequency, acquire, isNotchOn);
            }
            if(acquire)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AcquireAllChannelControl, changes);
            }
            else
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AllChannelControl);
            }
        }
        #endregion ACC Settings
        
        /// <summary>
        /// Sets the overview duration setting
        /// </summary>
        /// <param name="overviewDuration">The setting to apply</param>
        /// <param name="sendChangedEvent">Send out new Perspective Changed event after method is executed. Set to false and handle the event in client code if your method ends with more update events.</param>
        public void SetOverviewDuration(int overviewDuration, bool sendChangedEvent = true)
        {
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting overview duration");
                }

                // The helper creates an overview setup when none exists and also writes it into
                // the cache proxy.
                _SetOverviewDuration(overviewDuration);
            }

            if(sendChangedEvent)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.OverviewSetup);
            }
        }
        #endregion Set Methods

        #region Notify event methods

        /// <summary>
        /// Event handler for PerspectiveUpdates
        /// </summary>
        public event EventHandler<PerspectiveUpdatedEventArgs> PerspectiveUpdated;

        #endregion Notify event methods

        #region Apply Perspective Method
        /// <summary>
        /// The perspective must not be null. Special trace edits in the incoming review and acquire
        /// montages are recorded outside the lock, before cloning. The _SetMontage calls inside
        /// _ApplyPerspective then reapply them onto the cloned montages.
        /// </summary>
        public void ApplyPerspective(Perspective perspective)
        {
            // Starts from All. _ApplyPerspective removes the flags for parts the new perspective
            // lacks.
            var changed = PerspectiveChangedProperties.All;

            _StoreSpecialMontageTraceChanges(perspective.Montage);
            _StoreSpecialMontageTraceChanges(perspective.AcquireMontage);

            _ApplyPerspective(perspective, changed);
        }

        private void _ApplyPerspective(Perspective perspective, PerspectiveChangedProperties changed)
        {
            // The whole replacement happens under one lock, so other threads never see a
            // half-built working copy. The event is raised only after the lock is released.
            lock(_perspectiveLock)
            {
                var montage = perspective.Montage.Clone(); //due to the event video presenter checks if ReferenceEquals(viewModel.Montage, e.Montage)
                var montages = perspective.Montages.Clone();
                // The palette list is assigned by reference, not cloned. Later Add and Remove
                // calls in the cache handler therefore act on the same list object the incoming
                // perspective holds.
                var events = perspective.EventPalettes;
                // The result is null when no palette carries the perspective's EventPaletteId, and
                // the call throws if more than one does.
                var selectedPalette = events.SingleOrDefault(p => p.EventPaletteId == perspective.EventPaletteId);
                EventPalette operatorEventPalette = null;
                if(perspective.OperatorViewEventPalette != null)
                    operatorEventPalette = perspective.OperatorViewEventPalette.Clone();
                EventPalette patientEventPalette = null;
                if(perspective.PatientViewEventPalette != null)
                    patientEventPalette = perspective.PatientViewEventPalette.Clone();

                // When the incoming perspective lacks an acquire montage or acquire timebase, the
                // previous ones are kept as candidates.
                Montage oldAcquireMontage = null;
                Timebase oldAcquireTimeBase = null;
                if(perspective?.AcquireMontage == null)
                {
                    oldAcquireMontage = _perspective?.AcquireMontage;
                }
                if(perspective?.AcquireTimebase == null)
                {
                    oldAcquireTimeBase = _perspective?.AcquireTimebase;
                }

                // The candidates are dropped when the perspective id changes, or when the kept
                // montage's id is absent from the new montage list. Example: reapplying
                // perspective P without an acquire montage keeps the old acquire montage M only if
                // M's MontageId is still in P's montages. Switching to perspective Q discards M,
                // and the fallbacks below take over.
                if(perspective?.PerspectiveId != _perspective?.PerspectiveId ||
                   (oldAcquireMontage != null && montages != null && montages.Count(m => m.MontageId == oldAcquireMontage.MontageId) == 0))
                {
                    oldAcquireMontage = null;
                    oldAcquireTimeBase = null;
                }

                // Cloned first, then selected members are overwritten with the prepared values.
                // These direct writes happen before PropertyChanged is hooked up, so they do not
                // trip the read-only guard.
                _perspective = perspective.Clone();
                _perspective.AmplifierSetup = perspective.AmplifierSetup; // do not clone - load on demand
                _perspective.Montages = montages;
                _perspective.Montage = montage;
                _perspective.EventPalettes = events;
                _perspective.EventPalette = selectedPalette;
                _perspective.OperatorViewEventPalette = operatorEventPalette;
                _perspective.PatientViewEventPalette = patientEventPalette;

                // A null or empty panel item list is replaced by one item per known panel type.
                if(perspective.PanelItems == null || !perspective.PanelItems.Any())
                {
                    _perspective.PanelItems = _PopulateWithAllPanelItems(perspective.PerspectiveId);
                }
                else
                {
                    _perspective.PanelItems = perspective.PanelItems;
                }

                // Fallback chain: the incoming acquire montage clone, then the kept old one, then
                // the cloned review montage. In the last case the review and acquire slots hold
                // the same Montage object.
                _perspective.AcquireMontage = perspective.AcquireMontage?.Clone() ?? oldAcquireMontage ?? montage;
                // Same chain for the timebase. In the last case the acquire and review timebase
                // are the same object.
                _perspective.AcquireTimebase = perspective.AcquireTimebase ?? oldAcquireTimeBase ?? perspective.Timebase;

                // An "as recorded" acquire montage is replaced by the list's input montage, or by
                // the first montage if there is none. First throws when the list is empty.
                if(_perspective.AcquireMontage.MontageId == Montages.AsRecorded)
                {
                    _perspective.AcquireMontage = montages.FirstOrDefault(x => x.MontageId == Montage.InputMontageId);
                    if(_perspective.AcquireMontage == null)
                    {
                        _perspective.AcquireMontage = montages.First();
                    }
                }

                // The overview setup is rebuilt field by field, with each overview cloned. When
                // the incoming setup is null, _perspective keeps whatever Clone produced.
                if(perspective.OverviewSetup != null)
                {
                    var oSetup = new OverviewSetup();
                    oSetup.OverviewSetupId = perspective.OverviewSetup.OverviewSetupId;
                    oSetup.OverviewDurationSeconds = perspective.OverviewSetup.OverviewDurationSeconds;
                    oSetup.DisplayNumericalValues = perspective.OverviewSetup.DisplayNumericalValues;

                    foreach(var overview in perspective.OverviewSetup.Overviews)
                    {
                        oSetup.Overviews.Add(overview.Clone());
                    }

                    oSetup.Height = perspective.OverviewSetup.Height;
                    oSetup.Name = perspective.OverviewSetup.Name;
                    _perspective.OverviewSetup = oSetup;
                }

                _perspective.Layout = perspective.Layout;
                // _SetLayout and _SetSecondLayout also push a non-null layout into the cache
                // proxy, so CacheProxy must be set before a perspective with layouts is applied.
                _SetLayout(_perspective.Layout);
                _perspective.SecondLayout = perspective.SecondLayout;
                _SetSecondLayout(_perspective.SecondLayout);
                _perspective.SubscribeToChange(); //Watch the members that were changed
                // The handler is attached after all direct assignments above. From here on,
                // watched members may change only while _usingSetMethod is above zero.
                _perspective.PropertyChanged += _PerspectivePropertyChanged;

                // Order matters: timebases, then montages, then channel controls. The acquire
                // montage is stamped with whatever AcquireAllChannelControl _perspective holds at
                // this point, and the acquire channel control is assigned after that.
                _SetTimebase(perspective.Timebase);
                _SetTimebase(_perspective.AcquireTimebase, true);
                _SetMontage(_perspective.Montage);
                _SetMontage(_perspective.AcquireMontage, true);

                _SetACC(perspective.AllChannelControl);
                // When the incoming perspective has no acquire channel control, a clone of its
                // review channel control is used.
                if(perspective.AcquireAllChannelControl == null)
                {
                    _SetACC(perspective.AllChannelControl.Clone(), true);
                }
                else
                {
                    _SetACC(perspective.AcquireAllChannelControl, true);
                }
                
                if(_perspective.AmplifierSetup == null)
                {
                    // XOR flips the bit. Starting from All, this drops AmplifierSetup from the
                    // notification when no setup is present.
                    changed ^= PerspectiveChangedProperties.AmplifierSetup;
                }

                if(_perspective.OperatorViewEventPalette == null && _perspective.PatientViewEventPalette == null)
                {
                    // The acquire palette flag is likewise dropped when neither the operator nor
                    // the patient palette exists.
                    changed ^= PerspectiveChangedProperties.AcquireEventPalette;
                }
            }

            // Carries no change record, so subscribers get only the flags.
            _NotifyPerspectiveUpdated(changed);
        }
        #endregion Apply Perspective Method

        #region Private Methods

        private void _PerspectivePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any watched change to the working copy while no _Set helper is running throws. The
            // exception surfaces in whatever code raised the perspective's PropertyChanged.
            if(_usingSetMethod == 0)
            {
                throw new InvalidOperationException(
                    "The perspective selector's perspective is read-only! Use the Set-methods instead."
                );
            }
        }

        /// <summary>
        /// Fire event from any Set method in this class to tell subscribers something has changed.
        /// </summary>
        private void _NotifyPerspectiveUpdated(PerspectiveChangedProperties changed, MontageChanges changes = null)
        {
            try
            {
                // The args carry the live _perspective reference, read without the lock. A
                // multicast invocation stops at the first handler that throws, and that exception
                // is passed to the error handler service instead of reaching the setter's caller.
                PerspectiveUpdated?.Invoke(this, new PerspectiveUpdatedEventArgs(_perspective, changed, changes));
            }
            catch(Exception ex)
            {
                _HandleException(ex);
            }
        }

        /// <summary>
        /// When the acquire montage is the input montage, it is rebuilt from the new setup through
        /// the public SetAcquireMontage. That call raises its event while this lock is held. A null
        /// setup would throw at GetInputMontage in that case.
        /// </summary>
        private void _SetAmplifierSetup(AmplifierSetup selectedSetup)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    _perspective.AmplifierSetup = selectedSetup;

                    if(_perspective.AcquireMontage.MontageId == Montage.InputMontageId)
                    {
                        SetAcquireMontage(_perspective.AmplifierSetup.GetInputMontage(), true);
                    }
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// Also writes the setup into the cache proxy's editable lists through
        /// _SetOverSetupIntoCache.
        /// </summary>
        private void _SetOverviewSetup(OverviewSetup selectedSetup)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    _perspective.OverviewSetup = selectedSetup;
                    _SetOverSetupIntoCache();
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// Mirrors the new layout into the cache proxy. The helper returns early for a null layout.
        /// </summary>
        private void _SetLayout(Layout layout)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    _perspective.Layout = layout;
                    _SetLayoutIntoCache();
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }
        /// <summary>
        /// Same as _SetLayout but for the second layout slot.
        /// </summary>
        private void _SetSecondLayout(Layout secondLayout)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    _perspective.SecondLayout = secondLayout;
                    _SetSecondLayoutIntoCache();
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// Reads AmplifierSetup through the public Perspective property, which re-enters the lock.
        /// The input montage is swapped for the amplifier's input montage only in the acquire slot.
        /// </summary>
        private void _SetMontage(Montage montage, bool acquire = false)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    if(montage.MontageId == Montage.InputMontageId && Perspective.AmplifierSetup != null)
                    {
                        if(acquire)
                        {
                            montage = Perspective.AmplifierSetup.GetInputMontage();
                        }
                    }

                    // Keeps Montages holding one entry per MontageId. With list [A, B], a new
                    // montage C is appended, giving [A, B, C]. A different B' with B's id replaces
                    // B at the same index, giving [A, B'].
                    if(_perspective.Montages.All(m => m.MontageId != montage.MontageId))
                    {
                        _perspective.Montages.Add(montage);
                    }
                    else
                    {
                        var montageRef = _perspective.Montages.FirstOrDefault(x => x.MontageId == montage.MontageId);
                        if(montageRef != null && montageRef != montage)
                        {
                            var index = _perspective.Montages.IndexOf(montageRef);
                            _perspective.Montages[index] = montage;
                        }
                    }

                    // Stored special traces are written onto the montage before it is assigned.
                    // Subscribers therefore see the remembered special settings, not the cached
                    // defaults.
                    _ApplyStoredSpecialSettings(montage);

                    if(acquire)
                    {
                        // The acquire montage receives the current acquire channel control before
                        // it becomes the acquire montage.
                        montage.SetACC(_perspective.AcquireAllChannelControl);
                        _perspective.AcquireMontage = montage;
                    }
                    else
                    {
                        _perspective.Montage = montage;
                    }
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// For each stored special trace, the montage trace with the same Name, ActiveName and
        /// ReferenceName is replaced by a copy of the stored trace whose special settings differ.
        /// The copy keeps the replaced trace's TraceId and Index, so the trace's identity and
        /// position in the montage stay the same. Stored traces with no matching trace are skipped.
        /// </summary>
        private void _ApplyStoredSpecialSettings(Montage montage)
        {
            foreach(var trace in _storedspecialTraces)
            {
                var mTrace = montage.Traces.FirstOrDefault(x => x.Name == trace.Name
                                                           && x.ActiveName == trace.ActiveName
                                                           && x.ReferenceName == trace.ReferenceName);
                if(!trace.CompareSpecialSettings(mTrace))
                {
                    if(mTrace != null)
                    {
                        var index = montage.Traces.IndexOf(mTrace);
                        montage.Traces[index] = trace.Copy(montage.Traces[index].TraceId, montage.Traces[index].Index);
                    }
                }
            }
        }
        /// <summary>
        /// Any exception from the assignment, including one from the read-only guard, is rethrown
        /// as an InvalidOperationException without the original as inner exception.
        /// </summary>
        private void _SetPanelItem(IEnumerable<PanelItem> panelItems, bool acquire = false)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    _perspective.PanelItems = panelItems;
                }
                catch
                {
                    throw new InvalidOperationException("Could not set panel items");
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// Builds one collapsed item per id in PanelItemTypes.AllPanelItemsIds, indexed in
        /// enumeration order. With three ids the items get Index 0, 1 and 2.
        /// </summary>
        private List<PanelItem> _PopulateWithAllPanelItems(Guid perspectiveId)
        {
            List<PanelItem> perspectivePanelItems = new List<PanelItem>();
            PanelItem pi;
            int ind = 0;
            foreach(Guid panelItemId in PanelItemTypes.AllPanelItemsIds)
            {
                pi = new PanelItem();
                pi.PanelItemId = panelItemId;
                pi.PerspectiveId = perspectiveId;
                pi.Index = ind;
                pi.Expanded = false;
                ind++;
                perspectivePanelItems.Add(pi);
            }
            return perspectivePanelItems;
        }

        /// <summary>
        /// Each palette kind has its own slot on the perspective. An undefined enum value throws
        /// before anything is assigned.
        /// </summary>
        private void _SetEventPalette(EventPalette palette, EventPaletteTypes type = EventPaletteTypes.Review)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    switch(type)
                    {
                        case EventPaletteTypes.Review:
                            _perspective.EventPalette = palette;
                            break;
                        case EventPaletteTypes.AcquireOperator:
                            _perspective.OperatorViewEventPalette = palette;
                            break;
                        case EventPaletteTypes.AcquirePatient:
                            _perspective.PatientViewEventPalette = palette;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(type), type, null);
                    }
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// Swaps the whole channel control object for the review or acquire slot.
        /// </summary>
        private void _SetACC(AllChannelControl acc, bool acquire = false)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    if(acquire)
                    {
                        _perspective.AcquireAllChannelControl = acc;
                    }
                    else
                    {
                        _perspective.AllChannelControl = acc;
                    }
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// Mutates Sensitivity on the existing channel control object instead of replacing it. The
        /// chosen channel control must therefore already exist.
        /// </summary>
        private void _SetSensitivity(double sensitivity, bool acquire = false)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    if(acquire)
                    {
                        _perspective.AcquireAllChannelControl.Sensitivity = sensitivity;
                    }
                    else
                    {
                        _perspective.AllChannelControl.Sensitivity = sensitivity;
                    }
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// Assigns the timebase object as given to the review or acquire slot.
        /// </summary>
        private void _SetTimebase(Timebase timebase, bool acquire = false)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    if(acquire)
                    {
                        _perspective.AcquireTimebase = timebase;
                    }
                    else
                    {
                        _perspective.Timebase = timebase;
                    }
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// Low cut goes into HighPass on the chosen channel control, mutated in place.
        /// </summary>
        private void _SetLowCut(double lowCut, bool acquire = false)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    if(acquire)
                    {
                        _perspective.AcquireAllChannelControl.HighPass = lowCut;
                    }
                    else
                    {
                        _perspective.AllChannelControl.HighPass = lowCut;
                    }
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// High cut goes into LowPass on the chosen channel control, mutated in place.
        /// </summary>
        private void _SetHighCut(double highCut, bool acquire = false)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    if(acquire)
                    {
                        _perspective.AcquireAllChannelControl.LowPass = highCut;
                    }
                    else
                    {
                        _perspective.AllChannelControl.LowPass = highCut;
                    }
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// The on/off state is written to both the review and the acquire channel control. The
        /// frequency is written to both as well, unless it is NotchFrequency.None, in which case
        /// the previous frequency stays. So turning the notch off with None keeps the last
        /// frequency for the next time it is switched on.
        /// </summary>
        private void _SetNotch(NotchFrequency frequency, bool acquire = false, bool isNotchOn = false)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    _perspective.AllChannelControl.Notch = isNotchOn;
                    _perspective.AcquireAllChannelControl.Notch = isNotchOn;

                    if(frequency != NotchFrequency.None)
                    {
                        _perspective.AllChannelControl.NotchFrequencyEnum = frequency;
                        _perspective.AcquireAllChannelControl.NotchFrequencyEnum = frequency;
                    }
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        /// <summary>
        /// Creates a named setup when none exists, stamps LastUpdated in UTC, then mirrors the
        /// setup into the cache proxy.
        /// </summary>
        private void _SetOverviewDuration(int overviewDuration)
        {
            lock(_perspectiveLock)
            {
                _usingSetMethod++;

                try
                {
                    if(_perspective.OverviewSetup != null)
                    {
                        _perspective.OverviewSetup.OverviewDurationSeconds = overviewDuration;
                    }
                    else if(_perspective.OverviewSetup == null)
                    {
                        var setup = new OverviewSetup();
                        setup.OverviewDurationSeconds = overviewDuration;
                        setup.Name = "OverviewSetup for: " + _perspective.Name;
                        _perspective.OverviewSetup = setup;
                    }

                    _perspective.OverviewSetup.LastUpdated = DateTime.UtcNow;

                    _SetOverSetupIntoCache();
                }
                finally
                {
                    _usingSetMethod--;
                }
            }
        }

        private void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                // Only applied cache changes are processed.
                if(!e.Applied) return;
                if(_donotApply) return; //App is saving client and server info at the same time, so ignore and return

                // Clearing here means only the special edits re-recorded by ApplyPerspective or by
                // the montage step below survive this reload.
                _storedspecialTraces.Clear();

                //if the active perspective was deleted, fall back to another one.
                //otherwise reapply the active perspective if it was modified or added.
                Perspective newPerspectiveBecauseWringPerspective = null;
                // new Guid throws for a UniqueId that is not a GUID string. Perspectives.First()
                // throws when the cache has none. Both are caught and logged below.
                if(e.Deleted.Any(d =>
                    d.InfoType == InfoTypes.PerspectiveInfo && new Guid(d.UniqueId) == _perspective?.PerspectiveId))
                {
                    //the active perspective has been deleted, use one of the same type or the first one
                    newPerspectiveBecauseWringPerspective =
                        _cacheProxy.Perspectives.FirstOrDefault(p => _perspectiveType == p.PerspectiveTypeId) ??
                        _cacheProxy.Perspectives.First();
                }


                if(newPerspectiveBecauseWringPerspective == null)
                {
                    // Picks a modified or added perspective with the active id. SingleOrDefault
                    // throws if more than one entry matches, and Cast throws if an item marked as
                    // PerspectiveInfo is not a Perspective.
                    newPerspectiveBecauseWringPerspective = e.Modified.Union(e.Added)
                                                                .Where(m => m.InfoType == InfoTypes.PerspectiveInfo)
                                                                .Cast<Perspective>()
                                                                .ToArray()
                                                                .SingleOrDefault(p => _perspective != null &&
                                                                                      p.PerspectiveId ==
                                                                                      _perspective.PerspectiveId);
                }

                // Remembering the montage id lets the code below tell whether reapplying moved the
                // perspective to another montage.
                Guid oldMontageId = Guid.Empty;
                if(_perspective != null)
                    oldMontageId = _perspective.MontageId;

                if(newPerspectiveBecauseWringPerspective != null)
                {
                    // This reapply raises its own All-based PerspectiveUpdated event before the
                    // finer-grained updates below.
                    ApplyPerspective(newPerspectiveBecauseWringPerspective);
                }

                if(_perspective == null)
                    return;

                Montage newMontage = null;
                // A changed MontageId selects that montage from the reapplied list.
                // SingleOrDefault throws if two entries share the id.
                if(_perspective.MontageId != oldMontageId)
                    newMontage = _perspective.Montages.SingleOrDefault(m => m.MontageId == _perspective.MontageId);
                var perspectiveDefinitionChanged = false;
                // Only items the current perspective references are handled. Among montages, only
                // review-display ones count, and a later one in the sequence overrides the one
                // chosen above.
                foreach (var info in e.Modified.Union(e.Added).Where(info => _perspective.HasItem(info)))
                {
                    if(info.InfoType == InfoTypes.MontageInfo)
                    {
                        var montage = (Montage) info;
                        if(montage.DisplayId == ContextTypes.MontageTypeId.ReviewMontage)
                        {
                            newMontage = montage;
                        }
                    }
                    else if(info.InfoType == InfoTypes.AmplifierSetup)
                    {
                        // Goes through the public setter, which also calls Update on the cache
                        // proxy and may rebuild the acquire input montage.
                        SetAmplifierSetup((AmplifierSetup) info);
                    }

                    else if(info.InfoType == InfoTypes.EventPaletteInfo)
                    {
                        var palette =  (EventPalette)info;
                        // A palette matching neither the operator nor the patient id is treated as
                        // the review palette.
                        if(_perspective.OperatorViewEventPaletteId == palette.EventPaletteId)
                        {
                            //Acquire Operator Event Palette
                            SetEventPalette(palette, EventPaletteTypes.AcquireOperator);
                        }
                        else if( _perspective.PatientViewEventPaletteId == palette.EventPaletteId)
                        {
                            //Acquire Patient Event Palette
                            SetEventPalette(palette, EventPaletteTypes.AcquirePatient);
                        }
                        else
                        {
                            SetEventPalette((EventPalette)info);
                        }

                    }
                }

                if(newMontage != null)
                {
                    // The new montage's special traces are compared with the cache's editable copy
                    // before the setter reapplies stored entries to it.
                    _StoreSpecialMontageTraceChanges(newMontage);
                    // A review selector puts the montage in the review slot; any other type puts
                    // it in the acquire slot.
                    if(_perspectiveType == PerspectiveTypes.Review)
                    {
                        SetMontage(newMontage);
                    }
                    else
                    {
                        SetAcquireMontage(newMontage);
                    }
                }


                // Added palettes are appended to the shared list only if their id is new. The Cast
                // requires every PaletteInfo item to be an EventPalette.
                var addedEventPalettes = e.Added
                                          .Where(m => m.InfoType == InfoTypes.EventPaletteInfo)
                                          .Cast<EventPalette>()
                                          .ToArray();
                foreach(var palette in addedEventPalettes)
                {
                    if(!_perspective.EventPalettes.Any(ev => ev.EventPaletteId == palette.EventPaletteId))
                    {
                        _perspective.EventPalettes.Add(palette);
                        perspectiveDefinitionChanged = true;
                    }
                }

                var deletedPalettes = e.Deleted
                                       .Where(m => m.InfoType == InfoTypes.EventPaletteInfo)
                                       .Cast<EventPalette>()
                                       .ToArray();
                foreach(var palette in deletedPalettes)
                {
                    var paletteRef = _perspective.EventPalettes.FirstOrDefault(ev => ev.EventPaletteId == palette.EventPaletteId);
                    // The flag is set only when Remove reports that something was removed. An id
                    // with no match leaves the list and the flag unchanged.
                    if(_perspective.EventPalettes.Remove(paletteRef))
                    {
                        perspectiveDefinitionChanged = true;
                    }

                }

                var modifiedPalettes = e.Modified
                                       .Where(m => m.InfoType == InfoTypes.EventPaletteInfo)
                                       .Cast<EventPalette>()
                                       .ToArray();
                // A modified palette replaces its old entry by remove-then-append, so it moves to
                // the end. [P1, P2, P3] with P1 modified becomes [P2, P3, P1'].
                foreach(var palette in modifiedPalettes)
                {
                    var paletteRef = _perspective.EventPalettes.FirstOrDefault(ev => ev.EventPaletteId == palette.EventPaletteId);

                    if(paletteRef != null)
                    {
                        _perspective.EventPalettes.Remove(paletteRef);
                        _perspective.EventPalettes.Add(palette);
                        perspectiveDefinitionChanged = true;
                    }

                }

                if(perspectiveDefinitionChanged)
                {
                    // A single AvailableEventPalettes event covers every palette added, removed or
                    // replaced in this pass.
                    _NotifyPerspectiveUpdated(PerspectiveChangedProperties.AvailableEventPalettes);
                }

                var modifiedLayouts = e.Modified
                                       .Where(l => l.InfoType == InfoTypes.LayoutInfo).Cast<Layout>().ToArray();
                // Any modified layout raises the Layout event, whether or not this perspective
                // uses it.
                if(modifiedLayouts != null && modifiedLayouts.Count() > 0)
                {
                    _NotifyPerspectiveUpdated(PerspectiveChangedProperties.Layout);
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged and not rethrown. Changes already applied earlier in the
                // handler stay in place.
                _logger.Error("_ConfigCacheStatusChanged event handler error.", ex);
            }
        }

        /// <summary>
        /// Re-announces the current state without changing it, for example after a caller sent its
        /// setters sendChangedEvent false.
        /// </summary>
        public void ApplyPerspective(PerspectiveChangedProperties hint = PerspectiveChangedProperties.All, MontageChanges changes = null)
        {
            // Special traces are recorded only when the hint is exactly one of the two montage
            // flags, not a combination.
            if(hint == PerspectiveChangedProperties.Montage || hint == PerspectiveChangedProperties.AcquireMontage)
            {
                var montage = hint == PerspectiveChangedProperties.Montage
                    ? Perspective.Montage
                    : Perspective.AcquireMontage;
                _StoreSpecialMontageTraceChanges(montage);
            }

            // When the review and acquire montages share a MontageId, a change to either is
            // announced as both. A hint of Montage with both ids equal becomes Montage |
            // AcquireMontage.
            if(hint.HasFlag(PerspectiveChangedProperties.Montage) || hint.HasFlag(PerspectiveChangedProperties.AcquireMontage))
            {
                if(Perspective.AcquireMontage != null)
                {
                    if(Perspective.Montage.MontageId == Perspective.AcquireMontage.MontageId)
                    {
                        hint |= PerspectiveChangedProperties.Montage;
                        hint |= PerspectiveChangedProperties.AcquireMontage;
                    }
                }
            }

            _NotifyPerspectiveUpdated(hint, changes);
        }

        
        /// <summary>
        /// For each special trace that differs from the same-named trace in the cache's editable
        /// montage, a clone is stored, replacing any earlier entry with the same Name, ActiveName
        /// and ReferenceName. A non-special trace clears the Special flag on its stored
        /// counterpart. The method returns without storing anything when the montage, the proxy,
        /// the editable list or the cached montage is missing.
        /// </summary>
        private void _StoreSpecialMontageTraceChanges(Montage perspectiveMontage)
        {
            if(perspectiveMontage == null) return;
            if(CacheProxy == null) return;
            if(CacheProxy.MontagesEditable == null) return;

            var cacheMontage = CacheProxy.MontagesEditable.FirstOrDefault(x => x.MontageId == perspectiveMontage.MontageId);
            if(cacheMontage == null) return;
            
            foreach(var trace in perspectiveMontage.Traces)
            {
                if(trace.Special)
                {
                    var cacheTrace = cacheMontage.Traces.FirstOrDefault(x => x.Name == trace.Name
                                                                             && x.ActiveName == trace.ActiveName
                                                                             && x.ReferenceName == trace.ReferenceName);

                    if(!trace.CompareSpecialSettings(cacheTrace))
                    {
                        var oldTrace = _storedspecialTraces.FirstOrDefault(x => x.Name == trace.Name
                                                                           && x.ActiveName == trace.ActiveName
                                                                           && x.ReferenceName == trace.ReferenceName);

                        if(oldTrace != null)
                        {
                            _storedspecialTraces.Remove(oldTrace);
                        }

                        _storedspecialTraces.Add(trace.Clone());
                    }
                }
                else
                {
                    var specialTrace = _storedspecialTraces.FirstOrDefault(x => x.Name == trace.Name
                                                                       && x.ActiveName == trace.ActiveName
                                                                       && x.ReferenceName == trace.ReferenceName);

                    if(specialTrace != null)
                    {
                        specialTrace.Special = false;
                    }
                }

            }
        }

        #region Driven Set Methods
        /// <summary>
        /// Sets the overview setup
        /// </summary>
        /// <param name="setup">The setup to set to the currently applied perspective</param>
        /// <param name="sendChangedEvent">Send out new Perspective Changed event after method is executed. Set to false and handle the event in client code if your method ends with more update events.</param>
        public void SetOverviewSetup(OverviewSetup setup, bool sendChangedEvent = true)
        {
            // The helper also writes the setup into the cache proxy before the event is raised.
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before setting overview setup");
                }

                _SetOverviewSetup(setup);
            }
            if(sendChangedEvent)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.OverviewSetup);
            }
        }

        /// <summary>
        /// Sets the layout
        /// </summary>
        /// <param name="layout">The layout to set to the currently applied perspective</param>
        /// <param name="sendChangedEvent">Send out new Perspective Changed event after method is executed. Set to false and handle the event in client code if your method ends with more update events.</param>
        public void SetLayout(Layout layout, bool sendChangedEvent = true)
        {
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply perspective before setting layout");
                }

                _SetLayout(layout);
            }
            if(sendChangedEvent)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.Layout);
            }
        }

        /// <summary>
        /// Raises the same Layout flag as SetLayout, so subscribers cannot tell which layout slot
        /// changed.
        /// </summary>
        public void SetSecondLayout(Layout layout, bool sendChangedEvent = true)
        {
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply perspective before setting layout");
                }

                _SetSecondLayout(layout);
            }
            if(sendChangedEvent)
            {
                _NotifyPerspectiveUpdated(PerspectiveChangedProperties.Layout);
            }
        }
        #endregion Driven Set Methods

        private static void _HandleException(Exception ex)
        {
            // Hands the exception to the IErrorHandler service from the current service container
            // by assigning its Error property. The service must be registered.
            var eh = ServiceContainer.Current.GetService<IErrorHandler>();
            eh.Error = ex;
        }

        #endregion Private Methods

        /// <summary>
        /// To be called from the Options page
        /// </summary>
        internal void SavePerspective()
        {
            // Unlike SaveCurrentPerspective, _donotApply stays false here, so a status change
            // raised while saving is processed by the handler.
            _cacheProxy.Save(false);
        }

        /// <summary>
        /// To be called from the Acquire screen when applying an overview in the options page
        /// </summary>
        internal void SaveCurrentPerspective()
        {
            // Overview setup and layout are mirrored into the cache only when an overview setup
            // exists.
            if(Perspective.OverviewSetup != null)
            {
                _SetOverSetupIntoCache();
                _SetLayoutIntoCache();
            }

            try
            {
                // The try/finally resets the flag even when Save throws, so later cache changes
                // are handled again.
                _donotApply = true; //if this is not done the wrong traces will be shown
                _cacheProxy.Save(false);
            }
            finally
            {
                _donotApply = false;
            }

        }

        /// <summary>
        /// The setup is added when its id is new to the cache. Otherwise a clone replaces the
        /// cached one only if the two are not Equal.
        /// </summary>
        private void _SetOverSetupIntoCache()
        {
            if(Perspective.OverviewSetup == null) return;
            
            var oldOverSetup = _cacheProxy.OverViewSetupsEditable.FirstOrDefault(x => x.OverviewSetupId == Perspective.OverviewSetup.OverviewSetupId);

            if(oldOverSetup == null)
            {
                _cacheProxy.OverViewSetupsEditable.Add(Perspective.OverviewSetup);
            }
            else if(!oldOverSetup.Equals(Perspective.OverviewSetup))
            {
                _cacheProxy.Update(Perspective.OverviewSetup.Clone(), true);
            }

            // Overview montages missing from the cache are added. Montages already present are
            // updated with a clone when not Equal.
            foreach(var montage in Perspective.OverviewSetup.Overviews.Select(o => o.Montage))
            {
                if(montage != null)
                {
                    if(_cacheProxy.MontagesEditable.FirstOrDefault(x => x.MontageId == montage.MontageId) == null)
                    {
                        _cacheProxy.MontagesEditable.Add(montage);
                    }


                    var oldMontage =  _cacheProxy.MontagesEditable.FirstOrDefault(x => x.MontageId == montage.MontageId);
                    if(oldMontage != null && !oldMontage.Equals(montage))
                    {
                        _cacheProxy.Update(montage.Clone(), true);
                    }
                }
            }
            
            // The active perspective's id must exist in PerspectivesEditable, because the result
            // is dereferenced. That entry gets a clone of the setup and its id only when it
            // differs.
            var perspective = _cacheProxy.PerspectivesEditable.FirstOrDefault(x => x.PerspectiveId == Perspective.PerspectiveId);

            if(!Perspective.OverviewSetup.Equals(perspective.OverviewSetup))
            {
                perspective.OverviewSetup = Perspective.OverviewSetup.Clone();
                perspective.OverviewSetupId = Perspective.OverviewSetup.OverviewSetupId;
            }

        }

        /// <summary>
        /// Same add-or-update pattern as the overview setup. The cached perspective entry must
        /// exist, and it receives a clone of the layout and the layout id when they differ.
        /// </summary>
        private void _SetLayoutIntoCache()
        {
            if(Perspective.Layout == null) return;
            var oldLayout = _cacheProxy.LayoutsEditable.FirstOrDefault(l => l.LayoutId == Perspective.Layout.LayoutId);

            if(oldLayout == null)
            {
                _cacheProxy.LayoutsEditable.Add(Perspective.Layout);
            }
            else if(!oldLayout.Equals(Perspective.Layout))
            {
                _cacheProxy.Update(Perspective.Layout.Clone(), true);
            }

            var perspective = _cacheProxy.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == Perspective.PerspectiveId);

            if(!Perspective.Layout.Equals(perspective.Layout))
            {
                perspective.Layout = Perspective.Layout.Clone();
                perspective.LayoutId = Perspective.Layout.LayoutId;
            }
        }

        /// <summary>
        /// Same pattern as _SetLayoutIntoCache, applied to the second layout and its
        /// SecondLayoutId.
        /// </summary>
        private void _SetSecondLayoutIntoCache()
        {
            if(Perspective.SecondLayout == null) return;
            var oldLayout = _cacheProxy.LayoutsEditable.FirstOrDefault(l => l.LayoutId == Perspective.SecondLayout.LayoutId);

            if(oldLayout == null)
            {
                _cacheProxy.LayoutsEditable.Add(Perspective.SecondLayout);
            }
            else if(!oldLayout.Equals(Perspective.SecondLayout))
            {
                _cacheProxy.Update(Perspective.SecondLayout.Clone(), true);
            }

            var perspective = _cacheProxy.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == Perspective.PerspectiveId);

            if(!Perspective.SecondLayout.Equals(perspective.SecondLayout))
            {
                perspective.SecondLayout = Perspective.SecondLayout.Clone();
                perspective.SecondLayoutId = Perspective.SecondLayout.LayoutId;
            }
        }

        public IEnumerable<PanelItem> GetPanelItems()
        {
            lock(_perspectiveLock)
            {
                if(_perspective == null)
                {
                    throw new InvalidOperationException("must apply a perspective before getting panel item");
                }

                // A null panel item list is returned as an empty array, so callers can enumerate
                // the result without a null check.
                return _perspective.PanelItems ?? new PanelItem[0];
            }
        }

    }
}
