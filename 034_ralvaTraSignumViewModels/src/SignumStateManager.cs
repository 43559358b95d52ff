/*
 * Abstract view-model base that holds the state of one open exam for acquisition and review. It
 * connects to a reader service, opens and closes the exam, and pulls segments, channel count,
 * impedance and event types from that reader. It also keeps event markers in step with the reader
 * and routes errors to a shared handler. The usual order is ConnectToReaderService, which sets
 * _Reader, then Open, which delegates to _Open, then _PostExamOpened and _PostLoaded. While the
 * exam is open, a one-shot timer can drive dead-view refreshes, and Close tears everything down in
 * reverse. Shared state is guarded by two ReaderWriterLockSlim instances: one for the Segments
 * reference and one for event-marker updates.
 */
using Task = System.Threading.Tasks.Task;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ralvaTra.Localization;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
 
using MessageBoxResult = Toolbox.Utils.Interfaces.MessageBoxResult;
using Toolbox.Utils;
using Toolbox.Utils.Compression;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using Toolbox.Utils.ExtensionMethods;
using System.Timers;
using System.ServiceModel;
using ralvaTra.Signum.Data.OverviewSetupsTransfer;
using Newtonsoft.Json;


namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// State Manager for Acquire and Recorder
    /// </summary>
    public abstract partial class SignumStateManager : NotifyPropertyChanged,
                                               IErrorHandler
    {
        /// <summary>
        /// log4net logger used by this class and its subclasses. Most catch blocks in this file log
        /// here and then either swallow the exception or hand it to Error.
        /// </summary>
        protected log4net.ILog nk = log4net.LogManager.GetLogger(typeof(SignumStateManager));

        /// <summary>
        /// License client
        /// </summary>
        public abstract LicenseClient LicenseClient { get; }

        #region private fields

        private ScaleIndicatorProperties _scaleIndicatorProperties;
        private IDisplayBase _displayService;
        protected CompressionLogics _compression;
        private static System.Configuration.Configuration _userConfig;
        private SignumView _currentView;
        protected PerspectiveSelector _perspectiveSelector;
        private bool _isOpen;
        private ConfigCacheProxy _configCache;
        private Segments _segments;
        /// <summary>
        /// The lock covers only reading and swapping the _segments reference, not changes made
        /// inside the Segments object. For this reason _RefreshSegments edits a clone and assigns
        /// it back instead of changing the live instance.
        /// </summary>
        private ReaderWriterLockSlim _segmentsLock = new ReaderWriterLockSlim();
        private EventCollection _eventCollection;
        /// <summary>
        /// Backing multicast delegate for the ExamOpened event. The custom add accessor reorders it
        /// on every subscription, and _ClearEvents and Dispose set it to null directly.
        /// </summary>
        private Action _ExamOpenedListeners;
        private IErrorHandler _errorHandler;
        /// <summary>
        /// Every constructor passes this same factor when it creates _compression, so all
        /// decompression in this class uses one setting.
        /// </summary>
        private const int _defaultDecompressExpansionFactor = 10;
        /// <summary>
        /// Write lock is taken by both _UpdateEvents overloads, read lock by _RefreshEvents.
        /// UpdateEvent calls _OnUpdateEvents without taking this lock.
        /// </summary>
        private ReaderWriterLockSlim _eventsLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Holds the last error only when this instance is itself the resolved IErrorHandler;
        /// otherwise errors are forwarded and this field is not written.
        /// </summary>
        private Exception _exception;
        private List<IReviewDataSupplier> _dataSuppliers;
        private Patient.Extensions.NotchFrequency _selectedNotchFrequency;
        protected bool _closing;
        protected bool _isReconnecting;
        protected System.Timers.Timer _InfoUpdateTimer;
        /// <summary>
        /// Volatile because _UpdateDeadView runs on System.Timers thread-pool threads, so a write
        /// on one thread must be visible on the next.
        /// </summary>
        private volatile bool _isUpdatingDeadview;
        private Patient.Data.Exam _exam;
        private Patient.Data.Patient _patient;
        protected Guid _currentExamId;
        protected VideoSyncInfo _videoSyncInfo;
        private ReaderViewModels _viewModels;
        private ContinuousImpedanceCollection _impedanceCollection;
        /// <summary>
        /// Starts as an empty array rather than null, so readers can enumerate it before anything
        /// has been selected.
        /// </summary>
        private Guid[] _selectedTraceIds = new Guid[0];

        #endregion

        public ZoomProperties ZoomScale { get; set; }

        #region constructors
        /// <summary>
        /// Full constructor. It loads the scale indicator settings and wires up player seeks,
        /// perspective changes, login changes and the events collection, then creates the
        /// abort-catchup command. The virtual _GetPerspectiveTypesForPerspectiveSelector runs here,
        /// during base construction, so an override runs before the derived constructor body has
        /// set any fields.
        /// </summary>
        protected SignumStateManager(IPatientData patientData, PatientStateManager proxy, Guid instanceId, PerspectiveSelector perspectiveselector = null)
        {
            ScaleIndicatorProperties = new ScaleIndicatorProperties();
            ScaleIndicatorProperties.Load();
            Segments = new Segments();
            PlayerManager = new PlayerManager(this);
            PlayerManager.SeekToPosition += PlayerManager_SeekToPosition;
            // A caller-supplied selector is used as is; only when it is null is a new one built
            // for the perspective type this class reports.
            _perspectiveSelector = perspectiveselector ?? new PerspectiveSelector(_GetPerspectiveTypesForPerspectiveSelector());
            PerspectiveChanged += _PerspectiveChanged;
            _dataSuppliers = new List<IReviewDataSupplier>();
            _compression = new CompressionLogics(_defaultDecompressExpansionFactor);
            _PatientData = patientData;
            _Proxy = proxy;
            // This path requires a non-null proxy with a LoginViewModel. The subscription is
            // removed again in Dispose.
            _Proxy.LoginViewModel.PropertyChanged += _PatientStateLoginViewModelPropertyChanged;
            IsOpen = false;
            Events = new EventCollection(true);
            // Every added or removed marker passes through _EventsCollectionChanged, which pushes
            // the change to the reader. _ClearEvents detaches this handler.
            Events.CollectionChanged += _EventsCollectionChanged;
            EventsFilter = new EventFilterViewModel(this);
            InstanceId = instanceId;
            ZoomScale = new ZoomProperties(this);
            ImpedanceCollection = new ContinuousImpedanceCollection();

            // The command is enabled only while the user is logged in, through _CanAbortCatchup.
            AbortCatchup = new Command(_CanAbortCatchup, _ExecuteAbortCatchup);
        }


        /// <summary>
        /// Minimal constructor: only the proxy and the compressor are set. Segments, Events,
        /// PlayerManager, the perspective selector and the data-supplier list stay null until a
        /// derived class assigns them.
        /// </summary>
        protected SignumStateManager(PatientStateManager proxy = null)
        {
            _Proxy = proxy;
            _compression = new CompressionLogics(_defaultDecompressExpansionFactor);
        }

        /// <summary>
        /// Like the full constructor but without the player, zoom, scale indicator, impedance
        /// collection, instance id, login subscription or abort command. Events is created with the
        /// parameterless EventCollection constructor.
        /// </summary>
        protected SignumStateManager(IPatientData patientData, PatientStateManager proxy = null, PerspectiveSelector perspectiveselector = null)
        {
            _perspectiveSelector = perspectiveselector ?? new PerspectiveSelector(_GetPerspectiveTypesForPerspectiveSelector());
            PerspectiveChanged += _PerspectiveChanged;
            _dataSuppliers = new List<IReviewDataSupplier>();
            _compression = new CompressionLogics(_defaultDecompressExpansionFactor);
            _PatientData = patientData;
            _Proxy = proxy;
            IsOpen = false;
            Events = new EventCollection();
            Events.CollectionChanged += _EventsCollectionChanged;
            EventsFilter = new EventFilterViewModel(this);
        }

        #endregion

        #region disposable

        /// <summary>
        /// Teardown order matters. _ClearEvents runs first, detaching the collection handler and
        /// dropping all subscribers, so nothing below raises events into listeners. Owned helpers
        /// are disposed next, then the references are nulled, ReviewDisplay is disposed before
        /// base.Dispose, and ZoomScale after it.
        /// </summary>
        public override void Dispose()
        {
            _ClearEvents();

            if (PagerManager != null)
            {
                // PagerManager is the same object as PlayerManager, so this removes the seek
                // subscription made in the full constructor.
                PagerManager.SeekToPosition -= PlayerManager_SeekToPosition;
            }

            if (ConfigCache != null)
            {
                ConfigCache.Dispose();
            }

            if (PlayerManager != null)
            {
                PlayerManager.Dispose();
            }

            if (EventsFilter != null)
            {
                EventsFilter.Dispose();
            }

            // Goes through the PerspectiveChanged accessor, which removes the handler from
            // PerspectiveSelector.PerspectiveUpdated.
            PerspectiveChanged -= _PerspectiveChanged;
            // The constructor with an optional proxy can leave _Proxy null.
            if (_Proxy != null && _Proxy.LoginViewModel != null)
            {
                _Proxy.LoginViewModel.PropertyChanged -= _PatientStateLoginViewModelPropertyChanged;
            }
            // Assigning null through the ConfigCache setter also sets the perspective selector's
            // CacheProxy to null.
            ConfigCache = null;
            Events = null;
            PlayerManager = null;
            _PatientData = null;
            _Proxy = null;

            if (ReviewDisplay != null)
            {
                ReviewDisplay.Dispose();
                ReviewDisplay = null;
            }

            base.Dispose();

            if (ZoomScale != null)
            {
                ZoomScale.Dispose();
                ZoomScale = null;
            }

            // Cleared again after base.Dispose, so subscriptions added during teardown are dropped
            // as well.
            _ExamOpenedListeners = null;
            ConfigLoaded = null;
        }

        #endregion

        #region reader

        /// <summary>
        /// Raw reader channel created by _ConnectToReaderService and closed, aborted and nulled by
        /// _TryCloseReader.
        /// </summary>
        protected IReader _Reader { get; set; }
        protected Guid _AccessCode { get; set; }
        protected string _ReaderServerAddress { get; set; }
        /// <summary>
        /// Wrapper around _Reader built by _CreateReadServiceProxy. Close disposes it before the
        /// raw channel is closed.
        /// </summary>
        public ReadServiceProxy Reader { get; protected set; }


        /// <summary>
        /// Opens the roaming-and-local user configuration once per process under _lockConfig and
        /// returns the cached object afterwards. Because the field is static, every instance shares
        /// it.
        /// </summary>
        public static System.Configuration.Configuration CurrentUserConfig
        {
            get
            {
                lock (_lockConfig)
                {
                    if (_userConfig == null)
                    {
                        // Open App.Config of executable
                        _userConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                    }
                }
                
                return _userConfig;
            }
        }

        #endregion

        #region view

        /// <summary>
        /// Links the current tab to a view e.g. because a overview was opened.
        /// </summary>
        public SignumView CurrentView
        {
            get
            {
                return _currentView;
            }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            // _ExamOpened sets it to Review before notifying listeners.
            set
            {
                _currentView = value;
                _SendPropertyChanged("CurrentView");
            }
        }

        public Guid InstanceId { get; private set; }

        #endregion

        #region perspective

        public PerspectiveSelector PerspectiveSelector { get { return _perspectiveSelector; } }

        /// <summary>
        /// Forwards subscriptions straight to PerspectiveSelector.PerspectiveUpdated, so the
        /// selector must exist when a handler is added or removed.
        /// </summary>
        public event EventHandler<PerspectiveUpdatedEventArgs> PerspectiveChanged
        {
            add { PerspectiveSelector.PerspectiveUpdated += value; }
            remove { PerspectiveSelector.PerspectiveUpdated -= value; }
        }

        public Perspective Perspective
        {
            // Reads through to the selector, so it reflects whatever the selector last applied.
            get { return _perspectiveSelector.Perspective; }
        }

        /// <summary>
        /// Applies the perspective (replaces current one or selects a matching one). Optionally applies a notch filter frequency.
        /// </summary>
        /// <param name="perspective">The perspective.</param>
        public void ApplyPerspective(Perspective perspective)
        {
            // A null perspective is ignored: no perspective is applied and the notch filter is
            // left alone.
            if (perspective == null)
            {
                return;
            }

            PerspectiveSelector.ApplyPerspective(perspective);

            // The notch flag comes from AcquireAllChannelControl in acquire mode and from
            // AllChannelControl otherwise. It stays false when that control is missing.
            bool notch = false;
            if (_Proxy.IsAcquire)
            {
                if (perspective.AcquireAllChannelControl != null)
                    notch = perspective.AcquireAllChannelControl.Notch;
            }
            else
            {
                if (perspective.AllChannelControl != null)
                    notch = perspective.AllChannelControl.Notch;
            }

            // Example: with IsAcquire true and AcquireAllChannelControl.Notch true, this calls
            // SetNotchFilter(SelectedNotchFilterFrequency, true, true).
            PerspectiveSelector.SetNotchFilter(SelectedNotchFilterFrequency, _Proxy.IsAcquire, notch);
        }

        public void ApplyPerspective(PerspectiveChangedProperties hint = PerspectiveChangedProperties.All)
        {
            // Re-applies the current perspective for the given hint without montage changes. The
            // cast on null selects the overload that takes MontageChanges.
            PerspectiveSelector.ApplyPerspective(hint, (MontageChanges)null);
        }

        #endregion

        #region patient, proxy

        protected IPatientData _PatientData { get; private set; }
        protected PatientStateManager _Proxy { get; private set; }
        /// <summary>
        /// Lets a derived class replace the proxy after construction. The login PropertyChanged
        /// subscription made in the full constructor stays on the old proxy's LoginViewModel.
        /// </summary>
        protected void _SetPatientStateManagerProxy(PatientStateManager proxy)
        {
            _Proxy = proxy;
        }

        #endregion

        #region player

        public PlayerManager PlayerManager { get; private set; }
        /// <summary>
        /// Exposes the same PlayerManager instance through the IPagerManager interface.
        /// </summary>
        public IPagerManager PagerManager { get { return PlayerManager; } }

        #endregion

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                _isOpen = value;
                _SendPropertyChanged("IsOpen");
            }
        }

        /// <summary>
        /// Second gate for _UpdateDeadView: both IsOpen and this flag must be true before the
        /// reader is polled.
        /// </summary>
        protected bool UpdateDeadview { get; set; }

        public ConfigCacheProxy ConfigCache
        {
            get { return _configCache; }
            // Each assignment is also pushed into the perspective selector, so perspective lookups
            // use the same cache, including null during Dispose.
            set
            {
                _configCache = value;

                // make sure the perspective selector is initialized (make it use local cache)
                if (PerspectiveSelector != null)
                {
                    PerspectiveSelector.CacheProxy = _configCache;
                }
            }
        }

        #region data
        public Segments Segments
        {
            get
            {
                // Read lock only protects fetching the reference; callers then use the returned
                // Segments object without holding the lock.
                _segmentsLock.EnterReadLock();
                try
                {
                    return _segments;
                }
                finally
                {
                    _segmentsLock.ExitReadLock();
                }
            }
            protected set
            {
                _segmentsLock.EnterWriteLock();
                try
                {
                    _segments = value;
                }
                finally
                {
                    _segmentsLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Set by RefreshExamData2 from the reader's ChannelCount info.
        /// </summary>
        public int ChannelCount { get; protected set; }

        public EventCollection Events
        {
            get
            {
                return _eventCollection;
            }
            protected set
            {
                _eventCollection = value;
            }
        }
        #endregion

        #region filter 

        public EventFilterViewModel EventsFilter { get; private set; }

        #endregion

        #region interfaces 

        public IReviewDisplay ReviewDisplay { get; private set; }
        /// <summary>
        /// Overloads are told apart by parameter type; review and live displays are stored
        /// separately and either may stay null.
        /// </summary>
        public virtual void SetInterfaces(IReviewDisplay reviewDisplay)
        {
            ReviewDisplay = reviewDisplay;
        }

        public ILiveDisplay LiveDisplay { get; private set; }
        public virtual void SetInterfaces(ILiveDisplay liveDisplay)
        {
            LiveDisplay = liveDisplay;
        }

        #endregion

        #region events

        public event Action ConfigLoaded;
        /// <summary>
        /// Raised by _PostLoaded right after the user configuration has been loaded.
        /// </summary>
        protected void _ConfigLoaded()
        {
            if (ConfigLoaded != null)
            {
                ConfigLoaded();
            }
        }

        public event Action ExamOpened
        {
            // Every add rebuilds the invocation list so that handlers whose target is a
            // DisplayViewModelBase run first, each group keeping its own order. Example: A
            // (other), B (display), C (other), D (display) become B, D, A, C.
            add
            {
                _ExamOpenedListeners += value;

                List<Delegate> items = new List<Delegate>(_ExamOpenedListeners.GetInvocationList());
                List<Delegate> reviewItems = new List<Delegate>();

                // Review first
                for (int i = 0; i < items.Count; i++)
                {
                    // Static handlers have a null Target and therefore fall into the non-display
                    // group.
                    if (items[i].Target is DisplayViewModelBase)
                    {
                        reviewItems.Add(items[i]);
                        // Remove shifts the following items left, so i is decremented to look at
                        // the new item at this index.
                        items.Remove(items[i]);
                        i--;
                    }
                }

                items.InsertRange(0, reviewItems);

                _ExamOpenedListeners = (Action)(Delegate.Combine(items.ToArray()));
            }

            // Removal does not reorder; the remaining list keeps the order built by the last add.
            remove
            {
                _ExamOpenedListeners -= value;
            }
        }

        public event Action ExamClosing;
        public event Action ExamClosed;

        /// <summary>
        /// Update (new or changed) event immediatly.
        /// </summary>
        /// <param name="marker"></param>
        public void UpdateEvent(EventMarker marker, bool delete = false)
        {
            EventMarker[] markers = new EventMarker[] { marker };
            _OnUpdateEvents(markers, delete);
        }

        protected void _UpdateEvents(EventMarker[] eventMarkers, bool delete)
        {
            _eventsLock.EnterWriteLock();
            try
            {
                _OnUpdateEvents(eventMarkers, delete);
            }
            finally
            {
                _eventsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Adds are sent before deletes under one write lock. A null sequence is skipped, but an
        /// empty non-null sequence still causes a call with an empty array.
        /// </summary>
        protected void _UpdateEvents(IEnumerable<EventMarker> eventsToAdd, IEnumerable<EventMarker> eventsToDelete)
        {
            _eventsLock.EnterWriteLock();
            try
            {
                if (eventsToAdd != null)
                {
                    _OnUpdateEvents(eventsToAdd.ToArray(), false);
                }

                if (eventsToDelete != null)
                {
                    _OnUpdateEvents(eventsToDelete.ToArray(), true);
                }
            }
            finally
            {
                _eventsLock.ExitWriteLock();
            }
        }

        protected abstract void _OnUpdateEvents(EventMarker[] eventMarkers, bool delete);

        /// <summary>
        /// The read lock is held only while _OnRefreshEvents runs and returns its Task, not while
        /// that Task completes.
        /// </summary>
        protected Task _RefreshEvents()
        {
            _eventsLock.EnterReadLock();
            try
            {
                return _OnRefreshEvents();
            }
            finally
            {
                _eventsLock.ExitReadLock();
            }
        }

        protected abstract Task _OnRefreshEvents();

        /// <summary>
        /// Listeners run in the order set by the ExamOpened add accessor. If one throws, the
        /// multicast invocation stops there, later listeners are skipped, and the exception goes to
        /// Error.
        /// </summary>
        protected void _ExamOpened()
        {
            try
            {
                CurrentView = SignumView.Review; 

                if (_ExamOpenedListeners != null)
                {
                    _ExamOpenedListeners();
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }

        /// <summary>
        /// IsOpen is set to false before ExamClosed is raised, so handlers already see the closed
        /// state. Events and Segments are cleared afterwards, so those handlers can still read the
        /// closing exam's data.
        /// </summary>
        protected virtual void _ExamClosed()
        {
            IsOpen = false;

            if (ExamClosed != null)
            {
                ExamClosed();
            }

            if (Events != null)
            {
                Events.Clear();
            }

            if (Segments != null)
            {
                Segments.Clear();
            }
        }

        /// <summary>
        /// Send closing event before remoting interfaces are dead (reader, config cache) but after
        /// perspective selector is cleared, so it will not fire before
        /// </summary>
        protected void _ExamClosing()
        {
            // Listeners are notified before the data suppliers are closed.
            if (ExamClosing != null)
            {
                ExamClosing();
            }

            if (_dataSuppliers != null)
            {
                // A supplier that throws on Close is logged and does not stop the rest from
                // closing.
                foreach (var supplier in _dataSuppliers)
                {
                    try
                    {
                        supplier.Close();
                    }
                    catch (Exception ex)
                    {
                        nk.Error(ex);
                    }
                }
                // The list is emptied, so suppliers must register again for the next exam.
                _dataSuppliers.Clear();
            }
        }

        #endregion

        #region IErrorHandler

        public event EventHandler<ErrorHandlerEventArgs> ExceptionCaught;

        private IErrorHandler _ErrorHandler
        {
            get
            {
                // The handler is resolved lazily from the service container and cached once
                // non-null; while the container returns null, the lookup is repeated on each
                // access.
                if (_errorHandler == null)
                {
                    _errorHandler = ServiceContainer.Current.GetService<IErrorHandler>();
                }

                return _errorHandler;
            }
        }

        #endregion

        /// <summary>
        /// Called from the constructors to choose which perspective types the selector offers. The
        /// base returns the review types.
        /// </summary>
        protected virtual Guid _GetPerspectiveTypesForPerspectiveSelector()
        {
            return PerspectiveTypes.Review;
        }

        #region event handler

        private void _PatientStateLoginViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the login state change so bindings to this object's IsLoggedIn refresh.
            if (e.PropertyName == "IsLoggedIn")
            {
                _SendPropertyChanged("IsLoggedIn");
            }
        }

        private void _PerspectiveChanged(object sender, PerspectiveUpdatedEventArgs perspectiveUpdatedEventArgs)
        {
            // The derived hook runs before the Perspective property change is announced, so a
            // subclass can update its state first.
            _OnPerspectiveChanged(perspectiveUpdatedEventArgs);
            _SendPropertyChanged("Perspective");
        }

        protected virtual void _OnPerspectiveChanged(PerspectiveUpdatedEventArgs e)
        {

        }

        /// <summary>
        /// When a page is sought in as-recorded mode, the recorded montage and all-channel settings
        /// at the page start are loaded. This happens if the as-recorded view is unmodified, or if
        /// the current montage has no traces.
        /// </summary>
        private void PlayerManager_SeekToPosition(object sender, PagerEventArgs e)
        {
            if (ReviewDisplay == null || ReviewDisplay.InfoManager == null)
            {
                // Returns early when there is no review display or info manager.
                nk.Debug("No ReviewDisplay in SignumStateManager, possibly in Web application");
                return;
            }
            if ((ReviewDisplay.InfoManager.InAsRecorded && !ReviewDisplay.InfoManager.IsAsRecordedModified) || (ReviewDisplay.InfoManager.InAsRecorded && Perspective.Montage != null && Perspective.Montage.Traces != null && Perspective.Montage.Traces.Count == 0))
            {
                PerspectiveSelector.SetMontage(ReviewDisplay.InfoManager.GetInfo(InfoTypes.MontageInfo, e.PageStart) as Montage, false);
                PerspectiveSelector.SetACC(ReviewDisplay.InfoManager.GetInfo(InfoTypes.AllChannelInfo, e.PageStart) as AllChannelControl, false);
            }
        }

        private void _EventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // On Reset no item lists are provided, so every current marker is re-subscribed.
            // Removing the handler before adding it keeps a marker from ending up with two
            // subscriptions. Nothing is sent to the reader for a Reset.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                lock (Events)
                {
                    foreach (var eventMarker in Events)
                    {
                        if (eventMarker != null)
                        {
                            eventMarker.PropertyChanged -= _EventsPropertyChanged;
                            eventMarker.PropertyChanged += _EventsPropertyChanged;
                        }
                    }
                }

                return;
            }

            try
            {
                List<EventMarker> newEventMarkers = new List<EventMarker>();
                List<EventMarker> oldEventMarkers = new List<EventMarker>();

                if (e.NewItems != null)
                {
                    // Cast throws if an added item is not an EventMarker; the catch below routes
                    // that to Error.
                    newEventMarkers.AddRange(e.NewItems.Cast<EventMarker>());
                    // Event types and CreatedBy are set before the PropertyChanged subscription,
                    // so these assignments do not trigger _EventsPropertyChanged.
                    _PopulateEventTypes(newEventMarkers.ToArray());

                    foreach (var eventMarker in newEventMarkers)
                    {
                        if (_Proxy != null && _Proxy.LoginViewModel != null && _Proxy.LoginViewModel.LoggedInUser != null)
                        {
                            // Each added marker is stamped with the logged-in user's name,
                            // replacing any value it had. Without a logged-in user the field is
                            // left unchanged.
                            eventMarker.CreatedBy = _Proxy.LoginViewModel.LoggedInUser.Name;
                        }

                        eventMarker.PropertyChanged -= _EventsPropertyChanged;
                        eventMarker.PropertyChanged += _EventsPropertyChanged;
                    }
                }

                if (e.OldItems != null)
                {
                    foreach (EventMarker item in e.OldItems)
                    {
                        oldEventMarkers.Add(item);

                        // Removed markers are detached so their later edits are not sent to the
                        // reader.
                        item.PropertyChanged -= _EventsPropertyChanged;
                    }
                }

                if (newEventMarkers.Count > 0 || oldEventMarkers.Count > 0)
                {
                    // Fire-and-forget: the handler returns before the reader has been updated.
                    _UpdateEventsAsync(newEventMarkers, oldEventMarkers);
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }

        /// <summary>
        /// async void: the update runs on a thread-pool task under a wait cursor. Exceptions are
        /// logged but not routed to Error, and callers cannot await completion.
        /// </summary>
        private async void _UpdateEventsAsync(IEnumerable<EventMarker> addMarkers, IEnumerable<EventMarker> deleteMarkers)
        {
            await Task.Factory.StartNew(() =>
            {
                try { using (new WaitCursor(true)) { _UpdateEvents(addMarkers, deleteMarkers); } }
                catch (Exception exc) { nk.Error(exc); }
            });
        }

        private void _EventsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to EventType, Description, MarkerInfo and IsOnScreen are not sent. Any other
            // property change re-sends the whole marker as an add, for example
            // _UpdateEventsAsync([marker], null) followed by _OnUpdateEvents([marker], false).
            if (e.PropertyName == "EventType")
                return;

            if (e.PropertyName == "Description" ||
                e.PropertyName == "MarkerInfo" ||
                e.PropertyName == "IsOnScreen")
                return;

            if (e.PropertyName == "IsOnScreen")
                return;

            try
            {
                // If the sender is not an EventMarker, the array holds a single null entry.
                _UpdateEventsAsync(new EventMarker[] { sender as EventMarker }, null);

            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }


        #endregion

        #region Error handling

        public virtual Exception Error
        {
            get
            {
                // Reads from the resolved handler, which may be this instance through the explicit
                // interface member or another registered handler.
                return _ErrorHandler.Error;
            }

            set
            {
                // Setting is silently skipped when no handler could be resolved.
                if (_ErrorHandler != null)
                {
                    _ErrorHandler.Error = value;
                }
            }
        }

        protected virtual void _CloseExamAndTab()
        {
            // Posted asynchronously at Normal priority, so the caller returns first. The exam
            // container closes the exam identified by InstanceId, and failures are only logged.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    try
                    {
                        ServiceContainer.Current.GetService<IExamContainerService>().CloseExam(InstanceId);
                    }
                    catch (Exception exc)
                    {
                        nk.Error(exc);
                    }

                }),
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Each value is logged first, and a faulted communication object is replaced by a
        /// FaultException carrying the localized connection-lost text. If another handler is
        /// registered, the error is forwarded to it. Otherwise it is stored, change-notified, and
        /// reported through ExceptionCaught.
        /// </summary>
        Exception IErrorHandler.Error
        {
            get { return _exception; }
            set
            {
                nk.Error(value);

                if (value != null && value is System.ServiceModel.CommunicationObjectFaultedException)
                {
                    value = new System.ServiceModel.FaultException(Strings.ConnectionToPatientClientLostError);
                }

                if (_ErrorHandler != this)
                {
                    _ErrorHandler.Error = value;
                }
                else
                {
                    _exception = value;

                    _SendPropertyChanged("Error");

                    if (ExceptionCaught != null && Application.Current != null)
                    {
                        // Invoke blocks the setting thread until the handlers on the UI thread
                        // have run. The cursor override is cleared first so any error dialog shows
                        // a normal cursor.
                        Application.Current.Dispatcher.Invoke(
                            new Action(() =>
                            {
                                Mouse.OverrideCursor = null;
                                ExceptionCaught(this, new ErrorHandlerEventArgs(_exception));
                            }));
                    }
                }
            }
        }

        #endregion

        #region data supplier

        public void RegisterDataSupplier(IReviewDataSupplier supplier)
        {
            // No duplicate check: a supplier registered twice is closed twice in _ExamClosing.
            _dataSuppliers.Add(supplier);
        }

        #endregion

        #region event types

        protected virtual void _PopulateEventTypes(IEnumerable<EventMarker> markers)
        {
            // With null markers the method returns at once, so the ConfigCache lookup below is
            // skipped.
            if (markers == null)
            {
                return;
            }

            // Snapshot of the cached types taken once per call. SingleOrDefault below throws if
            // the cache holds two types with the same id.
            List<EventType> cachedEventTypes = ConfigCache.EventTypes.ToList();
            EventType eventType;
            List<EventType> mergedEventTypes = null;

            foreach (var marker in markers)
            {
                eventType = cachedEventTypes.SingleOrDefault(e => e.EventTypeId == marker.EventTypeId);

                if (eventType == null)
                {
                    // The merged list is fetched from the reader at most once per call, and only
                    // on the first cache miss. Example: ids X (cached), Y (only merged) and Z
                    // (neither) give X from cache, one fetch for Y, then Z reuses that list and
                    // falls back to Annotation.
                    if (mergedEventTypes == null)
                    {
                        // get merged version, cached version doesn't contain risk info etc
                        mergedEventTypes = _GetMergedEventTypes();
                    }

                    eventType = mergedEventTypes.FirstOrDefault(x => x.EventTypeId == marker.EventTypeId);

                    if (eventType == null)
                    {
                        // default to annotation
                        eventType = cachedEventTypes.Single(x => x.EventTypeId == EventTypes.Annotation);
                    }
                }

                marker.EventType = eventType;
            }
        }

        private List<EventType> _GetMergedEventTypes()
        {
            // Needs a connected _Reader. The payload is decompressed and then deserialized with
            // DataContract into an array.
            byte[] bytes = _Reader.GetConfigInfo(InfoTypes.EventTypeInfo);
            return _Decompress(bytes).DataContractDeserialize<EventType[]>().ToList();
        }

        #endregion

        public virtual bool CanSaveConfigDB { get { return true; } }

        public virtual Patient.Extensions.NotchFrequency SelectedNotchFilterFrequency
        {
            get { return _selectedNotchFrequency; }
            set
            {
                // Assigning the current value returns at once, with no filter call and no
                // notification.
                if (_selectedNotchFrequency == value)
                    return;

                _selectedNotchFrequency = value;
                if (Perspective != null)
                {
                    // Applied only when a perspective exists, and this call always passes false
                    // for both the acquire and notch arguments.
                    PerspectiveSelector.SetNotchFilter(_selectedNotchFrequency, false, false);
                }
                
                _SendPropertyChanged("SelectedNotchFilterFrequency");
            }
        }

        #region misc

        protected virtual void _ClearEvents()
        {
            // Detaches the collection handler and drops every subscriber of the class's own
            // events. ExamOpened is cleared through its backing field because the event has custom
            // accessors.
            Events.CollectionChanged -= _EventsCollectionChanged;
            ConfigLoaded = null; 
            _ExamOpenedListeners = null;
            ExamClosing = null; 
            ExamClosed = null;
            Refresh = null;
        }

        #endregion

        #region connection

        public virtual bool ConnectToReaderService(string url, Guid accessCode)
        {
            // Access code and address are stored before connecting, because _CreateReaderChannel
            // reads _AccessCode.
            _AccessCode = accessCode;
            _ReaderServerAddress = url;
            try
            {
                nk.Debug("Connecting to ReaderService");
                // Any exception, including the not-logged-in exception from
                // _ConnectToReaderService, is logged, routed to Error, and turned into a false
                // result.
                return _ConnectToReaderService(url);
            }
            catch(Exception ex)
            {
                nk.Error("Connecting to ReaderService failed", ex);
                Error = ex;
            }
            return false;
        }

        /// <summary>
        /// Move this to reviewbase when RM is removed
        /// </summary>
        /// <param name="url"></param>
        /// <param name="accessCode"></param>
        /// <returns></returns>
        public virtual IReader ConnectToReaderService2(string url, Guid accessCode)
        {
            // The base class has no implementation; calling it throws.
            throw new NotImplementedException("This is implemented in HomeRecorderStateManager");
        }

        public virtual IReader RemoteAcquireConnectToReaderService(EndpointAddress ep, Guid accessCode)
        {
            throw new NotImplementedException("This is implemented in HomeRecorderStateManager");
        }

        public bool IsLoggedIn
        {
            get
            {
                // Without a proxy the user counts as logged out.
                if (_Proxy == null)
                {
                    return false;
                }

                return _Proxy.LoginViewModel.IsLoggedIn;
            }
        }

        protected virtual bool _ConnectToReaderService(string url)
        {
            // Returns false without throwing when there is no proxy or login view model.
            if (_Proxy == null || _Proxy.LoginViewModel == null)
            { return false; }

            if (_Proxy.LoginViewModel.IsLoggedIn == false)
            {
                throw new System.ServiceModel.AddressAccessDeniedException("Not logged int but trying to launch Reader!");
            }

            string identity = _Proxy.LoginViewModel.SelectedConnection.Identity;

            // When the selected connection has no identity, the saved connection with the same id
            // is looked up. Its identity is copied back onto the selected connection so later
            // calls find it directly.
            if (string.IsNullOrEmpty(identity))
            {
                // This should only happen in LS since we have a problem getting the identity from Stratus
                ConnectionsViewModel cVm = new ConnectionsViewModel(false);
                var conn = cVm.GetConnection(_Proxy.LoginViewModel.SelectedConnection.ConnectionId);

                if (conn != null)
                {
                    identity = conn.Identity;
                    _Proxy.LoginViewModel.SelectedConnection.Identity = identity;
                }
            }

            using (new WaitCursor(false))
            {
                // Returns true once the channel object has been created; whether it can reach the
                // server only shows on the first call.
                _Reader = _CreateReaderChannel(url, identity);
                return true;
            }
        }

        protected virtual IReader _CreateReaderChannel(string url, string identity)
        {
            // Overridable factory that uses the access code stored by ConnectToReaderService.
            return ReaderConnectionHelper.CreateReaderConnection(url, _AccessCode, identity);
        }

        protected virtual void _ReleaseAccess(Guid accessCode)
        {
            // Releases the access code through the patient data service.
            _PatientData.ReleaseAccess(accessCode);
        }

        #endregion

        #region open and close

        public virtual bool Open(Guid accessCode)
        {
            try
            {
                // A false result from _Open shows the open-failed message synchronously on the UI
                // thread and is returned unchanged.
                bool b = _Open(accessCode);
                if(b == false)
                    Application.Current.Dispatcher.Invoke(new System.Action(
                       () =>
                       {
                           ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(Strings.OpenFailedString, Strings.ErrorOpeningExamError, null);
                       }));                

                return b;
            }
            catch (System.ServiceModel.Security.MessageSecurityException ex)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(
                    () =>
                    {       
                        // After a security failure the half-opened exam is closed before the
                        // message appears. With no inner exception the message box is skipped.
                        Close(false);

                        nk.Error(ex);

                        if (ex.InnerException != null)
                        {
                            FaultException fault =
                                    ex.InnerException as System.ServiceModel.FaultException;
                            // A FaultException inner exception supplies its server message; any
                            // other inner exception supplies its own message.
                            string message = fault != null ? fault.Message : ex.InnerException.Message;
                            ServiceContainer.Current.GetService<IMessageBoxService>()
                                            .ShowErrorMessage(Strings.ConnectionError, message);
                        }
                    }));
                
            }
            catch (ralvaTra.Patient.Data.InvalidFileException)
            {
                // Invalid-file errors are the only ones rethrown to the caller; every other
                // failure handled below ends in a false result.
                throw;
            }
            catch (System.ServiceModel.EndpointNotFoundException)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(
                        () =>
                        {
                            Close(false);
                            ServiceContainer.Current.GetService<IMessageBoxService>()
                               .ShowErrorMessage(Strings.ConnectionError, Strings.ServerNotFoundError);
                        }));
                
            }
            catch (System.Exception exp)
            {
                // Without an application dispatcher, Close is not called and the exception is
                // neither logged nor routed to Error.
                if (
                    (Application.Current == null) ||
                    (Application.Current.Dispatcher == null))
                {
                    return false;
                }

                Application.Current.Dispatcher.Invoke(new System.Action(
                    () =>
                    {
                        Close(false);
                        Error = exp;
                    }));
                
            }
            return false;
        }

        protected void _PostExamOpened()
        {
            nk.Debug("_PostExamOpened() Started");
            // Runs _ExamOpened synchronously on the UI thread when a WPF application exists,
            // otherwise inline on the calling thread.
            if (Application.Current != null && Application.Current.Dispatcher != null)
                Application.Current.Dispatcher.Invoke(new System.Action(() => _ExamOpened()));
            else
                _ExamOpened();
            nk.Debug("_PostExamOpened() Finished");
        }

        public void _PostLoaded(bool refreshExamData = true)
        {
            // Order is user configuration, then ConfigLoaded, then the exam data refresh. On the
            // UI-thread path the refresh depends only on refreshExamData; the inline path also
            // requires IsOpen.
            if (Application.Current != null && Application.Current.Dispatcher != null)
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                          {
                                              _LoadUserConfiguration();
                                              _ConfigLoaded();

                                              if (refreshExamData)
                                                  RefreshExamData(ReaderRefreshHint.All);
                                          }));
            else
            {
                _LoadUserConfiguration();
                _ConfigLoaded();
                if (this.IsOpen)
                 RefreshExamData(ReaderRefreshHint.All);
            }
        }

        protected virtual void _StartAutoSaveTimer()
        {
        }

        protected bool _UseAbsoluteVideoPath()
        {
            bool ret = false;
            try
            {
                // A missing or unparseable setting gives false. Example: "True" gives true, and
                // "yes" fails TryParse and gives false.
                string abs = System.Configuration.ConfigurationManager.AppSettings["UseAbsoluteVideoPath"];
                if (abs == null || bool.TryParse(abs, out ret) == false)
                    ret = false;
            }
            catch (Exception exc)
            {
                nk.Info("Failed to read UseAbsoluteVideoPath from app config. Using default false.", exc);
                
            }
            return ret;
        }

        protected virtual ReadServiceProxy _CreateReadServiceProxy()
        {
            // Wraps the raw channel, so _Reader must already be connected when this is called.
            return new ReadServiceProxy(_Reader, this);
        }

        protected virtual IConfigCache _GetConfigCache()
        {
            // The default config cache is the Reader proxy, so this only works after Reader has
            // been assigned.
            return Reader;
        }

        protected virtual void _SetCompression()
        {
            // Snappy is the default. DeflateStream is chosen only when the setting equals exactly
            // "DeflateStream", compared case-sensitively.
            Compression = PacketCompression.Snappy;
            try
            {
                if (System.Configuration.ConfigurationManager.AppSettings["CompressorType"] == "DeflateStream")
                    Compression = PacketCompression.DeflateStream;
            }
            catch (Exception exc)
            {
                nk.Info("Failed to read CompressorType from app settings. Using default LZ77.", exc);
            }

            // Requires a connected _Reader; the enum value is sent to it as a byte.
            _Reader.SetPacketCompression((byte)Compression);
        }

        public PacketCompression Compression { get; protected set; }


        protected byte[] _Decompress(byte[] buffer)
        {
            // Always decompresses from offset 0 of the buffer.
            return _compression.Decompress(buffer, 0);
        }

        protected virtual void _LoadUserConfiguration()
        {
            // Get User Setting from patient database

            if (_Proxy.LoginViewModel.LoggedInUser != null)
            {
                UserSetting userSetting = _Proxy.LoginViewModel.LoggedInUser.UserSetting;

                UserConfiguration.CurrentConfiguration.LoadUserSetting(userSetting);
            }
        }

        /// <summary>
        /// Refreshes data from the reader with the speficied hint.
        /// </summary>
        public virtual void RefreshExamData(ReaderRefreshHint hint)
        {
            // A faulted channel is reported as ReaderConnectionNotAvailableException. Any other
            // failure is logged and routed to Error as is, and the wait cursor is restored in both
            // cases.
            using (var ww = new WaitCursor(false))
            {
                try
                {
                    RefreshExamData2(hint);
                }
                catch (CommunicationObjectFaultedException cle)
                {
                    nk.Error(cle);
                    Error = new ReaderConnectionNotAvailableException();
                }
                catch (Exception exc)
                {
                    nk.Error(exc);
                    Error = exc;
                }
            }
        }

        protected virtual void RefreshExamData2(ReaderRefreshHint hint)
        {
            List<Guid> ids = new List<Guid>();

            // Exact comparison: only hint All requests segments, channel count and notch
            // frequency, not a combination of other flags.
            if (hint == ReaderRefreshHint.All)
            {
                ids.Add(InfoTypes.Segments);
                ids.Add(InfoTypes.ChannelCount);
                ids.Add(ExtensionInfoTypes.NotchFrequencyInfo);
            }

            // ExamId is requested whenever the Exam flag is set, whatever other flags the hint
            // carries.
            if ((hint & ReaderRefreshHint.Exam) == ReaderRefreshHint.Exam)
            {
                ids.Add(InfoTypes.ExamId);
            }

            nk.Debug("Fetch Exam Data");

            // All requested info types are fetched in one reader call.
            ExamData[] examData = _Reader.GetExamData2(ids.ToArray());

            // SingleOrDefault returns Guid.Empty when the id was not requested, which skips that
            // block.
            if (ids.SingleOrDefault(s => s == InfoTypes.Segments) != Guid.Empty)
            {
                // Single throws if the reader omitted a requested type. The exception reaches
                // RefreshExamData, which routes it to Error.
                Segments = _Decompress(examData.Single(s => s.Type == InfoTypes.Segments).Data).DataContractDeserialize<Segments>();
            }

            if (ids.SingleOrDefault(s => s == InfoTypes.ChannelCount) != Guid.Empty)
            {
                ChannelCount = (int)_Decompress(examData.Single(s => s.Type == InfoTypes.ChannelCount).Data).DataContractDeserialize(typeof(int));
            }

            if (ids.SingleOrDefault(s => s == InfoTypes.ContinuousImpedanceInfo) != Guid.Empty)
            {
                // An impedance decoding failure is logged and the previous collection is kept, so
                // the rest of the refresh is not aborted.
                try
                {
                    ImpedanceCollection = _Decompress(examData.Single(s => s.Type == InfoTypes.ContinuousImpedanceInfo).Data).DataContractDeserialize<ContinuousImpedanceCollection>();

                }
                catch (Exception exc)
                {
                    nk.Error(exc);
                }
            }
        }
        #endregion

#region Closing


        public virtual bool Close(bool canCancel)
        {
            try
            {
                // Re-entry guard: a nested Close, for example from an ExamClosing handler, returns
                // false at once.
                if (_closing)
                {
                    return false;
                }
                _closing = true;
                // The update timer is stopped first so no dead-view refresh uses the reader while
                // it is being torn down.
                if (_InfoUpdateTimer != null)
                {
                    _InfoUpdateTimer.Dispose();
                    _InfoUpdateTimer = null;
                }

                // Closing listeners and data suppliers run while the reader is still connected.
                _ExamClosing();

                if (Reader != null)
                {
                    Reader.Dispose();
                    Reader = null;
                }

                _TryCloseReader();

                // Resetting the access code before _ExamClosed means its handlers see no active
                // access.
                _AccessCode = Guid.Empty;

                _ExamClosed();
                _closing = false;
            }
            catch (Exception ex)
            {
                // Exceptions are routed to Error and the method still returns true.
                Error = ex;
            }
            return true;
        }


        public virtual bool CloseAndDispose(bool cancel)
        {
            // Dispose runs only when Close returned true.
            bool ret = Close(cancel);
            if(ret)
                Dispose();            
            return ret;
        }

        protected void _TryCloseReader()
        {
            if (_Reader == null)
            {
                return;
            }

            try
            {
                // The exam and video are closed on the server only while a WCF channel is Opened,
                // or when the reader is not a WCF object at all.
                if (!(_Reader is ICommunicationObject) || (_Reader as ICommunicationObject).State == CommunicationState.Opened)
                {
                    try
                    {
                        _Reader.CloseExam();
                        _Reader.CloseAndCleanupVideo();
                    }
                    catch (Exception exc)
                    {
                        nk.Error(exc);
                    }  
                }
                try
                {
                    // Close is skipped on a faulted channel, because a graceful close cannot
                    // succeed in that state.
                    if ((_Reader is ICommunicationObject) && (_Reader as ICommunicationObject).State != CommunicationState.Faulted)
                        (_Reader as ICommunicationObject).Close();
                }
                catch (Exception exc)
                {
                    nk.Error(exc);
                }

                if (_Reader is IDisposable)
                {
                    if (!(_Reader is ICommunicationObject) || (_Reader as ICommunicationObject).State != CommunicationState.Faulted)
                        (_Reader as IDisposable).Dispose();
                }
            }
            catch (Exception exc)
            {
                nk.Error("Failed to close reader. It has been aborted.", exc);
            }
            finally
            {
                ICommunicationObject realReader = _Reader as ICommunicationObject;
                if (realReader != null)
                {
                    // Abort always runs on a WCF channel, whether or not the earlier steps
                    // succeeded. After a successful Close it has no further effect.
                    realReader.Abort();
                }
            }

            // _Reader is nulled after every path, so a later _TryCloseReader returns at once.
            _Reader = null;
        }

        #endregion



        #region Connection recovery

        public virtual bool IsReconnecting
        {
            get
            {
                return _isReconnecting;
            }
            protected set
            {
                _isReconnecting = value;
                // Raises a notification on every assignment, even with the same value.
                _SendPropertyChanged("IsReconnecting");
            }
        }

        public virtual Version ServerVersion
        {
            get
            {
                return _Proxy.ServerVersion;
            }
        }

        public virtual string SerialNumber
        {
            get
            {
                return _Proxy.SerialNumber;
            }
        }

        public virtual bool IsServerVersionLessThan(int major, int minor = 0, int build = 0)
        {
            // A major version of 0 is treated as unknown, and the answer is then false.
            if(ServerVersion.Major == 0)
            {
                return false; // Is null is not implemented
            }
            return ServerVersion.IsEffectivelyLessThan(major, minor, build);
        }

        #endregion

        #region Events

        protected void _StartInfoUpdateTimer()
        {
            // A previous timer is disposed before a new one replaces it.
            if (_InfoUpdateTimer != null)
            {
                _InfoUpdateTimer.Dispose();
            }

            _InfoUpdateTimer = new System.Timers.Timer(_GetDeadviewUpdateInterval());
            // One-shot timer: the Elapsed handler restarts it only after the update finishes, so
            // updates from this timer never overlap. Each wait counts from the end of the previous
            // update.
            _InfoUpdateTimer.AutoReset = false;
            _InfoUpdateTimer.Elapsed += _OnInfoUpdateTimerElapsed;
            _InfoUpdateTimer.Start();
        }

        private int _GetDeadviewUpdateInterval()
        {
            // A missing or non-integer setting gives 10000 ms. Example: "2500" gives 2500 ms.
            if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings["DeadviewUpdateIntervalMS"], out int interval))
                interval = 10000;

            return interval;
        }

        public event Action Refresh;

        /// <summary>
        /// Raised at the end of each successful dead-view update.
        /// </summary>
        protected void _SendRefresh()
        {
            if (Refresh != null)
            {
                Refresh();
            }
        }

        protected virtual void _OnInfoUpdateTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            _UpdateDeadView();

            // Close nulls the timer field, which stops the restart loop here.
            if (_InfoUpdateTimer != null)
            {
                _InfoUpdateTimer.Start();
            }
        }

        #endregion

        #region Dead View Support

        protected void _UpdateDeadView()
        {
            try
            {
                // Does nothing unless an exam is open and dead-view updating is enabled.
                if (!IsOpen || !UpdateDeadview)
                {
                    return;
                }

                if (_isUpdatingDeadview)
                {
                    return;
                }

                _isUpdatingDeadview = true;

                // The reader refreshes first so the segment and event fetches in _OnUpdateDeadview
                // see its newest data.
                _Reader.Refresh(RefreshTypes.All);

                _OnUpdateDeadview();                

                if (ReviewDisplay != null && ReviewDisplay.InfoManager != null)
                { (ReviewDisplay.InfoManager as ralvaTra.Signum.ViewModels.Logics.InfoManagerProxy).SetInfoLocal(Segments); }

                // While nothing is shown on the page yet, seeking to zero gives the display an
                // initial page once data exists.
                if (ReviewDisplay != null && ReviewDisplay.DurationOnPage == TimeSpan.Zero)
                    ReviewDisplay.SeekToPosition(TimeSpan.Zero);

                _SendRefresh();
            }
            catch (Exception exc)
            {
                // Errors are logged only; the timer keeps running and tries again on the next
                // tick.
                nk.Error("Error updating dead view", exc);
            }
            finally
            {
                _isUpdatingDeadview = false;
            }
        }
        protected virtual void _OnUpdateDeadview()
        {
            // Segments are refreshed before events. The Task returned by _RefreshEvents is not
            // awaited here.
            _RefreshSegments();
            _RefreshEvents();
        }

        protected void _RefreshImpedance()
        {
            if (_Reader == null)
            {
                return;
            }

            try
            {
                // Incremental fetch: the time of the last stored entry is passed, or
                // DateTime.MinValue when the collection is empty, which requests everything.
                DateTime lastFetchedTime = DateTime.MinValue;

                if (ImpedanceCollection != null && ImpedanceCollection.Count > 0)
                {
                    lastFetchedTime = ImpedanceCollection.GetLast();
                }

                byte[] b = _Reader.GetExamData3(InfoTypes.ContinuousImpedanceInfo, lastFetchedTime);

                if (b == null || b.Length == 0)
                {
                    return;
                }

                // This payload is deserialized directly, without the _Decompress step used in
                // RefreshExamData2.
                ContinuousImpedanceCollection newImp = b.DataContractDeserialize<ContinuousImpedanceCollection>();

                if (ImpedanceCollection == null)
                {
                    ImpedanceCollection = new ContinuousImpedanceCollection();
                }

                // New entries are appended to the existing collection, not merged or
                // de-duplicated.
                foreach (var impEntry in newImp)
                {
                    ImpedanceCollection.Add(impEntry);                    
                }
            }
            catch (Exception exc)
            {
                nk.Error(exc);
            }
        }

        /// <summary>
        /// Refreshes the FENVEZA Segments. Probably doesn't need to here
        /// but only when on the recorder...
        /// </summary>
        public void RefreshSegments()
        {
            // With no reader connected, this returns without fetching.
            if (_Reader == null)
            {
                return;
            }

            _RefreshSegments();
        }

        protected void _RefreshSegments()
        {
            // Only data after the current ExamEndTime is requested, or everything when there are
            // no segments yet.
            DateTime lastFetchedTime = DateTime.MinValue;

            if (Segments != null && Segments.Count > 0)
            {
                lastFetchedTime = Segments.ExamEndTime;
            }

            byte[] b = _Reader.GetExamData3(InfoTypes.Segments, lastFetchedTime);

            // An empty reply means nothing new, and the segments, including the pre-refresh hook,
            // are left untouched.
            if (b == null || b.Length == 0)
            {
                return;
            }

            Segments newSegment = b.DataContractDeserialize<Segments>();

            // The hook runs only when new segment data arrived and before the collection is
            // replaced.
            _PreRefreshSegmentProperty();

            if (Segments == null)
            {
                Segments = new Segments();
            }

            // Merged on a clone, so readers keep a consistent old collection until the locked
            // reference swap below.
            Segments cs = Segments.Clone();
            foreach (Segment segment in newSegment)
            {
                // Segments are matched by StartTime: a match is replaced in place and anything
                // else is appended. Example: [S@0, S@60] merged with [S@60', S@120] gives [S@0,
                // S@60', S@120].
                var s = cs.FirstOrDefault(x => x.StartTime == segment.StartTime);
                if (s != null)
                {
                    var idx = cs.IndexOf(s);
                    cs.Replace(idx, segment);
                }
                else
                    cs.Add(segment);
            }

            Segments = cs;
        }

        protected virtual void _PreRefreshSegmentProperty()
        {
        }
        #endregion

        #region Overridable

        /// <summary>
        /// Overridable mode flags; the base reports not preview, not recorder, and no amplifier
        /// recording required.
        /// </summary>
        public virtual bool IsPreview { get { return false; } }

        public bool IsSelfContainedExport {get; set;}

        public virtual bool IsRecorder
        {
            get
            {
                return false;
            }
        }

        public virtual bool ShouldBeRecordingToAmp
        {
            get
            {
                return false;
            }
        }

        public bool IsAmplifierConnected { get; set; }

        #endregion

        #region Patient Data

        public Patient.Data.Exam CurrentExam
        {
            get
            {
                return _exam;
            }
            // Public setter with no change notification, so bindings do not see new values.
            set
            {
                _exam = value;
            }
        }

        public Patient.Data.Patient CurrentPatient
        {
            get
            {
                return _patient;
            }
            protected set
            {
                _patient = value;
            }
        }

        public Guid SelectedConnectionId
        {
            get
            {
                // Returns Guid.Empty when the proxy, login view model or selected connection is
                // missing.
                if (_Proxy != null && _Proxy.LoginViewModel != null && _Proxy.LoginViewModel.SelectedConnection != null)
                {
                    return _Proxy.LoginViewModel.SelectedConnection.ConnectionId;
                }

                return Guid.Empty;
            }
        }

        #endregion

        #region Video Support

        /// <summary>
        /// Read-only here; derived classes set the protected _videoSyncInfo field.
        /// </summary>
        public VideoSyncInfo VideoSyncInfo
        {
            get
            {
                return _videoSyncInfo;
            }
        }

        /// <summary>
        /// Converts a PC time to FENVEZA time. Used when syncing events.
        /// </summary>
        public DateTime FENVEZAToPCTime(DateTime fenvezaTime)
        {
            // Without sync info the time is returned unchanged.
            if (VideoSyncInfo != null)
            {
                return VideoSyncInfo.FENVEZAToPCTime(fenvezaTime);
            }

            return fenvezaTime;
        }

        /// <summary>
        /// Converts an FENVEZA time to PC time. Used when syncing events.
        /// </summary>
        public DateTime PCToFENVEZATime(DateTime pcTime)
        {
            // Without sync info the time is returned unchanged, as in FENVEZAToPCTime.
            if (VideoSyncInfo != null)
            {
                return VideoSyncInfo.PCToFENVEZATime(pcTime);
            }

            return pcTime;
        }

        #endregion

        public ReaderViewModels ViewModels
        {
            get
            {
                return _viewModels;
            }
            protected set
            {
                _viewModels = value;
                _SendPropertyChanged("ViewModels");
            }
        }

        /// <summary>
        /// returns the sampling rate of the active run
        /// to be superseded by the InfoManager when properly implemented
        /// </summary>
        /// <param name="active"></param>
        /// <returns></returns>
        public virtual SamplingRate GetSamplingRate(string active)
        {
            // Uses the amplifier setup in effect at the current wall-clock time, not at any exam
            // position.
            AmplifierSetup setup = ReviewDisplay.InfoManager.AmplifierSetupCollection.GetAmplifierSetup(DateTime.Now);
            ChannelDescription cd = null;
            try
            {
                // Labels are compared case-insensitively, so "ab" matches a channel labelled "AB".
                // A lookup failure is logged and treated as no match.
                cd = setup.Channels.FirstOrDefault(x => x.LabelName.ToLower() == active.ToLower());
            }
            catch(Exception e)
            {
                nk.Error(e.ToString());
            }

            // With no matching channel, the setup's common sampling rate is returned.
            if (cd == null)
                return setup.CommonSamplingRate;
            else
                return cd.SamplingRate;
        }

        /// <summary>
        /// Static lock shared by all instances for the lazy CurrentUserConfig.
        /// </summary>
        private static readonly object _lockConfig = new object();

        public virtual bool Open2(ReadServiceProxy proxy, Guid accesscode, ConfigCacheProxy cache)
        {
            // The base class has no implementation; calling it throws.
            throw new NotImplementedException();
        }

        public Guid[] SelectedTraceIds
        {
            get { return _selectedTraceIds; }
            set { _selectedTraceIds = value; }
        }

        public virtual bool HasMultiVideo
        {
            get
            {
                // True only with more than one distinct stream number. Example: [1, 1, 2] gives 2,
                // so true; missing sync info counts as 0.
                return (VideoSyncInfo?.StreamNos?.Distinct()?.Count() ?? 0) > 1;
            }
        }

        public List<ushort> VideoStreams
        {
            get
            {
                // Builds a new list on each call, holding the distinct stream numbers in
                // first-seen order, or an empty list.
                List<ushort> videoStreams = new List<ushort>();
                var used = VideoSyncInfo?.StreamNos?.Distinct()?.ToList();
                if (used != null)
                {
                    videoStreams.AddRange(used);
                }
                return videoStreams;
            }
        }

        public ScaleIndicatorProperties ScaleIndicatorProperties
        {
            get
            {
                return _scaleIndicatorProperties;
            }
            private set
            {
                _scaleIndicatorProperties = value;
            }
        }

        public ContinuousImpedanceCollection ImpedanceCollection
        {
            get { return _impedanceCollection; }
            protected set { _impedanceCollection = value; }
        }

        public bool CanApplySaveConfig()
        {
            try
            {
                string reasonBlocked = null;

                // A running catchup blocks applying first. Otherwise a recorder that must record
                // to an amplifier blocks while none is connected.
                if (CatchupInProgress)
                {
                    reasonBlocked = ralvaTra.Localization.Strings.ApplySaveConfigNotPossibleCatchupString;                    
                }
                else if (IsRecorder && ShouldBeRecordingToAmp && !IsAmplifierConnected)
                {
                    reasonBlocked = ralvaTra.Localization.Strings.ApplySaveConfigNotPossibleAmpNotConnectedString;
                }

                if (reasonBlocked != null)
                {
                    // The reason is shown through the success-message dialog with the localized
                    // error title.
                    ServiceContainer.Current.GetService<IMessageBoxService>().ShowSucceedMessage(ralvaTra.Localization.Strings.ErrorString, reasonBlocked);
                    return false;
                }
            }
            catch (Exception exc)
            {
                nk.Error("Show CanApplySaveConfig not possible message failed. Error: ", exc);
            }

            return true;
        }

        public void SaveOverviewSetup(string examFolder, List<OverviewRawData> rawData)
        {
            // Writes only when the perspective has an overview setup with at least one overview.
            if (Perspective.OverviewSetup != null && Perspective.OverviewSetup.Overviews.Any())
            {
                try
                {
                    Directory.CreateDirectory(examFolder);

                    // Fixed file name in the exam folder, so each save overwrites the last. The
                    // folder is created first if missing.
                    var path = System.IO.Path.Combine(examFolder, "AsRecordedOverviewSetup.ovsetup");

                    // Stored with index 0 and a UTC timestamp, next to the supplied raw overview
                    // data.
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new OverviewSetupTransferData()
                    {
                        OverviewSetup = Perspective.OverviewSetup,
                        OverviewsRawData = rawData,
                        Index = 0,
                        Date = DateTime.UtcNow
                    });

                    File.WriteAllText(path, json);
                }
                catch (Exception exc)
                {
                    nk.Error("Save Overview Setup failed. Error: ", exc);
                }
            }
        }

        public string SavePartialOverviewSetup(string examFolder, OverviewSetupTransferData data)
        {
            try
            {
                Directory.CreateDirectory(examFolder);
                // The file name carries the part index. Example: index 3 gives
                // "Part3_AsRecordedOverviewSetup.ovsetup".
                var filename = $"Part{data.Index}_AsRecordedOverviewSetup.ovsetup";
                var path = Path.Combine(examFolder, filename);
                var json = JsonConvert.SerializeObject(data);

                File.WriteAllText(path, json);
                // Returns the file name, not the full path, or null after a logged failure.
                return filename;
            }
            catch (Exception exc)
            {
                nk.Error("Save Overview Setup Part failed. Error: ", exc);
                return null;
            }
        }

        public ralvaTra.Signum.Data.Transformation[] GetTransformations()
        {
            // Returns null when no config cache is set.
            if (ConfigCache != null)
            {
                // Do not Export BSN Data if it is not Allowed
                if (LicenseClient != null && !LicenseClient.IsAllowed(Features.FEATURE_BSN))
                {
                    // BSN transformations are removed only when a license client exists and denies
                    // the BSN feature. With no license client, every transformation is returned.
                    return ConfigCache.Transformations.Where(t => !t.IsBSNTransformation()).ToArray();
                }

                return ConfigCache.Transformations.ToArray();
            }

            return null;
        }

        public Command AbortCatchup { get; private set; }
        
        private bool _CanAbortCatchup()
        {
            return IsLoggedIn;
        }

        private void _ExecuteAbortCatchup()
        {
            try
            {
                // Sends the abort request only after the user answers Yes. It goes through the
                // live display's info manager as a CatchupCommandInfo.
                if (ServiceContainer.Current.GetService<IMessageBoxService>().ShowYesNoQuestion(Strings.CatchupAbortButtonString, Strings.CatchupAbortYesNoString) == MessageBoxResult.Yes)
                {
                    LiveDisplay.InfoManager?.SetInfo(new CatchupCommandInfo { AbortCatchup = true });
                }
            }
            catch (Exception exc)
            {
                // Failures, including a missing live display, are logged only.
                nk.Error("_ExecuteAbortCatchup failed. Error: ", exc);
            }
        }

        internal void DisplayErrorMessage(string v, bool blocking)
        {
            try
            {
                // Non-blocking posts the dialog and returns at once; blocking waits on the UI
                // thread until the dialog is closed.
                if (!blocking)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IMessageBoxService>().ShowErrorMessage("Data Integrity Warning", v);

                        }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            ServiceContainer.Current.GetService<Toolbox.Utils.Interfaces.IMessageBoxService>().ShowErrorMessage("Data Integrity Warning", v);

                        }));
                }
            }
            catch (Exception exc)
            {
                nk.Error("DisplayWarningMessage failed. Error: ", exc);
            }
        }


        public bool CatchupInProgress
        {
            get
            {
                return _catchupInProgress;
            }
            set
            {
                // Raises a notification only when the value actually changes.
                if (value != _catchupInProgress)
                {
                    _catchupInProgress = value;
                    _SendPropertyChanged("CatchupInProgress");
                }
            }
        }

        public int SecMissingInCatchup
        {
            get { return _secMissingInCatchup; }
            set
            {
                if (value != _secMissingInCatchup)
                {
                    _secMissingInCatchup = value;
                    // The formatted message depends on this count, so its notification is raised
                    // alongside.
                    _SendPropertyChanged("SecMissingInCatchup");
                    _SendPropertyChanged("SecMissingInCatchupMessage");
                }
            }
        }

        public string SecMissingInCatchupMessage
        {
            // Formats the current missing-seconds count into the localized catchup message
            // template.
            get { return string.Format(Strings.CatchupAbortControlMessageString, SecMissingInCatchup); }
        }

        private bool _catchupInProgress;
        private int _secMissingInCatchup;
    }
}
