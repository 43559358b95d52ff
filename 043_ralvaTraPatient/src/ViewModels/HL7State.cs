/*
 * Holds HL7 reference tables (message types, segments, components, composites, servers and more)
 * read from an IPatientData source, and exposes them as change-notifying properties for binding.
 * It watches the login view model. On each IsLoggedIn change it resets the connection status, asks
 * the source for a new one when logged in, and empties every table with HasData false.
 * RefreshHL7StaticData must be called after that to load the tables, and it raises
 * StaticDataRefreshed. RefreshStaticDataHL7 reloads only the active-component tables for a hint
 * and raises StaticHL7DataRefreshed. An exception in either refresh is stored in the shared state
 * manager's Error instead of being thrown on.
 */
using System;
using System.ComponentModel;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels
{
    public class HL7State : INotifyPropertyChanged
    {
        private Data.IPatientData       _source;
        private PatientStateManager     _state;
        private Data.HL7.ConnectionStatus _connectionStatus;
        private Data.HL7.HL7Server[] _hL7Servers;
        private Data.HL7.ComponentType[] _componentTypes;
        private Data.HL7.ActiveToSimpleView[] _ActiveToSimpleViews;
        private Data.HL7.MessageType[] _messageTypes;
        private Data.HL7.ActiveComponent[] _activeComponents;
        private Data.HL7.Composite[] _composites;
        private Data.HL7.CompositeToComposite[] _compositeToComposites;
        private Data.HL7.MessageToSegment[] _messageToSegments;
        private Data.HL7.SegmentType[] _segmentType;
        private Data.HL7.SimpleField[] _simpleFields;
        private string _hL7ConnectionString;

        public event EventHandler StaticDataRefreshed;
        public event EventHandler<HL7StateManagerRefreshEventArgs> StaticHL7DataRefreshed;


        /// <summary>
        /// Clears the tables first, so every array property starts as an empty array and not null.
        /// It then subscribes to login changes. Events raised during this clear reach no one,
        /// because no handler can be attached yet.
        /// </summary>
        public HL7State(Data.IPatientData source, PatientStateManager state)
        {
            _source = source;
            _state  = state;
            _ClearStaticData();

            _state.LoginViewModel
                  .PropertyChanged += _LoginPropertyChanged;
        }

        void _LoginPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to IsLoggedIn; changes to other login properties are ignored.
            if (e.PropertyName == nameof(_state.LoginViewModel.IsLoggedIn))
            {
                // The status is reset before reconnecting, so after a logout it stays null.
                ConnectionStatus = null;

                if (_state.LoginViewModel.IsLoggedIn)
                {
                    _Connect();
                }

                // The tables are emptied even right after a login. Loading waits for an explicit
                // RefreshHL7StaticData call. HasData is raised by hand because its auto-property
                // does not notify.
                HasData = false;
                _SendPropertyChanged(nameof(HasData));
                _ClearStaticData();
            }
        }

        /// <summary>
        /// Each property gets a new empty array. The setters compare by reference, so every array
        /// property raises PropertyChanged here even if it was already empty. The string setter
        /// compares by value and notifies only when the text was not already empty.
        /// </summary>
        private void _ClearStaticData()
        {
            MessageTypes = new Data.HL7.MessageType[] { };
            ActiveComponents = new Data.HL7.ActiveComponent[] { };
            MessageToSegments = new Data.HL7.MessageToSegment[] { };
            SegmentTypes = new Data.HL7.SegmentType[] { };
            ActiveToSimpleViews = new Data.HL7.ActiveToSimpleView[] { };
            ComponentTypes = new Data.HL7.ComponentType[] { };
            Composites = new Data.HL7.Composite[] { };
            CompositeToComposites = new Data.HL7.CompositeToComposite[] { };
            HL7Servers = new Data.HL7.HL7Server[] { };
            HL7ConnectionString = "";
            SimpleFields = new Data.HL7.SimpleField[] { };
        }

        public Data.HL7.ConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
            private set
            {
                // The casts to object force a reference comparison, which bypasses any == overload
                // on ConnectionStatus. A new status instance always notifies, even if it equals
                // the old one.
                if ((object)_connectionStatus == (object)value) return;
                _connectionStatus = value;
                _SendPropertyChanged(nameof(ConnectionStatus));
            }
        }

        /// <summary>
        /// Has no change notification of its own, so each place that sets it raises PropertyChanged
        /// for it afterwards.
        /// </summary>
        public bool HasData
        {
            get;
            private set;
        }

        /// <summary>
        /// If logged out, it clears the status and HasData instead of querying the source.
        /// </summary>
        private void _Connect()
        {
            if (!_state.LoginViewModel.IsLoggedIn)
            {
                ConnectionStatus = null;
                HasData = false;
                _SendPropertyChanged(nameof(HasData));
                return;
            }
            ConnectionStatus = _source.GetHL7ConnectionStatus();
        }

        /// <summary>
        /// Clearing first means an early return or a failure leaves empty tables behind, never
        /// stale ones.
        /// </summary>
        public void RefreshHL7StaticData()
        {
            try
            {
                _ClearStaticData();
                // The using block disposes the wait cursor on every exit, including the returns
                // and exceptions below.
                using (new UITools.WaitCursor(false))
                {
                    // When logged out it returns without raising StaticDataRefreshed.
                    if (!_state.LoginViewModel.IsLoggedIn) return;
                    // When not connected, listeners still get StaticDataRefreshed, but with empty
                    // tables and HasData unchanged.
                    if (!ConnectionStatus.Connected)
                    {
                        if (StaticDataRefreshed != null)
                            StaticDataRefreshed(this, EventArgs.Empty);

                        return;
                    }

                    // The tables load one after another. If one query throws, the earlier tables
                    // stay filled and the later ones stay empty. HasData is not set and no event
                    // is raised, and the exception goes to _state.Error.
                    MessageTypes = _source.GetMessageTypes();
                    ActiveComponents = _source.GetActiveComponents();
                    MessageToSegments = _source.GetMessageToSegments();
                    SegmentTypes = _source.GetSegmentTypes();
                    ComponentTypes = _source.GetComponentTypes();
                    Composites = _source.GetComposites();
                    CompositeToComposites = _source.GetCompositeToComposites();
                    ActiveToSimpleViews = _source.GetActiveToSimpleViews();
                    SimpleFields = _source.GetSimpleFields();
                    HL7Servers = _source.GetHL7Servers();

                    HasData = true;
                    _SendPropertyChanged(nameof(HasData));
                    if (StaticDataRefreshed != null)
                        StaticDataRefreshed(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                _state.Error = ex;
            }
        }
                
        /// <summary>
        /// Does not check login or connection. Only the ActiveComponent hint reloads anything. With
        /// AllHl7, nothing reloads, but StaticHL7DataRefreshed is still raised carrying that hint.
        /// </summary>
        public void RefreshStaticDataHL7(HL7RefreshHint hint)
        {
            try
            {
                using (new UITools.WaitCursor(false))
                {
                    if (hint == HL7RefreshHint.ActiveComponent)
                    {
                        // Setting empty arrays first makes listeners see a cleared state, and
                        // guarantees a change notification for each table before the new values
                        // arrive.
                        ActiveToSimpleViews = new Data.HL7.ActiveToSimpleView[] { };
                        ActiveComponents = new Data.HL7.ActiveComponent[] { };
                        ActiveToSimpleViews = _source.GetActiveToSimpleViews();
                        ActiveComponents = _source.GetActiveComponents();
                    }
                }

                // Raised after the wait cursor is released, and only if no query threw.
                if (StaticHL7DataRefreshed != null)
                    StaticHL7DataRefreshed(this, new HL7StateManagerRefreshEventArgs(hint));
            }
            catch (Exception ex)
            {
                _state.Error = ex;
            }
        }

        /// <summary>
        /// This and the other array setters compare references. Assigning the same array instance
        /// after changing its contents raises no notification.
        /// </summary>
        public Data.HL7.HL7Server[] HL7Servers
        {
            get { return _hL7Servers; }
            set
            {
                if (_hL7Servers == value) return;
                _hL7Servers = value;
                _SendPropertyChanged(nameof(HL7Servers));
            }
        }

        public Data.HL7.ComponentType[] ComponentTypes
        {
            get { return _componentTypes; }
            set
            {
                if (_componentTypes == value) return;
                _componentTypes = value;
                _SendPropertyChanged(nameof(ComponentTypes));
            }
        }

        public Data.HL7.ActiveToSimpleView[] ActiveToSimpleViews
        {
            get { return _ActiveToSimpleViews; }
            set
            {
                if (_ActiveToSimpleViews == value) return;
                _ActiveToSimpleViews = value;
                _SendPropertyChanged(nameof(ActiveToSimpleViews));
            }
        }

        public Data.HL7.MessageType[] MessageTypes
        {
            get { return _messageTypes; }
            set
            {
                if (_messageTypes == value) return;
                _messageTypes = value;
                _SendPropertyChanged(nameof(MessageTypes));
            }
        }

        public Data.HL7.ActiveComponent[] ActiveComponents
        {
            get { return _activeComponents; }
            set
            {
                if (_activeComponents == value) return;
                _activeComponents = value;
                _SendPropertyChanged(nameof(ActiveComponents));
            }
        }

        public Data.HL7.Composite[] Composites
        {
            get { return _composites; }
            set
            {
                if (_composites == value) return;
                _composites = value;
                _SendPropertyChanged(nameof(Composites));
            }
        }

        public Data.HL7.CompositeToComposite[] CompositeToComposites
        {
            get { return _compositeToComposites; }
            set
            {
                if (_compositeToComposites == value) return;
                _compositeToComposites = value;
                _SendPropertyChanged(nameof(CompositeToComposites));
            }
        }

        public Data.HL7.MessageToSegment[] MessageToSegments
        {
            get { return _messageToSegments; }
            set
            {
                if (_messageToSegments == value) return;
                _messageToSegments = value;
                _SendPropertyChanged(nameof(MessageToSegments));
            }
        }

        public Data.HL7.SegmentType[] SegmentTypes
        {
            get { return _segmentType; }
            set
            {
                if (_segmentType == value) return;
                _segmentType = value;
                _SendPropertyChanged(nameof(SegmentTypes));
            }
        }

        public Data.HL7.SimpleField[] SimpleFields
        {
            get { return _simpleFields; }
            set
            {
                if (_simpleFields == value) return;
                _simpleFields = value;
                _SendPropertyChanged(nameof(SimpleFields));
            }
        }

        /// <summary>
        /// In this class it is set only by the clear, to an empty string.
        /// </summary>
        public string HL7ConnectionString
        {
            get { return _hL7ConnectionString; }
            set
            {
                if (_hL7ConnectionString == value) return;
                _hL7ConnectionString = value;
                _SendPropertyChanged(nameof(HL7ConnectionString));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached; with no handler
        /// it does nothing.
        /// </summary>
        private void _SendPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Tells RefreshStaticDataHL7 which tables to reload and is passed on to listeners. Only
        /// ActiveComponent triggers loading there.
        /// </summary>
        public enum HL7RefreshHint : int
        {
            ActiveComponent = 1,
            AllHl7 = 2
        }

        /// <summary>
        /// Carries the refresh hint to StaticHL7DataRefreshed listeners, so they can tell which
        /// tables were reloaded.
        /// </summary>
        public class HL7StateManagerRefreshEventArgs : EventArgs
        {
            public HL7RefreshHint HL7RefreshHint
            {
                get;
                private set;
            }

            public HL7StateManagerRefreshEventArgs(HL7RefreshHint hint)
            {
                HL7RefreshHint = hint;
            }
        }
    }
}
